/*
 * Applies caller-supplied UI settings to a test plan's field-property collections: display order,
 * required flags, pick-list roots and an extra set of hidden fields. Field names arrive as
 * comma-separated strings and are routed by prefix. "DS_" names go to DesignStep_Fields and other
 * names go to Test_Fields, except in the list-field pass, which accepts only "TS_" and "DS_"
 * names. Every property write goes through AlmIntegrationHelper.SetCollectionFieldPropertyValue.
 * Each name is handled inside its own try/catch, so a failing name is logged and the remaining
 * names are still processed.
 */
#pragma warning disable 1591

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    using Telsatra.AgiliProve.ALM.API;
    using Telsatra.AgiliProve.ALM.API.Interfaces;
    using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
    using Telsatra.AgiliProve.ALM.API.Models;
    using Telsatra.AgiliProve.ALM.Integration.Helpers;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.Analyzer.Log;
    using Mercury.TD.Client.Ota.QC9;
    using System;
    using System.Collections.Generic;
    using System.Windows.Forms;

    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        /// <summary>
        /// One static logger, named after the declaring type's full name, is shared by every
        /// instance and records both the Trace input lines and the swallowed per-field errors.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Each argument is a comma-separated list, and a null or empty argument skips its pass.
        /// Order, required and list fields are written to the collections, while hideFields
        /// replaces addlHideFields outright and resets it to null when empty.
        /// </summary>
        public void UpdateFieldUiInformation(string fields, string hideFields, string listFields, string reqdFields)
        {
            _logger.Trace($"UpdateFieldUiInformation::fields({fields.LogParam()})  hideFields({hideFields.LogParam()})  listFields({listFields.LogParam()})  reqdFields({reqdFields.LogParam()})");

            if (!string.IsNullOrEmpty(fields))
            {
                // The two counters are independent and both start at -999, so order follows
                // position in the list per collection. For example, "TS_A,DS_B,X" gives TS_A -999,
                // DS_B -999 and X -998. Fields not named keep whatever ViewOrder they already had.
                int _TS_order = -999;
                int _DS_order = -999;
                // Split does not trim, so a name written after ", " keeps its leading space and
                // will not match the "TS_" or "DS_" prefix.
                foreach (string fieldName in fields.Split(','))
                {
                    try
                    {
                        if (fieldName.StartsWith("TS_"))
                        {
                            #region
                            // Set Display Order
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fieldName, "ViewOrder", _TS_order);
                            // The counter moves only after a successful write, so if the write
                            // throws, the next field reuses the same order value.
                            _TS_order++;
                            #endregion
                        }
                        else if (fieldName.StartsWith("DS_"))
                        {
                            // Set Display Order
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(DesignStep_Fields, fieldName, "ViewOrder", _DS_order);
                            _DS_order++;
                        }
                        else
                        {
                            #region

                            // Set Display Order
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fieldName, "ViewOrder", _TS_order);
                            _TS_order++;

                            #endregion
                        }
                    }
                    catch (Exception xc)
                    {
                        // The exception is logged and swallowed, and the loop continues with the
                        // next name.
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, xc);
                    }
                }
            }

            if (!string.IsNullOrEmpty(reqdFields))
            {
                foreach (string fieldName in reqdFields.Split(','))
                {
                    try
                    {
                        // Only the "DS_" prefix is tested here, so "TS_" and unprefixed names both
                        // mark Test_Fields entries as required.
                        if (fieldName.StartsWith("DS_"))
                        {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(DesignStep_Fields, fieldName, "IsRequired", true);
                        }
                        else
                        {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fieldName, "IsRequired", true);
                        }
                    }
                    catch (Exception xc)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, xc);
                    }
                }
            }

            if (!string.IsNullOrEmpty(listFields))
            {
                foreach (string fieldName in listFields.Split(','))
                {
                    // Entries use "field~list". For "TS_PRI~Levels", the customization list
                    // "Levels" is fetched over almContext.otaTDConn, and its RootNode becomes the
                    // List property of TS_PRI in Test_Fields. Entries with any other prefix are
                    // silently ignored.
                    try
                    {
                        // fieldName="<fieldName>~<listname>" 
                        if (fieldName.StartsWith("TS_"))
                        {
                            // Get the Root Node for List from ALM
                            CustomizationList cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldName.GetTextAfter("~"));

                            // Set the Root Node of List on the FieldProperties Object
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fieldName.GetTextBefore("~"), "List", cl.RootNode);
                        }
                        else if (fieldName.StartsWith("DS_"))
                        {
                            // Get the Root Node for List from ALM
                            CustomizationList cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldName.GetTextAfter("~"));

                            // Set the Root Node of List on the FieldProperties Object
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(DesignStep_Fields, fieldName.GetTextBefore("~"), "List", cl.RootNode);
                        }
                    }
                    catch (Exception xc)
                    {
                        // Any failure in the lookup or the assignment, including reading RootNode,
                        // lands here and affects only that one entry.
                        _logger.Error("Error Updating List fields: fieldName=" + fieldName, xc);
                    }
                }
            }

            // Set Additional Fields to Hide
            if (!string.IsNullOrEmpty(hideFields))
                this.addlHideFields = hideFields.Split(',');
            else
                this.addlHideFields = null;
        }

        /// <summary>
        /// Writes IsRequired = false to the single field, using the same prefix routing as the
        /// required pass. Errors are logged and never rethrown to the caller.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"ClearFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            try
            {
                if (fldName.StartsWith("DS_"))
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(DesignStep_Fields, fldName, "IsRequired", false);
                }
                else
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fldName, "IsRequired", false);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, exc);
            }
        }

        /// <summary>
        /// Behaves like a one-name reqdFields list passed to UpdateFieldUiInformation. It sets
        /// IsRequired = true, and errors are only logged.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");
            try
            {
                if (fldName.StartsWith("DS_"))
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(DesignStep_Fields, fldName, "IsRequired", true);
                }
                else
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(Test_Fields, fldName, "IsRequired", true);
                }
            }
            catch (Exception exc)
            {
                _logger.Error("Error Setting Required Flag: fldName=" + fldName, exc);
            }
        }
    }
}

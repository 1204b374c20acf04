/*
 * Applies UI settings to two field collections of a test set: the one for test set fields and the
 * one for test instance fields. A field name starting with "TC_" goes to the instance collection;
 * "CY_" or any other prefix goes to the test set collection. UpdateFieldUiInformation takes
 * comma-separated lists and sets, per field, a display order, a required flag or a pick list, then
 * stores the hidden-field list. SetFieldReqd and ClearFieldReqd toggle the required flag for one
 * field by the same routing. Failures for a single field are logged and never thrown to the
 * caller.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API;
using System.Diagnostics;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    partial class EntTestSet : API.Interfaces.UI.Service.IEntTestSet, API.Interfaces.IVirtualFieldSupport
    {
        /// <summary>
        /// One logger for all instances, named after the declaring type's full name.
        /// </summary>
        private static log4net.ILog _logger =
        log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Processes four optional comma-separated strings in a fixed order: view order, required
        /// flags, pick lists, hidden fields. A null or empty string skips its step. Entries are not
        /// trimmed, so " CY_A" starts with a space and falls to the default test set branch.
        /// </summary>
        public void UpdateFieldUiInformation(String fields, String hideFields, String listFields, string reqdFields)
        {
            _logger.Trace("UpdateFieldUiInformation::fields(" + fields.LogParam() + ")  hideFields(" + hideFields.LogParam() + ")  listFields(" + listFields.LogParam() + ")  reqdFields(" + reqdFields.LogParam() + ")");
            if (!String.IsNullOrEmpty(fields))
            {
                // Each collection keeps its own counter starting at -999, post-incremented. For
                // "CY_A,TC_B,X", CY_A gets -999, TC_B gets -999 on the instance side, and X gets
                // -998 because unprefixed fields share the test set counter.
                int TestSet_ViewOrder = -999;
                int TestTstInst_ViewOrder = -999;
                foreach (String fldName in fields.Split(','))
                {
                    // The try sits inside the loop, so a field that cannot be set is logged and
                    // the remaining fields are still ordered.
                    try
                    {
                        if (fldName.StartsWith("CY_"))
                        {   // field for TestSet
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields, fldName, "ViewOrder", TestSet_ViewOrder++);
                        }

                        else if (fldName.StartsWith("TC_"))
                        {    // field for TestTstInst 
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TSTest_Fields, fldName, "ViewOrder", TestTstInst_ViewOrder++);
                        }

                        else                               // default is TestSet 
                        {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields, fldName, "ViewOrder", TestSet_ViewOrder++);
                        }
                    }
                    catch (Exception error)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fldName, error);
                    }
                }
            }

            // make field(s) required:
            if (!String.IsNullOrEmpty(reqdFields))
            {
                foreach (String fldName in reqdFields.Split(','))
                {
                    try
                    {
                        // Only "TC_" is tested here. "CY_" fields and unprefixed fields both go to
                        // the test set collection.
                        if (fldName.StartsWith("TC_"))
                        {   // field for TSInst
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TSTest_Fields, fldName, "IsRequired", true);
                        }
                        else                               // default is TestSet 
                        {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields, fldName, "IsRequired", true);
                        }
                    }

                    catch (Exception error)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fldName, error);
                    }
                }
            }

            if (!String.IsNullOrEmpty(listFields))
            {
                // Each entry carries a field name and a list name joined by "~".
                foreach (String entry in listFields.Split(','))
                {
                    try
                    {
                        if (entry.StartsWith("CY_"))
                        {   // field for TestSet
                            // The text after "~" selects the customization list through the ALM
                            // connection. The text before "~" names the field, whose "List"
                            // property receives the list's root node. If the list lookup or the
                            // property set throws, only this entry is skipped.
                            CustomizationList cList = OtaHelper.GetCustomizationList(almContext.otaTDConn, entry.GetTextAfter("~"));
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields,
                                                                           entry.GetTextBefore("~"),
                                                                           "List",
                                                                           cList.RootNode);
                        }

                        else if (entry.StartsWith("TC_"))
                        {    // field for TSInst 
                            CustomizationList cList = OtaHelper.GetCustomizationList(almContext.otaTDConn, entry.GetTextAfter("~"));
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TSTest_Fields,
                                                                          entry.GetTextBefore("~"),
                                                                          "List",
                                                                          cList.RootNode);
                        }

                        else                               // default is TestSet 
                        {
                            CustomizationList cList = OtaHelper.GetCustomizationList(almContext.otaTDConn, entry.GetTextAfter("~"));
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields,
                                                                           entry.GetTextBefore("~"),
                                                                           "List",
                                                                           cList.RootNode);
                        }
                    }
                    catch (Exception error)
                    {
                        _logger.Error("Error Updating List fields: fieldName=" + entry, error);
                    }
                }
            }

            // hideFields
            if (!String.IsNullOrEmpty(hideFields))
                addlHideFields = hideFields.Split(',');
            else
                addlHideFields = null;
        }

        /// <summary>
        /// Sets the "IsRequired" property to false on one field, routing by the "TC_" prefix. Any
        /// exception is logged and not rethrown.
        /// </summary>
        public void ClearFieldReqd(String fldName, Boolean ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");
            try
            {
                if (fldName.StartsWith("TC_"))
                {   // field for TSInst
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(TSTest_Fields, fldName, "IsRequired", false);
                }
                else                               // default is TestSet
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields, fldName, "IsRequired", false);
                }

            }

            catch (Exception error)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, error);
            }
        }

        /// <summary>
        /// Sets the "IsRequired" property to true on one field, routing the same way as
        /// ClearFieldReqd. Any exception is logged and not rethrown. For a "TC_" field this has the
        /// same effect as listing it in reqdFields of UpdateFieldUiInformation.
        /// </summary>
        public void SetFieldReqd(String fldName, Boolean ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");
            try
            {
                if (fldName.StartsWith("TC_"))
                {   // field for TSInst
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(TSTest_Fields, fldName, "IsRequired", true);
                }
                else                               // default is TestSet
                {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(TestSet_Fields, fldName, "IsRequired", true);
                }

            }

            catch (Exception error)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, error);
            }
        }
    }
}

/*
 * Routes field values and field UI metadata to one of the component field collections by the
 * prefix of the field name. SetFieldValue writes a value into the collection matched by prefix,
 * while UpdateFieldUiInformation parses comma-separated name lists to set ViewOrder, IsRequired
 * and List properties, logging and skipping any field whose update fails. It also stores the
 * hidden-field list in addlHideFields, and ClearFieldReqd undoes a required flag.
 */
using log4net;
using log4net.Config;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.Integration.Service {
	public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport {

        /// <summary>
        /// Picks the target collection by a case-sensitive prefix; a name such as "CO_TITLE" goes
        /// to Component_Fields, "FC_PATH" to ComponentFolder_Fields.
        /// </summary>
        public void SetFieldValue(string fieldName, string fieldValue) {
            _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  fieldValue(" + fieldValue.LogParam() + ")");

            if (fieldName.StartsWith("CO_")) {
                AlmIntegrationHelper.SetCollectionFieldValue(Component_Fields, fieldName, fieldValue);
            } else if (fieldName.StartsWith("CS_")) {
                AlmIntegrationHelper.SetCollectionFieldValue(ComponentStep_Fields, fieldName, fieldValue);
            } else if (fieldName.StartsWith("FP_")) {
                AlmIntegrationHelper.SetCollectionFieldValue(ComponentParam_Fields, fieldName, fieldValue);
            } else if (fieldName.StartsWith("FC_")) {
                AlmIntegrationHelper.SetCollectionFieldValue(ComponentFolder_Fields, fieldName, fieldValue);
            } else {
                // Any other prefix is logged and rethrown, so no collection is changed and the
                // caller sees an ArgumentException naming fieldName.
                var ex = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }

        public void UpdateFieldUiInformation(string fields, string hideFields, string listFields, string reqdFields) {
            _logger.Trace("UpdateFieldUiInformation::fields(" + fields.LogParam() + ")  hideFields(" + hideFields.LogParam() + ")  listFields(" + listFields.LogParam() + ")  reqdFields(" + reqdFields.LogParam() + ")");

            //Update View Order
            if (!String.IsNullOrEmpty(fields)) {
                // One counter is shared by both collections and advanced only after a successful
                // set. For "CO_A,CS_B,X", CO_A gets -999, CS_B gets -998 in the step collection
                // and X gets -997, so the orders keep the list's sequence.
                int i = -999;
                // Entries are not trimmed, so " CS_B" after a comma and space fails the prefix
                // test and lands in the component branch.
                foreach (var fld in fields.Split(',')) {
                    try {
                        if (fld.StartsWith("CO_")) {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fld, "ViewOrder", i);
                            i += 1;
                        } else if (fld.StartsWith("CS_")) {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(ComponentStep_Fields, fld, "ViewOrder", i);
                            i += 1;
                        } else {
                            // Names without CO_ or CS_, including FP_ and FC_ ones, are ordered
                            // within Component_Fields.
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fld, "ViewOrder", i);
                            i += 1;
                        }
                    } catch (Exception ex) {
                        _logger.Error("Error Updating View Order: fieldName=" + fld, ex);
                    }
                }
            }

            //Update Required
            if (!String.IsNullOrEmpty(reqdFields)) {
                //Only required/integration fields
                foreach (var fld in reqdFields.Split(',')) {
                    // Each entry is set separately; a failure is logged and the remaining entries
                    // are still marked required.
                    try {
                        if (fld.StartsWith("CS_")) {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(ComponentStep_Fields, fld, "IsRequired", true);
                        } else {
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fld, "IsRequired", true);
                        }
                    } catch (Exception ex) {
                        _logger.Error("Error Updating View Order: fieldName=" + fld, ex);
                    }

                }
            }

            //Update List Fields
            if (!String.IsNullOrEmpty(listFields)) {
                //Only list type(fields)
                foreach (var fld in listFields.Split(',')) {
                    // Entries take the form "CO_NAME~LISTNAME": text after the tilde names the
                    // customization list fetched through the connection, and text before it is the
                    // field that receives the list's root node.
                    try {
                        if (fld.StartsWith("CO_")) {
                            var cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fld.GetTextAfter("~"));
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fld.GetTextBefore("~"), "List", cl.RootNode);
                        } else if (fld.StartsWith("CS_")) {
                            var cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fld.GetTextAfter("~"));
                            AlmIntegrationHelper.SetCollectionFieldPropertyValue(ComponentStep_Fields, fld.GetTextBefore("~"), "List", cl.RootNode);
                        }
                    } catch (Exception ex) {
                        _logger.Error("Error Updating List fields: fieldName=" + fld, ex);
                    }
                }
            }

            //Updates Hide OptFields
            if (!String.IsNullOrEmpty(hideFields)) {
                // The previous hidden-field array is replaced, not merged, and a null or empty
                // argument resets it to null.
                addlHideFields = hideFields.Split(',');
            } else {
                addlHideFields = null;
            }
        }

        /// <summary>
        /// Sets IsRequired to false in the step collection for CS_ names and in the component
        /// collection otherwise; any failure is logged and not thrown.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true) {
            _logger.Trace("ClearFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");

            try {
                if (fldName.StartsWith("CS_")) {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(ComponentStep_Fields, fldName, "IsRequired", false);
                } else {
                    AlmIntegrationHelper.SetCollectionFieldPropertyValue(Component_Fields, fldName, "IsRequired", false);
                }
            } catch (Exception ex) {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
            }
        }
	}
}

/*
 * Connects the defect module's UI events to the ALM ruleset engine. Each defect event handler
 * first stores the incoming field collection and reads its BG_BUG_ID, prepares the OTA defect
 * through the ruleset entity's system support, and resets local ruleset variables. It then passes
 * the event to DefectSystemEntitySupport and writes the resulting field state back into the
 * collection; most handlers finish with post-processing. The stored collection is shared state:
 * GetFieldValue, SetFieldValue, UpdateFieldUiInformation and the required-flag helpers all act on
 * whichever collection the last event supplied. Failures go to AlmIntegrationHelper's handlers,
 * and the boolean queries then return false.
 */
using System;
using System.Linq;
using System.Text;
using System.Reflection;
using System.Collections.Generic;
using log4net;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;


namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    [AnalyzeLogging]
    internal class EntDefect : IEntDefect, IVirtualFieldSupport
    {
        /// <summary>
        /// The logger is named after the declaring type's full name, found by reflection on the
        /// running method.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Defect_ActionCanExecute assigns this property; other code can set it, but only this
        /// class and subclasses can read it.
        /// </summary>
        public object ActiveTreeSelection { protected get; set; }


        private AlmContext almContext = null;
        /// <summary>
        /// Each handler casts this entity's SystemEntitySupport to DefectSystemEntitySupport, and
        /// ruleset variables such as ActiveSelectionCount are set on its RulesetContext.
        /// </summary>
        internal DefectRulesetEntity DefectRulesetEntity = null;
        /// <summary>
        /// Extra field names to hide. UpdateFieldUiInformation sets them and
        /// UpdateDefectFieldsCollections passes them on each time it writes the UI collection. Null
        /// means there are no extra hidden fields.
        /// </summary>
        private string[] addlHideFields = null;

        /// <summary>
        /// The field collection from the most recent event, stored by SetupDefectFields. It stays
        /// null until the first event that passes fields, so the field accessors below need such an
        /// event first.
        /// </summary>
        private dynamic Defect_Fields = null;

        /// <summary>
        /// Keeps the shared ALM context and the defect ruleset entity for every later event;
        /// neither one is replaced after construction.
        /// </summary>
        public EntDefect(AlmContext almContext, DefectRulesetEntity defectRulesetEntity)
        {
            _logger.Trace($"<constructor>EntDefect::almContext({almContext.LogParam()})  defectRulesetEntity({defectRulesetEntity.LogParam()})");

            this.almContext = almContext; 
            this.DefectRulesetEntity = defectRulesetEntity;
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public void Defect_MoveTo(dynamic Defect_Fields)
        {
            _logger.Trace($"Defect_MoveTo::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            try
            {
                string defectId = null;
                // Stores the collection and takes out the bug id. This must come first because
                // every later step, and the write-back at the end, uses the stored collection.
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                // Clears local ruleset variables so the rule call does not see values left over
                // from an earlier event.
                almContext.RulesetContext.ResetLocalVariables();
                almContext.DefectSystemEntitySupport.MoveTo("Defect");
                // Writes any field changes made by the rules back into the UI collection, applying
                // the extra hidden fields from UpdateFieldUiInformation.
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                // UI action responses get their own handler so they are not reported as unexpected
                // errors. Any other exception goes to the generic handler with a failure message.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect_MoveTo Failed");
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public bool Defect_FieldCanChange(dynamic Defect_Fields, string fieldName, dynamic newDynamicValue)
        {
            _logger.Trace($"Defect_FieldCanChange::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})  fieldName({fieldName.LogParam()})  newDynamicValue(newDynamicValue-dynamic)");

            // Declared outside the try so the error message in the outer catch can show the value
            // being tried, even if setup fails later.
            string newValue = "";

            try
            {
                // Tree-viewer fields pass a node, and only its Name reaches the ruleset. For
                // example, a node named "Open" is checked as "Open".
                if (newDynamicValue is ISysTreeNode)
                { // ** For TreeViewer Fields **
                    ISysTreeNode newNode = (ISysTreeNode)newDynamicValue;
                    newValue = newNode.Name;
                }
                else if (newDynamicValue == null)
                { // ** For some other fields, there is no dynamic **
                    newValue = "";
                }
                else
                { // ** For other fields, we expect string **
                    // Any failure in ToString becomes a plain "UnHandledType" exception. It is
                    // still inside the outer try, so it reaches HandleException and the method
                    // returns false.
                    try
                    {
                        newValue = ((string)newDynamicValue.ToString());
                    }
                    catch
                    {
                        throw new Exception("UnHandledType");
                    }
                }

                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // The rules get the new value as a string along with the field name. Their
                // yes-or-no answer is returned only after the collection update and
                // post-processing succeed.
                bool retVal = almContext.DefectSystemEntitySupport.FieldCanChange(fieldName, newValue);
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // If the rules respond with a UI action or any error happens, the change is
                // treated as not allowed.
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"Defect_FieldCanChange failed to change <{fieldName}> to <{newValue}>");
                return false;
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public void Defect_FieldChange(dynamic Defect_Fields, string fieldName)
        {
            _logger.Trace($"Defect_FieldChange::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})  fieldName({fieldName.LogParam()})");
            
            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // Unlike FieldCanChange, this passes only the field name. The rules read the new
                // value from the collection stored just above.
                almContext.DefectSystemEntitySupport.FieldChange(fieldName);
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"Defect_FieldChange failed to change <{fieldName}>");
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public void Defect_New(dynamic Defect_Fields)
        {
            _logger.Trace($"Defect_New::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // Runs the rules for creating a new defect, then writes any defaults or flags they
                // set back into the UI collection.
                almContext.DefectSystemEntitySupport.New("Defect");
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect_New Failed");
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public bool Defect_CanPost(dynamic Defect_Fields)
        {
            _logger.Trace($"Defect_CanPost::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // Whether the defect may be saved. A failure anywhere in the sequence returns
                // false, so the save is refused.
                bool retVal = almContext.DefectSystemEntitySupport.CanPost("Defect");
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect_CanPost Failed");
                return false;
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public bool Defect_CanDelete(dynamic Defect_Fields)
        {
            _logger.Trace($"Defect_CanDelete::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // Whether the defect may be deleted. As with CanPost, any exception returns false
                // instead of letting the delete go ahead.
                bool retVal = almContext.DefectSystemEntitySupport.CanDelete("Defect");
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect_CanDelete Failed");
                return false;
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public void Defect_AfterPost(dynamic Defect_Fields)
        {
            _logger.Trace($"Defect_AfterPost::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();
                // Runs after a save with the collection for the defect that was saved, so the
                // rules can read final values such as the assigned BG_BUG_ID.
                almContext.DefectSystemEntitySupport.AfterPost("Defect");
                UpdateDefectFieldsCollections("Defect");
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect_AfterPost Failed");
            }
        }

        public void EnterModule()
        {
            _logger.Trace("EnterModule::");

            try
            {
                // No field collection is passed here, so module entry skips field setup and the
                // write-back. It resets variables on the ruleset entity's own context rather than
                // on almContext.RulesetContext.
                DefectRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.DefectSystemEntitySupport.EnterModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "EnterModule failed");
            }
        }

        public void ExitModule()
        {
            _logger.Trace("ExitModule::");

            try
            {
                DefectRulesetEntity.RulesetContext.ResetLocalVariables();
                // Same as EnterModule, but for leaving the module; the stored field collection is
                // neither read nor updated.
                almContext.DefectSystemEntitySupport.ExitModule();
                IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "ExitModule failed");
            }
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public void DialogBox(dynamic Defect_Fields, string name, bool isOpen)
        {
            _logger.Trace($"DialogBox::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})  name({name.LogParam()})  isOpen({isOpen.LogParam()})");

            try
            {
                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();

                // Tells the rules which dialog opened or closed. Unlike the other field handlers,
                // it ends after the collection update and does not call DoPostProcessing.
                almContext.DefectSystemEntitySupport.DialogBox(name, isOpen);
                UpdateDefectFieldsCollections("Defect");
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Defect DialogBox Failed");
            }
        }
        
        public bool GenericCall(string callName, dynamic parameters)
        {
            _logger.Trace($"GenericCall::callName({callName.LogParam()})  parameters(parameters-dynamic)");
            

            return true;
        }

        [FieldsParameter(nameof(Defect_Fields))]
        public bool Defect_ActionCanExecute(dynamic Defect_Fields, dynamic ActiveTreeSelection, string actionName)
        {
            _logger.Trace($"Defect_ActionCanExecute::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({actionName.LogParam()})");

            try
            {
                // Keeps the selection on the instance before setup, so members of this class can
                // see it while the action runs.
                this.ActiveTreeSelection = ActiveTreeSelection;

                string defectId = null;
                SetupDefectFields(Defect_Fields, out defectId);
                ((DefectSystemEntitySupport)DefectRulesetEntity.SystemEntitySupport).AlmOtaDefectSetup(defectId);
                almContext.RulesetContext.ResetLocalVariables();

                // A null selection comes from the internal overload. In that case no selection
                // variables are set and the action runs on the current defect alone.
                if (ActiveTreeSelection != null)
                {
                    // Count is read dynamically from the selection object and stored as a string
                    // local variable for the rules.
                    DefectRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount", ActiveTreeSelection.Count.ToString(), RulesetVarType.Local);

                    StringBuilder strbuild = new StringBuilder();
                    String strDelim = "";
                    // Each selected item is treated as an OTA Bug. Selecting bugs 12 and 15 gives
                    // ActiveSelectionCount "2" and ActiveSelectionIds "12,15", because the
                    // delimiter is empty before the first id and a comma after it.
                    foreach (Bug iBug in ActiveTreeSelection)
                    {
                        strbuild.Append(strDelim + iBug.ID.ToString());
                        strDelim = ",";
                    }
                    DefectRulesetEntity.RulesetContext.SetVariable("ActiveSelectionIds", strbuild.ToString(), RulesetVarType.Local);
                }

                // The action runs on the defect entity looked up by name from almContext's ruleset
                // context, not through the DefectRulesetEntity field. Its result decides whether
                // the action may run.
                bool retVal = ((DefectRulesetEntity)almContext.RulesetContext.GetRulesetEntity("Defect")).ExecuteALMAction("Defect", actionName);

                // The count variable is removed once the action finishes.
                DefectRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);
                UpdateDefectFieldsCollections("Defect");

                IntegrationHelper.DoPostProcessing(almContext);

                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", $"Defect_ActionCanExecute : problem running action <{actionName}>");
                return false;
            }
            finally
            {
                // Transaction locks are released on every path, including the handled exceptions,
                // so a failed action does not leave them held.
                almContext.TransactionLocks.ReleaseTransactionLocks();
            }
        }
        internal bool Defect_ActionCanExecute(string actionName)
        {
            _logger.Trace($"Defect_ActionCanExecute::actionName({actionName.LogParam()})");

            // Re-runs an action from inside the code on the collection from the last UI event,
            // without a tree selection. Before any event, that collection is still null.
            return Defect_ActionCanExecute(Defect_Fields, null, actionName);
        }

        #region Support functions

        [FieldsParameter(nameof(Defect_Fields))]
        private void SetupDefectFields(dynamic Defect_Fields, out string defectId)
        {
            _logger.Trace($"SetupDefectFields::Defect_Fields({ObjectExtensions.LogFields(Defect_Fields)})");

            // Storing the collection here is what lets the write-back, field accessors and
            // UI-information updates reach the fields of the event now being processed.
            this.Defect_Fields = Defect_Fields; // ***IMPORTANT***

            // Reads the bug id from the BG_BUG_ID field of the collection, passing null as the
            // helper's third argument; the id goes to AlmOtaDefectSetup.
            defectId = AlmIntegrationHelper.GetCollectionFieldValue(Defect_Fields, "BG_BUG_ID", null);
        }

        private void UpdateDefectFieldsCollections(string entityType)
        {
            _logger.Trace($"UpdateDefectFieldsCollections::entityType({entityType.LogParam()})");

            // Only "Defect" is handled. Any other entity type is logged as a warning, and no
            // collection is updated.
            switch (entityType)
            {
                case "Defect":
                    AlmIntegrationHelper.UpdateUI_FieldsCollection(DefectRulesetEntity, Defect_Fields, addlHideFields);
                    return;
                default:
                    _logger.Warn("Invalid entity type for UpdateDefectFieldsCollections:" + entityType.LogParam());
                    break;
            }
        }

        public string GetFieldValue(string fieldName)
        {
            _logger.Trace($"GetFieldValue::fieldName({fieldName.LogParam()})");

            // Only names with the BG_ prefix are accepted. Any other name is logged and thrown as
            // an ArgumentException, which the caller must handle.
            if (fieldName.StartsWith("BG_"))
            {
                // Reads from the collection stored by the last event, passing an empty string as
                // the helper's third argument, where SetupDefectFields passes null.
                return AlmIntegrationHelper.GetCollectionFieldValue(Defect_Fields, fieldName, "");
            }
            else
            {
                ArgumentException ae = new ArgumentException($"Fieldname({fieldName}) is invalid.", "fieldName");
                _logger.Error(ae.Message, ae);
                throw ae;
            }
        }

        public void SetFieldValue(string fieldName, string fieldValue)
        {
            _logger.Trace($"SetFieldValue::fieldName({fieldName.LogParam()})  fieldValue({fieldValue.LogParam()})");

            if (fieldName.StartsWith("BG_"))
            {
                // The value is written into the stored collection. It reaches the UI when the
                // collection is used again, for example by the write-back at the end of a handler.
                AlmIntegrationHelper.SetCollectionFieldValue(Defect_Fields, fieldName, fieldValue);
            }
            else
            {
                ArgumentException ae = new ArgumentException($"Fieldname({fieldName}) is invalid.", "fieldName");
                _logger.Error(ae.Message, ae);
                throw ae;
            }
        }

        public void UpdateFieldUiInformation(string fields, string hideFields, string listFields, string reqdFields)
        {
            _logger.Trace($"UpdateFieldUiInformation::fields({fields.LogParam()})  hideFields({hideFields.LogParam()})  listFields({listFields.LogParam()})  reqdFields({reqdFields.LogParam()})");

            if (!String.IsNullOrEmpty(fields))
            {
                // View orders start at -999 and rise by one for each field that is set. For
                // "A,B,C" the fields get -999, -998 and -997. The increment follows the set inside
                // the try, so a field that fails does not use up a number.
                int lastRow = -999;

                foreach (string fieldName in fields.Split(','))
                {
                    try
                    {
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Defect_Fields, fieldName, "ViewOrder", lastRow);
                        lastRow++;
                    }
                    catch(Exception ex)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
                    }
                }
            }

            // Fields named here are only marked required. Fields not named keep their current
            // IsRequired value and are not cleared.
            if (!String.IsNullOrEmpty(reqdFields))
            {
                foreach (string fieldName in reqdFields.Split(','))
                {
                    try
                    {
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Defect_Fields, fieldName, "IsRequired", true);
                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
                    }
                }
            }

            if (!String.IsNullOrEmpty(listFields))
            {
                // Each entry has the form field~list. The text after "~" names the OTA
                // customization list, and that list's root node is attached as the "List" property
                // of the field named before "~". For example, "BG_X~MyList" gives BG_X the root of
                // MyList.
                foreach (string fieldMap in listFields.Split(','))
                {
                    try
                    {
                        CustomizationList cList = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldMap.GetTextAfter("~"));
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Defect_Fields, fieldMap.GetTextBefore("~"), "List", cList.RootNode);
                    }
                    catch (Exception ex)
                    {
                        // A bad entry or a list that cannot be found is logged, and the loop goes
                        // on to the next entry.
                        _logger.Error("Error Updating List fields: fieldName=" + fieldMap, ex);
                    }
                }
            }

            // The hidden-field list is replaced on every call, so an empty or null hideFields
            // clears the names from an earlier call. They take effect the next time
            // UpdateDefectFieldsCollections runs.
            if (!String.IsNullOrEmpty(hideFields))
            {
                addlHideFields = hideFields.Split(',');
            }
            else
            {
                addlHideFields = null;
            }
        }

        /// <summary>
        /// Clears IsRequired on one field of the stored collection. Failures are logged and
        /// swallowed whatever ignoreError says, so the caller gets no sign of them.
        /// </summary>
        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"ClearFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");

            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Defect_Fields, fldName, "IsRequired", false);
            }
            catch (Exception ex)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
            }
        }

        /// <summary>
        /// Sets IsRequired on one field of the stored collection. As in ClearFieldReqd, failures
        /// are only logged and are never passed to the caller.
        /// </summary>
        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            _logger.Trace($"SetFieldReqd::fldName({fldName.LogParam()})  ignoreError({ignoreError.LogParam()})");

            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Defect_Fields, fldName, "IsRequired", true);
            }
            catch (Exception ex)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
            }
        }

        #endregion
    }
}

using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Collections;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Exceptions = Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Integration.Service;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using static Telsatra.AgiliProve.Core.API.Extensions.StringExtensions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API;
using System.Reflection;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using log4net;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    /// <summary>
    /// Adapter between requirement-module callbacks and the ruleset, also exposing field get/set
    /// and field UI settings to the ruleset side through IVirtualFieldSupport.
    /// </summary>
    [AnalyzeLogging]
    public class EntReq : IEntReq, IVirtualFieldSupport
    {
        /// <summary>
        /// Holds the tree selection most recently passed to Req_ActionCanExecute; it can be set
        /// from outside but read only by this class and subclasses.
        /// </summary>
        public dynamic ActiveTreeSelection
        {
            protected get;
            set;
        }

        /// <summary>
        /// Context supplied at construction, used for the requirement system-entity support,
        /// ruleset context, defect engine, OTA connection and transaction locks.
        /// </summary>
        private AlmContext almContext = null;
        /// <summary>
        /// Ruleset entity whose RulesetContext most handlers reset before running an operation;
        /// also passed to UpdateUI_FieldsCollection so field UI state can be applied.
        /// </summary>
        internal RequirementRulesetEntity RequirementRulesetEntity = null;

        /// <summary>
        /// True while a "Bug Details" or "New Bug" dialog is open, as reported by DialogBox; while
        /// true, Req_ActionCanExecute delegates to the defect engine.
        /// </summary>
        private bool isDefectForward = false;
        /// <summary>
        /// Extra field names to hide, split from the hideFields argument of
        /// UpdateFieldUiInformation and passed to every UpdateUI_FieldsCollection call; null when
        /// no hide list was given.
        /// </summary>
        private String[] addlHideFields = null;
        /// <summary>
        /// Field collection from the most recent event; null until the first handler runs, so the
        /// field accessors below have nothing to work on before then.
        /// </summary>
        dynamic Req_Fields = null;

        /// <summary>
        /// Logger named after this type's full name, found through reflection on the static
        /// initializer's declaring type.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Stores both dependencies as given, with no null checks; later handlers dereference them
        /// directly.
        /// </summary>
        public EntReq(AlmContext almContext, RequirementRulesetEntity RequirementRulesetEntity)
        {
            _logger.Trace("<constructor>EntReq::almContext(" + LogParam(almContext) + ")  RequirementRulesetEntity(" + LogParam(RequirementRulesetEntity) + ")");
            this.almContext = almContext;
            this.RequirementRulesetEntity = RequirementRulesetEntity;

        }

        /// <summary>
        /// Runs when the client moves to a requirement record: prepares the OTA state for the
        /// record's RQ_REQ_ID and lets the ruleset react to the move.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public void Req_MoveTo(dynamic Req_Fields)
        {
            _logger.Trace(String.Format("Req_MoveTo::Req_Fields({0})", (object)ObjectExtensions.LogFields(Req_Fields)));
            try
            {
                this.Req_Fields = Req_Fields;

                ((IRequirementSystemEntitySupport)RequirementRulesetEntity.SystemEntitySupport).AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));
                // Clears local variables on the context's ruleset context (not
                // RequirementRulesetEntity's) so values from a previous event do not leak into
                // this one.
                almContext.RulesetContext.ResetLocalVariables();


                // Ruleset work runs only after setup and reset, so rules see the current record
                // and a clean local scope.
                almContext.RequirementSystemEntitySupport.MoveTo("Req");

                // Applies the field changes made by the rules (values, visibility, required flags)
                // back to the collection, together with any extra hidden fields.
                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);

                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_MoveTo failed");
            }
        }

        /// <summary>
        /// Asks the ruleset whether a field may take a new value; the value is turned into a string
        /// first, and the ruleset's verdict is returned, or false when any exception is caught.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_FieldCanChange(dynamic Req_Fields, String fieldName, dynamic newDynamicValue)
        {
            _logger.Trace(String.Format("Req_FieldCanChange::Req_Fields({0})  fieldName({1})  newDynamicValue(newDynamicValue-dynamic)", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(fieldName)));
            String newStringValue = "";
            try
            {
                this.Req_Fields = Req_Fields;

                // For multi-valued OTA lists, only RQ_TARGET_REL and RQ_TARGET_RCYC are formatted,
                // each entry as Name[ID] joined by ";"; for example, releases R1 (ID 5) and R2 (ID
                // 7) give "R1[5];R2[7]". List values of other fields stay "".
                if (newDynamicValue is Mercury.TD.Client.Ota.QC9.IList)
                {
                    String comma = "";
                    Mercury.TD.Client.Ota.QC9.List newDynamicValues = (Mercury.TD.Client.Ota.QC9.List)newDynamicValue;
                    // OTA list indexing starts at 1, so the loop runs from 1 to Count inclusive.
                    for (int i = 1; i <= newDynamicValues.Count; i++)
                    {
                        if (fieldName.Equals("RQ_TARGET_REL"))
                        {
                            Mercury.TD.Client.Ota.QC9.IRelease release = (Mercury.TD.Client.Ota.QC9.IRelease)newDynamicValues[i];
                            newStringValue = newStringValue + comma + String.Format("{0}[{1}]", release.Name, release.ID);
                            comma = ";";
                        }
                        else if (fieldName.Equals("RQ_TARGET_RCYC"))
                        {
                            Mercury.TD.Client.Ota.QC9.ICycle cycle = (Mercury.TD.Client.Ota.QC9.ICycle)newDynamicValues[i];
                            newStringValue = newStringValue + comma + String.Format("{0}[{1}]", cycle.Name, cycle.ID);
                            comma = ";";
                        }
                    }
                }
                else if (newDynamicValue is Mercury.TD.Client.Ota.QC9.ISysTreeNode)
                {
                    // Tree-node values (such as folder-type fields) are represented by the node's
                    // name only.
                    Mercury.TD.Client.Ota.QC9.ISysTreeNode sysTreeNode = (Mercury.TD.Client.Ota.QC9.ISysTreeNode)newDynamicValue;
                    newStringValue = sysTreeNode.Name;
                }
                else if (newDynamicValue == null)
                {
                    newStringValue = "";
                }
                else
                {
                    // A string value is used as is; if the runtime cast fails, the value's
                    // ToString result is used instead.
                    try
                    {
                        newStringValue = (string)newDynamicValue;
                    }
                    catch
                    {
                        newStringValue = newDynamicValue.ToString();
                    }

                }

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                // Under version control the record is checked out before the ruleset runs, except
                // when the changed field is RQ_FATHER_ID.
                if (almContext.RequirementSystemEntitySupport.IsVersionControl() && !fieldName.Equals("RQ_FATHER_ID"))
                {
                    bool suspectFlagMsgShow = false;
                    almContext.RequirementSystemEntitySupport.CheckOut("", true, out suspectFlagMsgShow);
                }

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                // The ruleset receives the string form built above, not the original dynamic
                // value.
                bool changeRequest = almContext.RequirementSystemEntitySupport.FieldCanChange(fieldName , newStringValue);

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
                return changeRequest;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                // The message includes whatever string had been built before the failure, which
                // may be empty or partial.
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_FieldCanChange failed to change <" + fieldName + ">" +
                                                                " to <" + newStringValue + ">");
                return false;
            }
        }

        /// <summary>
        /// Runs after a field value has changed: lets the ruleset react to the named field and
        /// refreshes the field UI; nothing is returned.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public void Req_FieldChange(dynamic Req_Fields, String fieldName)
        {
            _logger.Trace(String.Format("Req_FieldChange::Req_Fields({0})  fieldName({1})", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(fieldName)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.RequirementSystemEntitySupport.FieldChange(fieldName);


                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }

            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_FieldChange failed to change <" + fieldName + ">");
            }
        }

        /// <summary>
        /// Runs when a new requirement is created, with the same setup, reset, ruleset call and UI
        /// refresh order as the other record handlers.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public void Req_New(dynamic Req_Fields)
        {
            _logger.Trace(String.Format("Req_New::Req_Fields({0})", (object)ObjectExtensions.LogFields(Req_Fields)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.RequirementSystemEntitySupport.New("Req");

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_New failed");
            }
        }

        /// <summary>
        /// Asks the ruleset whether the record may be saved; returns its verdict, or false on any
        /// caught exception.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_CanPost(dynamic Req_Fields)
        {
            _logger.Trace(String.Format("Req_CanPost::Req_Fields({0})", (object)ObjectExtensions.LogFields(Req_Fields)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                bool canPost = almContext.RequirementSystemEntitySupport.CanPost("Req");

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);

                Helpers.IntegrationHelper.DoPostProcessing(almContext);

                return canPost;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_CanPost failed");
                return false;
            }
        }

        /// <summary>
        /// Runs after the record has been saved so the ruleset can do follow-up work, then
        /// refreshes the field UI.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public void Req_AfterPost(dynamic Req_Fields)
        {
            _logger.Trace(String.Format("Req_AfterPost::Req_Fields({0})", (object)ObjectExtensions.LogFields(Req_Fields)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.RequirementSystemEntitySupport.AfterPost("Req");

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_AfterPost failed");
            }
        }

        /// <summary>
        /// Runs on entering the requirement module; no field collection is involved, so there is no
        /// OTA setup and no field UI update, only reset, ruleset call and post-processing.
        /// </summary>
        public void EnterModule()
        {
            _logger.Trace("EnterModule::");
            try
            {
                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.RequirementSystemEntitySupport.EnterModule();

                Helpers.IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "EnterModule failed");
            }
        }

        /// <summary>
        /// Runs on leaving the requirement module, following the same steps as EnterModule.
        /// </summary>
        public void ExitModule()
        {
            _logger.Trace("ExitModule::");
            try
            {
                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                almContext.RequirementSystemEntitySupport.ExitModule();

                Helpers.IntegrationHelper.DoPostProcessing(almContext);

            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "EnterModule failed");
            }
        }

        /// <summary>
        /// Reports a dialog opening or closing to the ruleset; it also tracks whether a defect
        /// dialog is open.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public void DialogBox(dynamic Req_Fields, string name, bool isOpen)
        {
            _logger.Trace(String.Format("DialogBox::Req_Fields({0})  name({1})  isOpen({2})", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(name), LogParam(isOpen)));
            try
            {
                // Only these two dialog names change the flag; other dialogs leave its current
                // value in place.
                if (name.Equals("Bug Details") || name.Equals("New Bug"))
                {
                    this.isDefectForward = isOpen;
                }

                this.Req_Fields = Req_Fields;

                // Unlike most handlers, AlmOtaSetup is called here with a second argument of
                // false.
                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""), false);
                almContext.RulesetContext.ResetLocalVariables();

                almContext.RequirementSystemEntitySupport.DialogBox(name, isOpen);

               AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);

                Helpers.IntegrationHelper.DoPostProcessing(almContext);
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req DialogBox Failed");
            }
        }

        /// <summary>
        /// Accepts any call name and ignores the parameters; it only logs and always returns true.
        /// </summary>
        public bool GenericCall(string callName, dynamic parameters)
        {
            _logger.Trace("GenericCall::callName(" + LogParam(callName) + ")  parameters(parameters-dynamic)");
            return true;
        }

        /// <summary>
        /// Decides whether a custom action may run, exposing the current tree selection to the
        /// ruleset as local variables; transaction locks are released on every exit path.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_ActionCanExecute(dynamic Req_Fields, dynamic ActiveTreeSelection, String actionName)
        {
            _logger.Trace(String.Format("Req_ActionCanExecute::Req_Fields({0})  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({1})", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(actionName)));
            try
            {
                // While a defect dialog is open the action is treated as a defect action and the
                // requirement processing below is skipped entirely; the finally block still runs.
                if (isDefectForward)
                {
                    return ((EntDefect)almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
                }

                this.ActiveTreeSelection = ActiveTreeSelection;
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""), false);
                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();

                // With a selection, the ruleset gets ActiveSelectionCount and ActiveSelectionIds;
                // for example, selected requirements with IDs 12 and 15 give "2" and "12,15". Each
                // selected item is cast to a requirement object, so other item types throw and end
                // up in the general catch.
                if (ActiveTreeSelection != null)
                {
                    RequirementRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount", ActiveTreeSelection.Count.ToString(), RulesetVarType.Local);

                    var sbReqId = new System.Text.StringBuilder();
                    String reqIdComma = "";
                    foreach (Mercury.TD.Client.Ota.QC9.Req idItem in ActiveTreeSelection)
                    {
                        sbReqId.Append(reqIdComma);
                        sbReqId.Append(idItem.ID);
                        reqIdComma = ",";
                    }
                    RequirementRulesetEntity.RulesetContext.SetVariable("ActiveSelectionIds", sbReqId.ToString(), RulesetVarType.Local);
                }

                // The action runs on the "Req" entity taken from the context's ruleset context,
                // and its result is the value returned to the caller.
                bool actionCanExecute = ((RequirementRulesetEntity)almContext.RulesetContext.GetRulesetEntity("Req")).ExecuteALMAction("Req", actionName);

                // Only the count variable is removed here; ActiveSelectionIds stays set until the
                // next ResetLocalVariables call.
                RequirementRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);


                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);

                return actionCanExecute;

            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                "Req_ActionCanExecute : problem running action <" + actionName + ">");
                return false;
            }
            finally
            {
                // Releases locks whether the action ran, was delegated to the defect engine, or
                // failed with an exception.
                almContext.TransactionLocks.ReleaseTransactionLocks();
            }


        }


        /// <summary>
        /// Asks the ruleset whether the record may be deleted; returns its verdict, or false on any
        /// caught exception.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_CanDelete(dynamic Req_Fields)
        {
            _logger.Trace(String.Format("Req_CanDelete::Req_Fields({0})", (object)ObjectExtensions.LogFields(Req_Fields)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();
                bool canDelete = almContext.RequirementSystemEntitySupport.CanDelete("Req");

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);

                return canDelete;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_CanDelete failed");
                return false;
            }
        }

        
        /// <summary>
        /// Asks the ruleset whether trace links may be added; reqId, traceReqIds and direction are
        /// passed through unchanged as strings.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_CanAddReqTraces(dynamic Req_Fields, string reqId, string traceReqIds, string direction)
        {
            _logger.Trace(String.Format("Req_CanAddReqTraces::Req_Fields({0})  reqId({1})  traceReqIds({2})  direction({3})", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(reqId), LogParam(traceReqIds), LogParam(direction)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();

                bool canAddReqTraces = almContext.RequirementSystemEntitySupport.CanAddReqTraces(reqId, traceReqIds, direction);

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);

                return canAddReqTraces;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_CanDelete failed");
                return false;
            }
        }

        /// <summary>
        /// Asks the ruleset whether trace links may be removed, with the same argument handling and
        /// failure result (false) as Req_CanAddReqTraces.
        /// </summary>
        [FieldsParameter("Req_Fields")]
        public bool Req_CanDeleteReqTraces(dynamic Req_Fields, string reqId, string traceReqIds, string direction)
        {
            _logger.Trace(String.Format("Req_CanDeleteReqTraces::Req_Fields({0})  reqId({1})  traceReqIds({2})  direction({3})", (object)ObjectExtensions.LogFields(Req_Fields), LogParam(reqId), LogParam(traceReqIds), LogParam(direction)));
            try
            {
                this.Req_Fields = Req_Fields;

                almContext.RequirementSystemEntitySupport.AlmOtaSetup(AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, "RQ_REQ_ID", ""));

                RequirementRulesetEntity.RulesetContext.ResetLocalVariables();

                bool canDeleteReqTraces = almContext.RequirementSystemEntitySupport.CanDeleteReqTraces(reqId, traceReqIds, direction);

                AlmIntegrationHelper.UpdateUI_FieldsCollection(RequirementRulesetEntity, this.Req_Fields, addlHideFields);
                Helpers.IntegrationHelper.DoPostProcessing(almContext);

                return canDeleteReqTraces;
            }
            catch (UIActionResponseException e)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(e);
                return false;
            }
            catch (Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error",
                                                                "Req_CanDelete failed");
                return false;
            }
        }

        /// <summary>
        /// Reads a field from the most recently stored collection, passing "" as the helper's
        /// default, and casts the result to string.
        /// </summary>
        public String GetFieldValue(String fieldName)
        {
            _logger.Trace("GetFieldValue::fieldName(" + LogParam(fieldName) + ")");
            return (string)AlmIntegrationHelper.GetCollectionFieldValue(Req_Fields, fieldName, "");
        }
        /// <summary>
        /// Writes a field value into the most recently stored collection; later
        /// UpdateUI_FieldsCollection calls work on that same collection.
        /// </summary>
        public void SetFieldValue(String fieldName, String fieldValue)
        {
            _logger.Trace("SetFieldValue::fieldName(" + LogParam(fieldName) + ")  fieldValue(" + LogParam(fieldValue) + ")");
            AlmIntegrationHelper.SetCollectionFieldValue(Req_Fields, fieldName, fieldValue);
        }

        /// <summary>
        /// Applies comma-separated field settings to the stored collection: display order, required
        /// flags and pick lists, and it replaces the extra hide list.
        /// </summary>
        public void UpdateFieldUiInformation(String fields, String hideFields, String listFields, String reqdFields)
        {
            _logger.Trace("UpdateFieldUiInformation::fields(" + LogParam(fields) + ")  hideFields(" + LogParam(hideFields) + ")  listFields(" + LogParam(listFields) + ")  reqdFields(" + LogParam(reqdFields) + ")");
            if (!string.IsNullOrEmpty(fields))
            {
                // Order numbers start at -999 and rise by one for each field that is set
                // successfully; "A,B,C" gives -999, -998 and -997. A field that throws does not
                // use up a number.
                int viewOrder = -999;
                foreach (String fieldName in fields.Split(','))
                {
                    // Each field is tried on its own, so one bad name is logged and the rest are
                    // still processed.
                    try
                    {
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Req_Fields, fieldName, "ViewOrder", viewOrder);
                        viewOrder++;

                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
                    }
                }
            }
            if (!string.IsNullOrEmpty(reqdFields))
            {
                foreach (String fieldName in reqdFields.Split(','))
                {
                    try
                    {
                        // Fields in this list are only ever marked required here; fields left out
                        // keep their current flag.
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Req_Fields, fieldName, "IsRequired", true);

                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
                    }
                }
            }

            // Each entry has the form field~list: the text before "~" names the field, and the
            // text after it names the customization list whose root node becomes that field's List
            // property.
            if (!string.IsNullOrEmpty(listFields))
            {
                foreach (String fieldName in listFields.Split(','))
                {
                    try
                    {
                        Mercury.TD.Client.Ota.QC9.CustomizationList custList
                            = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldName.GetTextAfter("~"));
                        AlmIntegrationHelper.SetCollectionFieldPropertyValue(Req_Fields, fieldName.GetTextBefore("~"), "List", custList.RootNode);


                    }
                    catch (Exception ex)
                    {
                        _logger.Error("Error Updating List fields: fieldName=" + fieldName, ex);
                    }
                }
            }

            // Each call replaces the hide list completely; an empty or null argument clears it, so
            // later UI updates hide no extra fields.
            if (!string.IsNullOrEmpty(hideFields))
            {
                addlHideFields = hideFields.Split(',');
            }
            else
            {
                addlHideFields = null;
            }
        }

        /// <summary>
        /// Marks a field as not required in the stored collection; any error is logged and not
        /// rethrown.
        /// </summary>
        public void ClearFieldReqd(String fldName, bool ignoreError = true)
        {
            _logger.Trace("ClearFieldReqd::fldName(" + LogParam(fldName) + ")  ignoreError(" + LogParam(ignoreError) + ")");
            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Req_Fields, fldName, "IsRequired", false);
                
            }
            catch (Exception ex)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
            }
        }
        /// <summary>
        /// Marks a field as required in the stored collection; any error is logged and not
        /// rethrown.
        /// </summary>
        public void SetFieldReqd(String fldName, bool ignoreError = true)
        {
            _logger.Trace("SetFieldReqd::fldName(" + LogParam(fldName) + ")  ignoreError(" + LogParam(ignoreError) + ")");
            try
            {
                AlmIntegrationHelper.SetCollectionFieldPropertyValue(Req_Fields, fldName, "IsRequired", true);

            }
            catch (Exception ex)
            {
                _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
            }
        }

    }
}

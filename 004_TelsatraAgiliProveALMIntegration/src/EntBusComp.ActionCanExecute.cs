/*
 * Decides whether a component or component-folder action may run by loading the current selection
 * into the component ruleset and running the named action there. When a defect-forward transaction
 * is active, the decision is handed to the defect engine instead. Otherwise the method sets up
 * folder or component fields, publishes the selection count and IDs as local ruleset variables,
 * runs the action, refreshes tracked field collections and post-processes. Transaction locks are
 * released on every exit path, and any caught exception makes the method return false.
 */
using System;
using System.Text;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntBusComp : IEntBusComp, IVirtualFieldSupport
    {
        [FieldsParameter("ComponentFolder_Fields,Component_Fields,ComponentStep_Fields,ComponentParam_Fields")]
        public bool Component_ActionCanExecute(dynamic ComponentFolder_Fields, dynamic Component_Fields,
            dynamic ComponentStep_Fields, dynamic ComponentParam_Fields, dynamic ActiveTreeSelection, string actionName)
        {
            // ActiveTreeSelection is logged as fixed text rather than through LogFields, so only
            // the four field sets and the action name carry real values.
            _logger.Trace(string.Format("Component_ActionCanExecute::" +
                                        "ComponentFolder_Fields({0})  Component_Fields({1}) " +
                                        " ComponentStep_Fields({2})  ComponentParam_Fields({3}) " +
                                        " ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({4})",
                new object[]
                {
                    ObjectExtensions.LogFields(ComponentFolder_Fields), ObjectExtensions.LogFields(Component_Fields),
                    ObjectExtensions.LogFields(ComponentStep_Fields), ObjectExtensions.LogFields(ComponentParam_Fields),
                    actionName.LogParam()
                }));

            try
            {                
                // When we have a transaction associated with a new defect editor, we want this to run inside the new defect editor
                if (isDefectForward)
                {
                    // This returns the defect engine's answer directly and skips all setup,
                    // variables and post-processing below; the finally block still releases the
                    // transaction locks.
                    return ((EntDefect) almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
                }

                // Save the new ActiveTreeSelection variable - type will vary based on the data provider
                this.ActiveTreeSelection = ActiveTreeSelection;

                // A new component dialog always takes the component branch, even when isFolder is
                // set; the same test picks which collection is refreshed after the rules run.
                if (isFolder && !isNewComponentDialog)
                {
                    string componentFolderId;
                    // The folder ID read from the fields is what the OTA folder setup works on.
                    SetupComponentFolderFields(ComponentFolder_Fields, out componentFolderId);
                    almContext.ComponentSystemEntitySupport.AlmOtaComponentFolderSetup(componentFolderId, false);
                }
                else
                {
                    string componentId;
                    string componentStepId;
                    string componentParamId;
                    // All three IDs come out of the field sets together and are passed as one set
                    // to the component setup.
                    SetupComponentFields(Component_Fields, ComponentStep_Fields, ComponentParam_Fields,
                        out componentId, out componentStepId, out componentParamId);

                    almContext.ComponentSystemEntitySupport.AlmOtaComponentSetup(componentId, componentStepId,
                        componentParamId, false);
                }

                // Clearing local variables first keeps values from an earlier call from leaking
                // into this rule run.
                ComponentRulesetEntity.RulesetContext.ResetLocalVariables();

                // With no selection, neither ActiveSelectionCount nor ActiveSelectionIds is set,
                // so rules see them as cleared by the reset above.
                if (ActiveTreeSelection != null)
                {
                    // Set the variable that rules will use to determine how many items are selected when running the action
                    ComponentRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount",
                        ActiveTreeSelection.Count.ToString(), RulesetVarType.Local);

                    // Determine how something was selected in the UI - user could have selected one or several items (step, is folder) 
                    var paramList = new StringBuilder();
                    // The separator starts empty so only later IDs get a leading comma; selected
                    // IDs 12, 15 and 40 give "12,15,40".
                    var sep = "";

                    if (isFolder)
                    {
                        // OTA requires to cast to a "dynamic" type.
                        var items = (System.Collections.IEnumerable) ActiveTreeSelection;

                        foreach (dynamic item in items)
                        {
                            // An item that is not a ComponentFolder throws here, which the general
                            // handler turns into a false result.
                            var bp = (Mercury.TD.Client.Ota.QC9.ComponentFolder) item;

                            paramList.Append(sep + bp.ID.ToString());
                            sep = ",";
                        }
                    }
                    else
                    {
                        // OTA requires to cast to a "dynamic" type.
                        var items = (System.Collections.IEnumerable) ActiveTreeSelection;

                        foreach (dynamic item in items)
                        {
                            // An item that is not a Component throws here, which the general
                            // handler turns into a false result.
                            var bp = (Mercury.TD.Client.Ota.QC9.Component) item;

                            paramList.Append(sep + bp.ID.ToString());
                            sep = ",";
                        }
                    }

                    ComponentRulesetEntity.RulesetContext.SetVariable(
                        "ActiveSelectionIds", paramList.ToString(),
                        RulesetVarType.Local
                    );
                }

                // The ruleset's verdict on the action is kept and becomes the method's result once
                // cleanup and post-processing finish.
                var returnValue = ((ComponentRulesetEntity) almContext.RulesetContext.GetRulesetEntity("Component"))
                    .ExecuteALMAction("Component", actionName);

                // Clean up library variables
                ComponentRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);

                // Update collections that we want to track changes to - do this after all rule execution
                // Since lengthy rule's might only update changes at "ALM Action Succeeded" time - even if they are transaction-ized
                if (isFolder && !isNewComponentDialog)
                {
                    // Refreshing runs only after the rules, so changes made by rules during the
                    // action are included.
                    UpdateComponentFieldsCollections("ComponentFolder");
                }
                else
                {
                    UpdateComponentFieldsCollections("Component");
                }

                // Post-processing runs only when the action completed without throwing.
                IntegrationHelper.DoPostProcessing(almContext);

                return returnValue;
            }
            catch (UIActionResponseException re)
            {
                // A UI action response is handed to its own handler, and the action is reported as
                // not executable.
                AlmIntegrationHelper.HandleUIActionResponseException(re);
                return false;
            }
            catch (Exception ex)
            {
                // Any other error is reported with the action name, and false blocks the action.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error",
                    "Component_ActionCanExecute : problem running action <" + actionName + ">");
                return false;
            }
            finally
            {
                // Locks are released after the return value is fixed, including on the
                // defect-forward and exception paths.
                almContext.TransactionLocks.ReleaseTransactionLocks();
            }
        }
    }
}

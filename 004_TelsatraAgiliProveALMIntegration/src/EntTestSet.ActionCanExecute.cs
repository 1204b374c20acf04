/*
 * Decides whether a named test-lab action may run. It loads the current folder or test set into
 * the ALM context, exposes the tree selection to the ruleset as local variables, and has the
 * TestSet ruleset entity evaluate the action. In defect-forward mode the decision is handed to the
 * defect engine instead. Afterwards the field collections are refreshed and post-processing runs.
 * Any exception is reported and turns into false, and transaction locks are released on every exit
 * path.
 */
using System;
using System.Linq;
using System.Text;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.ClientDialog;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    internal partial class EntTestSet : IEntTestSet, IVirtualFieldSupport
    {
        [FieldsParameter("TestLabFolder_Fields,TestSet_Fields,TSTest_Fields")]
        public bool TestSet_ActionCanExecute(dynamic TestLabFolder_Fields, dynamic TestSet_Fields, dynamic TSTest_Fields, dynamic ActiveTreeSelection, string actionName)
        {
            _logger.Trace(
                                    string.Format("TestSet_ActionCanExecute::TestLabFolder_Fields({0})  TestSet_Fields({1})  TSTest_Fields({2})  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({3})", new object[] {
                        ObjectExtensions.LogFields(TestLabFolder_Fields), ObjectExtensions.LogFields(TestSet_Fields), ObjectExtensions.LogFields(TSTest_Fields), actionName.LogParam() }));
            try
            {
                // Special case: IsDefectForward
                if (isDefectForward)
                {
                    // This early return skips setup and the ruleset variables, but the finally
                    // block still releases the transaction locks.
                    return ((EntDefect)almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
                }

                this.ActiveTreeSelection = ActiveTreeSelection;
                bool result;

                // Folder setup is used only outside the new-test-set dialog; inside that dialog
                // the test set fields are loaded even when a folder is active. The same condition
                // is repeated before the refresh below, so the refreshed collections match the
                // entity loaded here.
                if (isFolder && !isNewTestSetDialog)
                {
                    SetupTestLabFolderFields(TestLabFolder_Fields, out string InternalTestLabFolderID);
                    almContext.TestSetSystemEntitySupport.AlmOtaTestLabFolderSetup(InternalTestLabFolderID, false);
                }
                else
                {
                    SetupTestSetFields(TestSet_Fields, TSTest_Fields, out string InternalTestSetID, out string internalTSTestID);
                    almContext.TestSetSystemEntitySupport.AlmOtaTestSetSetup(InternalTestSetID, internalTSTestID, false);
                }

                // Local ruleset variables are reset before new selection values are set for this
                // evaluation.
                TestSetRulesetEntity.RulesetContext.ResetLocalVariables();

                if (ActiveTreeSelection != null)
                {
                    TestSetRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount", (ActiveTreeSelection.Count).ToString(), RulesetVarType.Local);

                    StringBuilder ActiveSelectionIds = new StringBuilder();
                    // The separator starts empty and becomes a comma after the first ID, so three
                    // selected items give "3,7,9" with no leading comma.
                    string seperator = "";
                    if (isFolder)
                    {
                        // The selection is indexed from 1. A single string entry is used as the ID
                        // text directly; otherwise every element is cast to TestLabFolder, and an
                        // element of another type throws and ends in the generic catch, returning
                        // false.
                        if ((ActiveTreeSelection.Count == 1) && (ActiveTreeSelection[1] is string))
                        {
                            ActiveSelectionIds.Append(seperator + (ActiveTreeSelection[1] as string));
                            seperator = ",";
                        }
                        else
                            foreach (TestLabFolder folder in ActiveTreeSelection)
                            {
                                ActiveSelectionIds.Append(seperator + folder.ID.ToString());
                                seperator = ",";
                            }

                    }
                    else
                        foreach (TestSet testSet in ActiveTreeSelection)
                        {
                            ActiveSelectionIds.Append(seperator + testSet.ID.ToString());
                            seperator = ",";
                        }

                    TestSetRulesetEntity.RulesetContext.SetVariable("ActiveSelectionIds", ActiveSelectionIds.ToString(), RulesetVarType.Local);
                }

                result = ((TestSetRulesetEntity)almContext.RulesetContext.GetRulesetEntity("TestSet")).ExecuteALMAction("TestSet", actionName);

                // Only ActiveSelectionCount is removed after the action is evaluated.
                TestSetRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);

                if (isFolder && !isNewTestSetDialog)
                {
                    UpdateTestLabFieldsCollections("TestLabFolder");
                }
                else
                {
                    UpdateTestLabFieldsCollections("TestSet");
                }

                // Post-processing runs only after the ruleset result has been computed and the
                // collections refreshed.
                IntegrationHelper.DoPostProcessing(almContext);

                return result;
            }
            catch (UIActionResponseException r)
            {
                // A UI action response is passed to the helper, and the action is reported as not
                // executable.
                AlmIntegrationHelper.HandleUIActionResponseException( r );
                return false;
            }
            catch (System.Exception e)
            {
                AlmIntegrationHelper.HandleException(e, "Unexpected Error", "TestSet_ActionCanExecute : problem running action <" + actionName + ">");
                return false;
            }
            finally
            {
                almContext.TransactionLocks.ReleaseTransactionLocks();
            }
        }
    }
}

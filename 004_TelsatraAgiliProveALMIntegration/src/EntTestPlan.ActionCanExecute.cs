/*
 * Decides whether a test-plan UI action may run. It loads the selected test folder or test into
 * the ALM context, passes the tree selection to the ruleset as local variables, and runs the
 * "Test" ruleset's action. When defect forwarding is on, the defect engine makes the decision
 * instead. After the ruleset runs, the field collections are refreshed and post-processing runs.
 * Transaction locks are released on every exit, including errors.
 */
using System;
using System.Text;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
  public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
  {

    #region UI Actions
    [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
    public bool Test_ActionCanExecute(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields, dynamic ActiveTreeSelection, string actionName)
    {
      _logger.Trace($"Test_ActionCanExecute::TestFolder_Fields({ObjectExtensions.LogFields(TestFolder_Fields)})  Test_Fields({ObjectExtensions.LogFields(Test_Fields)})  DesignStep_Fields({ObjectExtensions.LogFields(DesignStep_Fields)})  TestConfig_Fields({ObjectExtensions.LogFields(TestConfig_Fields)})  TestParam_Fields({ObjectExtensions.LogFields(TestParam_Fields)})  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName({actionName.LogParam()})");
      try
      {
        // This early return skips all test setup, but the finally block still releases the
        // transaction locks.
        if (isDefectForward)
        {
          return ((EntDefect)almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
        }

        this.ActiveTreeSelection = ActiveTreeSelection;

        // The folder path is taken only outside the new-test dialog, so a folder selected in that
        // dialog is set up through the test path.
        if (isFolder && ! isNewTestDialog)
        {
          string testFolderID = null;

          SetupTestFolderFields(TestFolder_Fields, out testFolderID);

          almContext.TestSystemEntitySupport.AlmOtaTestFolderSetup(testFolderID);
        }
        else
        {
          string testID = null;

          string designStepID = null;

          string testConfigID = null;

          string testParamID = null;

          SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testID, out designStepID, out testConfigID, out testParamID);

          almContext.TestSystemEntitySupport.AlmOtaTestSetup(testID, designStepID, testConfigID, testParamID);
        }
        // Locals are cleared first so selection variables from an earlier call are not visible to
        // this action's rules.
        TestRulesetEntity.RulesetContext.ResetLocalVariables();

        // With a null selection, neither ActiveSelectionCount nor ActiveSelectionIds is set.
        if (ActiveTreeSelection != null)
        {
          TestRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount", ActiveTreeSelection.Count.ToString(), RulesetVarType.Local);

          var active = new StringBuilder();
          // The separator is empty before the first item, so IDs 4, 9 and 12 give "4,9,12" with no
          // leading comma.
          var sep = "";

          if (isFolder)
          {
            foreach (TestFolder activeTreeItem in ActiveTreeSelection)
            {
              active.Append(sep + activeTreeItem.ID.ToString());
              sep = ",";
            }
          }
          else
          {
            foreach (Test activeTreeItem in ActiveTreeSelection)
            {
              active.Append(sep + activeTreeItem.ID.ToString());
              sep = ",";
            }
          }

          TestRulesetEntity.RulesetContext.SetVariable("ActiveSelectionIds", active.ToString(), RulesetVarType.Local);
        }

        bool exitcode = ((TestRulesetEntity) almContext.RulesetContext.GetRulesetEntity("Test")).ExecuteALMAction("Test", actionName);

        // Only the count is removed here; ActiveSelectionIds stays until the next
        // ResetLocalVariables.
        TestRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);

        // This uses the same condition as the setup branch, so the collections refreshed match the
        // entity that was loaded.
        if (isFolder && ! isNewTestDialog)
        {
          UpdateTestFieldsCollections("TestFolder");
        }
        else
        {
          UpdateTestFieldsCollections("Test");
        }

        IntegrationHelper.DoPostProcessing(almContext);

        return exitcode;
      }
      catch (UIActionResponseException uiException)
      {
        // A UI action response is handled apart from unexpected errors, but both make the action
        // report false.
        AlmIntegrationHelper.HandleUIActionResponseException(uiException);
        return false;
      }
      catch (Exception exc)
      {
        AlmIntegrationHelper.HandleException(exc, "Unexpected Error", "Test_ActionCanExecute : problem running action <" + actionName + ">");
        return false;
      }
      finally
      {
        // This runs after a normal return, the defect-forward return, or any caught exception.
        almContext.TransactionLocks.ReleaseTransactionLocks();
      }
    }
    #endregion

  }
}

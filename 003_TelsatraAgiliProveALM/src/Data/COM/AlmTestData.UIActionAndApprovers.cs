/*
 * Runs ruleset UI actions against an ALM test and answers queries about tests, folders, approval
 * lists and attachments through the OTA client. DoUIAction may lock the test, runs the action
 * through testRulesetEntity, turns the outcome or any exception into one response, merges in the
 * transaction variables held by RulesetContext, then unlocks the test. The approver methods build
 * a TDFilter from field values with GetTDFilter and read the list it yields. The attachment
 * methods search the attachments of otaTest or one of its design steps and load a match to a local
 * folder. The methods share the fields otaTest, otaTestFolder, otaDesignStep and _almHelper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using Attachment = Mercury.TD.Client.Ota.QC9.Attachment;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
  public partial class AlmTestData : IAlmTestData, API.Interfaces.Ruleset.ISystemEntitySupportLockable
  {
    public IUIActionResponse DoUIAction(string UIActionName)
    {
      _logger.Trace("DoUIAction::UIActionName(" + UIActionName.LogParam() + ")");
      IUIActionResponse uiActionResponse = new Telsatra.AgiliProve.Core.API.Models.UIActionResponse();
      uiActionResponse.CalledByAction = UIActionName;

      try
      {
        // A lock is taken only when the test is not hard-locked and the named ruleset action is
        // marked EntityExclusive. The unlock near the end runs whichever branch was taken here.
        if (!IsHardLocked())
        {
          var ruleSetAction = testRulesetEntity.GetActionByName(UIActionName);
          if (ruleSetAction.EntityExclusive)
            otaTest.LockObject();
        }
        // A false result means the action failed without throwing, which the else branch reports
        // as FailedSilent.
        bool actionSuccess = testRulesetEntity.ExecuteAction(UIActionName);
        if (actionSuccess)
        {
          // Post-processing messages turn a success into CompletePostProcessing and are passed on as JSON in
          // AddlInfo.
          if (RulesetContext.GetPostProcessingMessageCount() > 0)
          {
            uiActionResponse.Status = UIActionResponseType.CompletePostProcessing;
            uiActionResponse.AddlInfo = JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
          }
          else
          {
            uiActionResponse.Status = UIActionResponseType.Complete;
          }
          uiActionResponse.Name = UIActionName;
        }
        else
        {
          uiActionResponse.Status = UIActionResponseType.FailedSilent;
          uiActionResponse.Name = UIActionName;
          uiActionResponse.Message = "ExecuteAgiliProveAction failed without proper exception";
        }
      }
      catch (UIActionResponseException uire)
      {
        // The exception carries a complete response, which replaces the one built so far, so
        // CalledByAction has to be set again on it.
        uiActionResponse = uire.UIActionResponse;
        uiActionResponse.CalledByAction = UIActionName;
      }
      catch (Exception e)
      {
        // Any other exception becomes UnhandledException. The exception's type name and message go
        // to ErrorDetails and its full text to AddlInfo.
        uiActionResponse.Status = UIActionResponseType.UnhandledException;
        uiActionResponse.Name = UIActionName;
        uiActionResponse.ErrorMessage = "Problem running action <" + UIActionName + ">";
        uiActionResponse.ErrorDetails = e.GetType().Name + " :: " + e.Message;
        uiActionResponse.AddlInfo = e.ToString();
      }
      try
      {
        // Add the Transaction Variables held in the Context ALWAYS!!! - but do NOT overwrite others as specified.
        if (uiActionResponse.Parameters != null)
        {
          // Keys the action already returned win. If Parameters holds "X" and the context holds
          // "X" and "Y", only "Y" is added.
          var contextVars = RulesetContext.PullTransactionVariables();
          foreach (var item in contextVars)
          {
            if (!uiActionResponse.Parameters.ContainsKey(item.Key))
            {
              uiActionResponse.Parameters.Add(item.Key, item.Value);
            }
          }
        }
        else
        {
          //if the action didn't return any parameters, just add the RulesetContext parameters
          uiActionResponse.Parameters = RulesetContext.PullTransactionVariables();
        }
      }
      catch
      {
        //Do Nothing - it doesn't harere to allow this to fail, and fail the action - 
        //but then the ActionResponse gets destroyed, and the user get's a generic message.
      }
      // This runs after both try blocks, so it is reached whether the action succeeded, failed or
      // threw.
      otaTest.UnLockObject();
      return uiActionResponse;
    }

    public bool EntityExists(string id)
    {
      _logger.Trace("EntityExists::id(" + id.LogParam() + ")");
      // long.Parse runs outside the try, so an id that is not a number raises its exception to the
      // caller instead of returning false.
      Mercury.TD.Client.Ota.QC9.TestFactory testFactory = (Mercury.TD.Client.Ota.QC9.TestFactory)_almHelper.otaTDConn.TestFactory;
      Mercury.TD.Client.Ota.QC9.Test test = (Mercury.TD.Client.Ota.QC9.Test)testFactory[long.Parse(id)];
      try
      {
        // Existence is judged only by whether reading Name throws. Any exception counts as "not
        // found".
        string tempTestName = test.Name;
      }
      catch
      {
        return false;
      }
      return true;
    }

    public void FillDBEntity(Telsatra.AgiliProve.Core.API.Interfaces.DAL.ISignatureEntity entity)
    {
      _logger.Trace("FillDBEntity::entity(" + entity.LogParam() + ")");

      // The sorted schemas of the four tables are passed with otaTest to the helper, which fills
      // the entity.
      List<IALMSchemaField> testfields = _almHelper.GetSortedSchema("TEST", schemaFieldFactory);
      List<IALMSchemaField> desStepsFields = _almHelper.GetSortedSchema("DESSTEPS", schemaFieldFactory);
      List<IALMSchemaField> testConfigFields = _almHelper.GetSortedSchema("TEST_CONFIGS", schemaFieldFactory);
      List<IALMSchemaField> testParamFields = _almHelper.GetSortedSchema("TEST_PARAMS", schemaFieldFactory);
      _almHelper.FillDBEntity_Test(entity, otaTest, testfields, desStepsFields, testConfigFields, testParamFields);
    }

    public bool FolderHasContents()
    {
      _logger.Trace("FolderHasContents::");
      // With no folder loaded, the folder counts as empty.
      if (otaTestFolder == null)
        return false;

      //NEED REFRESH=TRUE!!!  Otherwise we just show the last time we've viewed
      //this particular folder
      Mercury.TD.Client.Ota.QC9.TestFactory fact = (Mercury.TD.Client.Ota.QC9.TestFactory)otaTestFolder.TestFactory;
      // Tests are checked first and subfolders second. A non-empty result from either gives true.
      List testList = fact.NewList( "[force_refresh]");
      if (testList.Count > 0)
        return true;

      Mercury.TD.Client.Ota.QC9.TestFolderFactory fact2 = (Mercury.TD.Client.Ota.QC9.TestFolderFactory)otaTestFolder.TestFolderFactory;
      List folderList = fact2.NewList("[force_refresh]");
      if (folderList.Count > 0)
      {
        return true;
      }

      return false;
    }

    public List<Telsatra.AgiliProve.ALM.API.Interfaces.IApproverViewEntityItem> GetApproverList(List<string> fields,
        string approvalPendingFieldName, string approvalStatusFieldName,
        Dictionary<string, string> FieldValues,
        int perPage, int pageNumber, string uiActionName)
    {
      _logger.Trace("GetApproverList::fields(" + fields.LogParam() + ")" +
        "  approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")" +
        "  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")" +
        "  FieldValues(" + FieldValues.LogParam() + ")" +
        "  perPage(" + perPage.LogParam() + ")" +
        "  pageNumber(" + pageNumber.LogParam() + ")" +
        "  uiActionName(" + uiActionName.LogParam() + ")");

      List<API.Interfaces.IApproverViewEntityItem> approverList = new List<IApproverViewEntityItem>();
      Mercury.TD.Client.Ota.QC9.TestFolderFactory tf = otaTestFolder.TestFolderFactory;
      List l = null;
      try
      {
        // A failure building or running the filter is rethrown as AlmFilterException, which keeps
        // only the message.
        Mercury.TD.Client.Ota.QC9.TDFilter filter = GetTDFilter(FieldValues);
        l = filter.NewList();
      }
      catch (Exception filterException)
      {
        throw new API.Exceptions.AlmFilterException(filterException.Message);
      }

      // With no pending-field value, approverType stays empty and no per-approver check is made on
      // the rows.
      string approverType = "";
      if (FieldValues.ContainsKey(approvalPendingFieldName))
      {
        approverType = FieldValues[approvalPendingFieldName].GetTextBetween("*", "*");
      }

      // The page offset counts matching rows only, so rows skipped below for another approver do
      // not shift later pages. With perPage 10 and pageNumber 2 the first 10 matching rows are passed over.
      int rowsToSkip = (perPage * (pageNumber - 1));
      // folderTotalCnt is the position in the filtered list and dataRowsReturned is the size of
      // the page. The loop stops at whichever limit is reached first. A pageNumber of 0 or less
      // gives a zero or negative skip, which the "> 0" test treats as no skip.
      int folderTotalCnt = 0;
      int dataRowsReturned = 0;
      while (dataRowsReturned < perPage && folderTotalCnt < l.Count)
      {
        // OTA lists are 1-based, so the counter is incremented before indexing. The first read is
        // l[1].
        folderTotalCnt++;
        Mercury.TD.Client.Ota.QC9.Test t = l[folderTotalCnt];
        if (approverType.Length > 0)
        {
          string fieldVal = _almHelper.GetFieldStringRepresentation(t[approvalPendingFieldName]);
          // Values are split on commas and must match exactly. "a, b" yields "a" and " b", so " b"
          // does not match "b".
          string[] fieldUsers = fieldVal.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          //Only return this row if it needs to be approved by the approving user.
          if (!fieldUsers.Contains(approverType))
            continue;
        }

        if (rowsToSkip > 0)
        {
          rowsToSkip--;
          continue;
        }
        dataRowsReturned++;
        Telsatra.AgiliProve.ALM.API.Interfaces.IApproverViewEntityItem approverItem = new API.Models.ApproverViewEntityItem();

        // Elements follows the order of fields, with one string per requested field.
        List<string> tempResults = new List<string>();
        foreach (string field in fields)
        {
          tempResults.Add(_almHelper.GetFieldStringRepresentation(t[field]));
        }

        approverItem.AlmId = t.ID.ToString();
        approverItem.Name = t.Name;
        approverItem.Elements = tempResults.ToArray();
        approverItem.UIActionName = uiActionName;

        approverList.Add(approverItem);
      }

      return approverList.ToList();
    }

    public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName,
            Dictionary<string, string> FieldValues)
    {
      _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + approvalPendingFieldName.LogParam() + ")" +
        "  approvalStatusFieldName(" + approvalStatusFieldName.LogParam() + ")" +
        "  FieldValues(" + FieldValues.LogParam() + ")");

      Mercury.TD.Client.Ota.QC9.TDFilter filter = GetTDFilter(FieldValues);
      // The count comes from the filter alone, without the comma check that GetApproverList
      // applies. It can therefore be larger than the number of rows that method returns across all
      // pages.
      Mercury.TD.Client.Ota.QC9.List l = filter.NewList();
      return l.Count;

    }

    public int GetAttachmentCount(string entityType)
    {
      _logger.Trace("GetAttachmentCount::entityType(" + entityType.LogParam() + ")");

      // The entity type is matched as an exact, case-sensitive string. Either an unknown type or a
      // missing test or design step gives -1.
      switch (entityType)
      {
        case "Test":
          if (otaTest != null)
          {
            AttachmentFactory attachmentFactory = (AttachmentFactory)otaTest.Attachments;
            // An empty filter string lists every attachment of the object.
            List attachmentList = attachmentFactory.NewList("");
            return attachmentList.Count;
          }
          break;
        case "DesginStep":
          if (otaDesignStep != null)
          {
            AttachmentFactory attachmentFactory = (AttachmentFactory)otaDesignStep.Attachments;
            List attachmentList = attachmentFactory.NewList("");
            return attachmentList.Count;
          }
          break;
        default:
          break;
      }
      return -1;
    }

    public string GetAttachmentFileLocation(int testId, string attachmentName)
    {
      _logger.Trace("GetAttachmentFileLocation::testId(" + testId.LogParam() + ")" +
        "  attachmentName(" + attachmentName.LogParam() + ")");

      string tempFileLocation = "";
      // testId is used only to build the prefixed name. The attachments themselves always come
      // from the currently loaded otaTest.
      AttachmentFactory attachmentFactory = otaTest.Attachments as AttachmentFactory;
      List attachmentList = attachmentFactory.NewList("[force_refresh]");
      for (int attachmentCnt = 1; attachmentCnt <= attachmentList.Count; attachmentCnt++)
      {
        Attachment testAttach = attachmentList[attachmentCnt];
        // The value at index 0 of IAttachment3 is compared with the bare name first and then with
        // the prefixed form. For testId 12 and "a.txt", the prefixed form is "TEST_12_a.txt".
        if (((IAttachment3)testAttach)[0].Equals(attachmentName))
        {
          // Load writes the file locally and sets tempFileLocation to its folder, so the returned
          // path is that folder plus the name that matched.
          testAttach.Load(true, ref tempFileLocation);
          return tempFileLocation + "\\" + attachmentName;
        }
        else if (((IAttachment3)testAttach)[0].Equals(string.Format("TEST_{0}_{1}", testId, attachmentName)))
        {
          testAttach.Load(true, ref tempFileLocation);
          return tempFileLocation + string.Format("\\TEST_{0}_{1}", testId, attachmentName);
        }
      }
      // When nothing matches, Load is never called and the initial empty string is returned.
      return tempFileLocation;
    }

    public string GetAttachmentFileLocation(int testId, int desStepId, string attachmentName)
    {
      _logger.Trace("GetAttachmentFileLocation::testId(" + testId.LogParam() + ")" +
        "  desStepId(" + desStepId.LogParam() + ")" +
        "  attachmentName(" + attachmentName.LogParam() + ")");

      string tempFileLocation = "";
      DesignStepFactory desStepFactory = (DesignStepFactory)otaTest.DesignStepFactory;
      // The design step is looked up by desStepId in otaTest's design-step factory, so the step
      // has to belong to the loaded test.
      var desStep = (DesignStep)desStepFactory[desStepId];
      AttachmentFactory attachmentFactory = (AttachmentFactory)desStep.Attachments;
      List attachmentList = attachmentFactory.NewList("[force_refresh]");
      for (int attachmentCnt = 1; attachmentCnt <= attachmentList.Count; attachmentCnt++)
      {
        Attachment testAttach = attachmentList[attachmentCnt];
        if (((IAttachment3)testAttach)[0].Equals(attachmentName))
        {
          testAttach.Load(true, ref tempFileLocation);
          return tempFileLocation + "\\" + attachmentName;
        }
        else if (((IAttachment3)testAttach)[0].Equals(string.Format("DESSTEPS_{0}_{1}", desStepId, attachmentName)))
        {
          testAttach.Load(true, ref tempFileLocation);
          return tempFileLocation + string.Format("\\DESSTEPS_{0}_{1}", desStepId, attachmentName);
        }
      }
      return tempFileLocation;
    }
  }
}

/*
 * Wraps one defect record of the OTA COM API behind the defect-data interfaces. AlmSetup or
 * AlmOtaSetup selects the current Bug, or marks a new, unsaved defect, and most other members read
 * or write that selection. Field access is limited to BG_ names; for a new defect, or when
 * VirtualFieldSupport holds the same BG_BUG_ID, values go through the virtual field layer instead
 * of the Bug object. Lists, counts and approver pages come from BugFactory lists, optionally
 * filtered by GetTDFilter, and are walked with 1-based indexes. DoUIAction runs ruleset actions,
 * locking exclusive ones, turning results and exceptions into a UI response and ending with an
 * unlock. Hard locks rewrite the LOCKS table row with SQL commands over the same connection.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Reflection;
using System.Text;

using log4net;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Helper;
using Mercury.TD.Client.Ota.QC9;
using Link = Mercury.TD.Client.Ota.QC9.Link;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
  [AnalyzeLogging]
  public class AlmDefectData : IAlmDefectData, Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable
  {
    /// <summary>
    /// Supplies the shared OTA connection (otaTDConn) and the field conversion helpers used by
    /// almost every member.
    /// </summary>
    private AlmHelperCOM _almHelper = null;

    /// <summary>
    /// Set through the RulesetContext property, which also resolves defectRulesetEntity, so both
    /// fields change together.
    /// </summary>
    IRulesetContext _rulesetContext = null;

    /// <summary>
    /// The ruleset entity named "Defect", used by DoUIAction to look up and run actions.
    /// </summary>
    IRulesetEntity defectRulesetEntity = null;

    /// <summary>
    /// The currently selected defect; null when nothing is selected or when a new defect is being
    /// built.
    /// </summary>
    Bug otaDefect = null;

    /// <summary>
    /// When true, Id and Summary return "" and BG_ field reads and writes go to VirtualFieldSupport
    /// instead of otaDefect.
    /// </summary>
    bool isNewDefect = false;

    IModelFactory<IALMSchemaField> schemaFieldFactory = null;
    IModelFactory<IDefectEntity> defectEntityFactory = null;

    IModelFactory<IEntityField> entityFieldFactory = null;

    /// <summary>
    /// One-slot copy of the selection written by StashState and read back by RecoverStash; a second
    /// StashState overwrites the first.
    /// </summary>
    private bool Stash_isNewDefect;
    private Bug Stash_otaDefect;

    public IRulesetContext RulesetContext
    {
      get { return _rulesetContext; }
      // The setter dereferences value, so assigning null throws before defectRulesetEntity can be
      // resolved.
      set
      {
        _rulesetContext = value;
        defectRulesetEntity = value.GetRulesetEntity("Defect");
      }
    }

    public Bug GetOtaDefect()
    {
      _logger.Trace("GetOtaDefect::");
      return otaDefect;
    }

    /// <summary>
    /// Same test as IsEntitySelected("Defect"), without the type check.
    /// </summary>
    public bool IsDefectSelected()
    {
      _logger.Trace("IsDefectSelected::");
      return (otaDefect != null);
    }

    public IVirtualFieldSupport VirtualFieldSupport { get; set; }

    public string EntityType
    {
      get { return "Defect"; }
    }


    /// <summary>
    /// The three factories created here produce the schema fields, defect entities and entity
    /// fields returned by GetSchema, GetDefectEntity and GetNewEntityField.
    /// </summary>
    public AlmDefectData(AlmHelperCOM almHelper)
    {
      _logger.Trace($"<constructor>AlmDefectData::almHelper({Log4NetExtensions.LogParam(almHelper)})");
      _almHelper = almHelper;
      schemaFieldFactory = new ModelFactory<ALMSchemaField>();
      defectEntityFactory = new ModelFactory<DefectEntity>();
      entityFieldFactory = new ModelFactory<EntityField>();
    }

    /// <summary>
    /// Adopts a Bug that is already loaded, without a lookup, and always treats it as an existing
    /// defect.
    /// </summary>
    public void AlmOtaSetup(Bug otaDefect)
    {
      _logger.Trace($"AlmOtaSetup::otaDefect({Log4NetExtensions.LogParam(otaDefect)})");
      isNewDefect = false;
      this.otaDefect = otaDefect;
    }

    /// <summary>
    /// The link is added from the other defect's side: the current otaDefect is added to the bug
    /// link factory of linkDefectId, so otaDefect must already be selected.
    /// </summary>
    public void AddDefectLink(string linkDefectId)
    {
      _logger.Trace($"AddDefectLink::linkDefectId({Log4NetExtensions.LogParam(linkDefectId)})");
      BugFactory bugFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      ILinkable iLinkableDefect;
      Bug linkDefect;

      linkDefect = bugFactory[linkDefectId];
      // Reading Summary probes whether the looked-up defect can be used; any failure here is
      // reported as ArgumentException with the read error as inner exception.
      try
      {
        string tst1 = linkDefect.Summary;
      }
      catch (Exception ex)
      {
        throw new ArgumentException("Error in AddDefectLink, Couldn't find defect", ex);
      }

      iLinkableDefect = (ILinkable)linkDefect;

      LinkFactory linkFactory = iLinkableDefect.BugLinkFactory;

      try
      {
        linkFactory.AddItem(otaDefect);
      }
      catch (Exception ex)
      {
        throw new ArgumentException($"Error in AddDefectLink, Error adding link {linkDefectId}, {otaDefect.ID}", ex);
      }
    }

    /// <summary>
    /// A non-numeric id throws from long.Parse before the probe, because only the Summary read is
    /// inside the try.
    /// </summary>
    public bool AlmEntityExists(string id)
    {
      _logger.Trace($"AlmEntityExists::id({Log4NetExtensions.LogParam(id)})");
      BugFactory bugFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;

      Bug thistst = bugFactory[long.Parse(id)];
      bool exists = true;
      // Any exception from the Summary read counts as "not found"; the exception itself is
      // discarded.
      try
      {
        string tst1 = thistst.Summary;
      }
      catch
      {
        exists = false;
      }
      return exists;
    }

    /// <summary>
    /// An empty or null defectId switches to new-defect mode and clears the selection. Otherwise
    /// the Bug is fetched only when none is held or its ID differs, so repeated calls for the same
    /// id reuse the cached object unless doRefresh asks for a reload.
    /// </summary>
    public void AlmSetup(string defectId, bool doRefresh = false)
    {
      _logger.Trace($"AlmSetup::defectId({Log4NetExtensions.LogParam(defectId)})  doRefresh({Log4NetExtensions.LogParam(doRefresh)})");
      if (String.IsNullOrEmpty(defectId))
      {
        isNewDefect = true;
        otaDefect = null;
      }
      else
      {
        isNewDefect = false;
        if (otaDefect == null || !otaDefect.ID.ToString().Equals(defectId))
        {
          BugFactory fact = (BugFactory)_almHelper.otaTDConn.BugFactory;
          otaDefect = fact[defectId];
        }
        if (doRefresh) otaDefect.Refresh();
      }
    }

    /// <summary>
    /// Copies the current defect through the factory clipboard and pastes it back, then finds the
    /// copy by searching for the saved summary.
    /// </summary>
    public string Clone(string entType)
    {
      _logger.Trace($"Clone::entType({Log4NetExtensions.LogParam(entType)})");
      // The summary is read before the copy so the search can match the pasted defect, which
      // carries the same summary text.
      string savedName = this.Summary;
      string newArtifactId = "";

      if (otaDefect == null)
      {
        var ex = new InvalidOperationException("No defect selected for clone.");
        _logger.Warn(ex.Message, ex);
        throw ex;
      }

      // The clipboard string produced by CopyToClipBoard is passed unchanged to
      // PasteFromClipBoard; only COM errors from the paste are converted to
      // InvalidOperationException.
      BugFactory fact = (BugFactory)_almHelper.otaTDConn.BugFactory;
      ISupportCopyPaste iplus = (ISupportCopyPaste)fact;
      string clipboard = (string)iplus.CopyToClipBoard(otaDefect.ID.ToString(), 0, "");
      try
      {
        iplus.PasteFromClipBoard(clipboard, "", 0, -1);
      }
      catch (System.Runtime.InteropServices.COMException ex)
      {
        var coex = new InvalidOperationException("Error creating requirement clone.", ex);
        _logger.Error(coex.Message, coex);
        throw coex;
      }

      // The filter matches the exact quoted summary and is ordered on BG_BUG_ID with direction 1.
      // The first row of that list is taken as the copy, so another defect with the same summary
      // can also match.
      TDFilter bugFilter = (TDFilter)fact.Filter;

      ((ITDFilter2)bugFilter)["BG_SUMMARY"] = "\"" + savedName + "\"";
      bugFilter.set_Order("BG_BUG_ID", 1);
      bugFilter.set_OrderDirection("BG_BUG_ID", 1);

      List bugs = bugFilter.NewList();

      Bug newTest = (Bug)bugs[1];
      newArtifactId = newTest.ID.ToString();

      return newArtifactId;
    }



    /// <summary>
    /// Copy the linked tests, requirements and Defects of source defect to target defect
    /// </summary>
    /// <param name="sourceDefectId"></param>
    /// <param name="targetDefectId"></param>
    public void CopyLinkedEntities(string sourceDefectId, string targetDefectId, bool doPost)
    {
      // Both ids go through the BugFactory indexer; only oSource's links are read, and oTarget is
      // used just for the optional Post.
      _logger.Trace($"CopyLinkedEntities::sourceDefectId({Log4NetExtensions.LogParam(sourceDefectId)})  targetDefectId({Log4NetExtensions.LogParam(targetDefectId)})  doPost({Log4NetExtensions.LogParam(doPost)})");
      BugFactory fact = (BugFactory)_almHelper.otaTDConn.BugFactory;
      Bug oSource = (Bug)fact[sourceDefectId];
      Bug oTarget = (Bug)fact[targetDefectId];

      ILinkable oIDefect = (ILinkable)oSource;
      // LinkFactory lists the source's links to other entities. Each link target gets a bug link
      // to targetDefectId, so tests and requirements linked to the source end up linked to the
      // target too.
      LinkFactory linkFactory = (LinkFactory)oIDefect.LinkFactory;

      List links = linkFactory.NewList("[force_refresh]");
      for (int i = 1; i <= links.Count; i++)
      {
        Link thisLink = (Link)links[i];
        ILinkable targetEntity = (ILinkable)thisLink.TargetEntity;
        LinkFactory targetLinkFactory = (LinkFactory)targetEntity.BugLinkFactory;
        targetLinkFactory.AddItem(targetDefectId);
      }

      // The second pass walks the source's defect-to-defect links and adds targetDefectId to each
      // linked defect's bug links.
      ILinkable oDefect = (ILinkable)oSource;
      LinkFactory _linkFactDefect = (LinkFactory)oDefect.BugLinkFactory;

      List oLinksRun = _linkFactDefect.NewList("[force_refresh]");
      for (int i = 1; i <= oLinksRun.Count; i++)
      {
        Link oLink = (Link)oLinksRun[i];
        Bug linkedDefect = (Bug)oLink.TargetEntity;
        // Skips the target itself so the target defect is never linked to itself when it was
        // already linked to the source.
        if (linkedDefect.ID.ToString() != targetDefectId)
        {
          ILinkable tmpLinkable = (ILinkable)oLink.TargetEntity;
          LinkFactory tmpLinkFactory = (LinkFactory)tmpLinkable.BugLinkFactory;
          tmpLinkFactory.AddItem(targetDefectId);
        }
      }

      // With doPost false, saving oTarget is left to the caller.
      if (doPost)
      {
        oTarget.Post();
      }
    }

    /// <summary>
    /// Only "Defect" passes the switch; null or any other value, including the default, goes to the
    /// default branch and throws.
    /// </summary>
    public void DeleteCurrentEntity(string subEntityType = null)
    {
      _logger.Trace($"DeleteCurrentEntity::subEntityType({Log4NetExtensions.LogParam(subEntityType)})");
      switch (subEntityType)
      {
        case "Defect":
          break;

        default:
          throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for DeleteCurrentEntity in DefectSystemEntitySupport");
      }
      // Removes by this.Id, so a new defect passes "" and an unselected existing one fails while
      // reading Id.
      BugFactory defFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      defFactory.RemoveItem(this.Id);
    }

    /// <summary>
    /// Always returns a response object: success, silent failure and exceptions all become a status
    /// on it instead of propagating.
    /// </summary>
    public Telsatra.AgiliProve.Core.API.Interfaces.IUIActionResponse DoUIAction(string UIActionName)
    {
      _logger.Trace($"DoUIAction::UIActionName({Log4NetExtensions.LogParam(UIActionName)})");
      Telsatra.AgiliProve.Core.API.Interfaces.IUIActionResponse UIActionResponse = new Telsatra.AgiliProve.Core.API.Models.UIActionResponse();
      UIActionResponse.CalledByAction = UIActionName;

      try
      {
        // Only actions flagged EntityExclusive lock the defect before running; GetActionByName
        // failing for an unknown name lands in the general catch below.
        if (defectRulesetEntity.GetActionByName(UIActionName).EntityExclusive) LockObject();
        bool res = defectRulesetEntity.ExecuteAction(UIActionName);
        if (res)
        {
          // Post-processing messages collected by the ruleset during the action change the status
          // and are serialized to JSON in AddlInfo.
          if (RulesetContext.GetPostProcessingMessageCount() > 0)
          {
            UIActionResponse.Status = Telsatra.AgiliProve.Core.API.Enums.UIActionResponseType.CompletePostProcessing;
            UIActionResponse.AddlInfo = Newtonsoft.Json.JsonConvert.SerializeObject(RulesetContext.GetPostProcessingMessages());
          }
          else
          {
            UIActionResponse.Status = UIActionResponseType.Complete;
          }
          UIActionResponse.Name = UIActionName;
        }
        else
        {
          UIActionResponse.Status = UIActionResponseType.FailedSilent;
          UIActionResponse.Name = UIActionName;
          UIActionResponse.Message = "ExecuteAgiliProveAction failed without proper exception";
        }
      }
      catch (Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException uarex)
      {
        // A UIActionResponseException carries a prepared response, which replaces the local one;
        // only CalledByAction is restamped.
        UIActionResponse = uarex.UIActionResponse;
        UIActionResponse.CalledByAction = UIActionName;
      }
      catch (Exception ex)
      {
        UIActionResponse.Status = UIActionResponseType.UnhandledException;
        UIActionResponse.Name = UIActionName;
        UIActionResponse.ErrorMessage = ("Problem running action <" + UIActionName + ">");
        UIActionResponse.ErrorDetails = ex.GetType().Name + " :: " + ex.Message;
        UIActionResponse.AddlInfo = ex.ToString();
      }

      #region Transaction Variables

      try
      {
        // Transaction variables are merged into existing Parameters without overwriting keys the
        // action already set; with no Parameters, the pulled set is used as is.
        if (UIActionResponse.Parameters != null)
        {
          var transVars = RulesetContext.PullTransactionVariables(null);
          foreach (var kvp in transVars)
          {
            if (!UIActionResponse.Parameters.ContainsKey(kvp.Key))
            {
              UIActionResponse.Parameters.Add(kvp.Key, kvp.Value);
            }
          }
        }
        else
        {
          UIActionResponse.Parameters = RulesetContext.PullTransactionVariables(null);
        }
      }
      catch { }

      #endregion

      // This unlock is unconditional, even for actions that never locked, so locks taken by the
      // action's consequences are released too; it skips when no defect is selected.
      UnlockObject();

      return UIActionResponse;

    }

    /// <summary>
    /// Uses the current otaDefect and the full "Defect" schema, so a defect must be selected and
    /// the connection open.
    /// </summary>
    public void FillDBEntity(Telsatra.AgiliProve.Core.API.Interfaces.DAL.ISignatureEntity entity)
    {
      _logger.Trace($"FillDBEntity::entity({Log4NetExtensions.LogParam(entity)})");
      List<IALMSchemaField> schemaFieldList = GetSchema("Defect");
      _almHelper.FillDBEntity_Defect(entity, otaDefect, schemaFieldList);
    }

    public List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
    {
      _logger.Trace($"GetApproverList::approvalPendingFieldName({Log4NetExtensions.LogParam(approvalPendingFieldName)})  approvalStatusFieldName({Log4NetExtensions.LogParam(approvalStatusFieldName)})  FieldValues({Log4NetExtensions.LogParam(FieldValues)})  limit({Log4NetExtensions.LogParam(limit)})  firstKey({Log4NetExtensions.LogParam(firstKey)})  lastKey({Log4NetExtensions.LogParam(lastKey)})  direction({Log4NetExtensions.LogParam(direction)})  uiActionName({Log4NetExtensions.LogParam(uiActionName)})");
      throw new NotImplementedException("First GetApproverList is not implemented");
    }

    public List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
    {
      _logger.Trace($"GetApproverList::fields({Log4NetExtensions.LogParam(fields)})  approvalPendingFieldName({Log4NetExtensions.LogParam(approvalPendingFieldName)})  approvalStatusFieldName({Log4NetExtensions.LogParam(approvalStatusFieldName)})  FieldValues({Log4NetExtensions.LogParam(FieldValues)})  perPage({Log4NetExtensions.LogParam(perPage)})  pageNumber({Log4NetExtensions.LogParam(pageNumber)})  uiActionName({Log4NetExtensions.LogParam(uiActionName)})");
      // Builds one approver row per matching defect, with Elements in the same order as fields.
      List<IApproverViewEntityItem> approverList = new List<IApproverViewEntityItem>();

      List defects = null;
      try
      {
        TDFilter bugFilter = GetTDFilter(FieldValues);
        defects = bugFilter.NewList();
      }
      catch (Exception ex)
      {
        // Only the message of the filter failure is kept in the AlmFilterException.
        throw new AlmFilterException(ex.Message);
      }

      //parse user
      string user = "";
      // The pending user is the text between the asterisks of the filter value, so a value of
      // "*name*" yields "name"; with no such key, user stays "" and no per-row user check is made.
      if (FieldValues.ContainsKey(approvalPendingFieldName))
      {
        user = FieldValues[approvalPendingFieldName].GetTextBetween("*", "*");
      }

      // Page numbers start at 1, so with perPage 10 and pageNumber 3 the scan starts after the
      // first 20 rows. With a user, the scan starts at the first row and the first 20 matching
      // rows are skipped instead, so the pages are over filtered rows only.
      int index = user.Length > 0 ? 0 : perPage * (pageNumber - 1);
      int skip = user.Length > 0 ? perPage * (pageNumber - 1) : 0;
      var recordCount = 0;

      // The OTA list is 1-based, so index is incremented before it is read. Without a user, the
      // first row read is perPage*(pageNumber-1)+1.
      while (recordCount < perPage && index < defects.Count)
      {
        index++;

        Bug thisDefect = (Bug)(defects[index]);

        if (user.Length > 0)
        {
          // The pending field is read as a comma-separated list with empty entries dropped, and
          // the user must equal one entry exactly; "a,,name" gives ["a","name"] and matches
          // "name".
          string wAssignValue = _almHelper.GetFieldStringRepresentation(thisDefect[approvalPendingFieldName]);
          string[] wAssigned = wAssignValue.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
          if (!wAssigned.Contains(user))
          {
            continue;
          }
        }

        // Matching rows before the requested page are skipped here, after the user test, so skip
        // counts only rows that belong to this user.
        if (skip > 0)
        {
          skip--;
          continue;
        }

        recordCount++;

        IApproverViewEntityItem approverItem = new ApproverViewEntityItem();
        List<string> elements = new List<string>();

        foreach (string thisField in fields)
        {
          elements.Add(_almHelper.GetFieldStringRepresentation(thisDefect[thisField]));
        }
        approverItem.AlmId = "" + thisDefect.ID;
        approverItem.Name = thisDefect.Summary;
        approverItem.Elements = elements.ToArray();
        approverItem.UIActionName = uiActionName;

        approverList.Add(approverItem);
      }
      return approverList.ToList();
    }

    /// <summary>
    /// Returns the size of the filtered list; the asterisk user extraction done by GetApproverList
    /// is not repeated here.
    /// </summary>
    public int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
    {
      _logger.Trace($"GetApproverListCount::approvalPendingFieldName({Log4NetExtensions.LogParam(approvalPendingFieldName)})  approvalStatusFieldName({Log4NetExtensions.LogParam(approvalStatusFieldName)})  FieldValues({Log4NetExtensions.LogParam(FieldValues)})");
      TDFilter bugFilter = GetTDFilter(FieldValues);
      List defects = bugFilter.NewList();
      return defects.Count;
    }


    /// <summary>
    /// -1 means no defect is selected or entityType is not "Defect", which keeps it apart from a
    /// real count of 0.
    /// </summary>
    public int GetAttachmentCount(string entityType)
    {
      _logger.Trace($"GetAttachmentCount::entityType({Log4NetExtensions.LogParam(entityType)})");
      switch (entityType)
      {
        case "Defect":
          if (otaDefect != null)
          {
            AttachmentFactory fact = (AttachmentFactory)otaDefect.Attachments;
            List attachments = fact.NewList("");
            return attachments.Count;
          }
          break;
        default:
          break;
      }
      return -1;
    }

    /// <summary>
    /// Reads attachments of the current otaDefect; defectId only builds the prefixed file name to
    /// match.
    /// </summary>
    public string GetAttachmentFileLocation(int defectId, string attachmentName)
    {
      _logger.Trace($"GetAttachmentFileLocation::defectId({Log4NetExtensions.LogParam(defectId)})  attachmentName({Log4NetExtensions.LogParam(attachmentName)})");
      string path = "";

      AttachmentFactory attachmentFactory = (AttachmentFactory)otaDefect.Attachments;
      List attachmentList = attachmentFactory.NewList("[force_refresh]");
      for (int i = 1; i <= attachmentList.Count; i++)
      {
        Attachment thisAttachment = (Attachment)attachmentList[i];
        // An attachment matches by its plain name or by the prefixed form; for defectId 42 and
        // "log.txt", a stored "BUG_42_log.txt" also matches.
        if (((IAttachment3)thisAttachment)[0].Equals(attachmentName))
        {
          // Load fills path with the download folder, and the returned location is that folder
          // joined with the matched file name.
          thisAttachment.Load(true, ref path);
          return path + "\\" + attachmentName;
        }
        else if (((IAttachment3)thisAttachment)[0].Equals(string.Format("BUG_{0}_{1}", defectId, attachmentName)))
        {
          thisAttachment.Load(true, ref path);
          return path + string.Format("\\BUG_{0}_{1}", defectId, attachmentName);
        }
      }
      // When nothing matches, path was never set and "" is returned.
      return path;
    }

    /// <summary>
    /// Returns "" for no selected defect or another entity type; the list format comes from the
    /// helper.
    /// </summary>
    public string GetAttachmentList(string entityType)
    {
      _logger.Trace($"GetAttachmentList::entityType({Log4NetExtensions.LogParam(entityType)})");
      switch (entityType)
      {
        case "Defect":
          if (otaDefect != null)
          {
            AttachmentFactory fact = (AttachmentFactory)otaDefect.Attachments;
            return _almHelper.GetAttachmentList(fact);
          }
          break;
        default:
          break;
      }
      return "";
    }

    /// <summary>
    /// Counts the current defect's defect-to-defect links, refreshed from the server; -1 follows
    /// the same rule as GetAttachmentCount.
    /// </summary>
    public int GetDefectCount(string entityType)
    {
      _logger.Trace($"GetDefectCount::entityType({Log4NetExtensions.LogParam(entityType)})");
      switch (entityType)
      {
        case "Defect":
          if (otaDefect != null)
          {
            ILinkFactory factDefect = (ILinkFactory)((ILinkable)otaDefect).BugLinkFactory;
            List linkDefect = factDefect.NewList("[force_refresh]");
            return linkDefect.Count;
          }
          break;
        default:
          break;
      }
      return -1;
    }

    /// <summary>
    /// Without filterDefinitions every defect in the project is counted; with them, GetTDFilter
    /// decides the rows.
    /// </summary>
    public int GetDefectCount(Dictionary<string, string> filterDefinitions = null)
    {
      _logger.Trace($"GetDefectCount::filterDefinitions({Log4NetExtensions.LogParam(filterDefinitions)})");
      BugFactory bdFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      List oDefectList;
      if (filterDefinitions == null)
        oDefectList = bdFactory.NewList("[force_refresh]");
      else
      {
        TDFilter defectFilter = GetTDFilter(filterDefinitions);
        oDefectList = defectFilter.NewList();
      }
      return oDefectList.Count;
    }

    public IDefectEntity GetDefectEntity(string almId)
    {
      _logger.Trace($"GetDefectEntity::almId({Log4NetExtensions.LogParam(almId)})");
      // Both connection checks run before AlmSetup so a dead connection is reported as
      // InvalidOperationException rather than a COM error.
      if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
      if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

      // An empty almId puts the object into new-defect mode with otaDefect null, so the Refresh
      // below fails and is reported as AlmEntityNotAvailableException.
      AlmSetup(almId);
      List<IALMSchemaField> schemaFieldList = GetSchema("Defect");
      try
      {
        otaDefect.Refresh();
      }
      catch (Exception ex)
      {
        throw new AlmEntityNotAvailableException("Req", almId == null ? "" : almId.ToString(), ex);
      }
      IDefectEntity defect = defectEntityFactory.GetNew();
      defect.Name = otaDefect.Summary;
      // almId must be numeric here; int.Parse throws otherwise.
      defect.AlmId = int.Parse(almId);
      defect.Fields = new List<IEntityField>();

      // Fields whose string form is empty are left out, and fields that fail to read are skipped
      // silently, so Fields may hold fewer entries than the schema.
      foreach (IALMSchemaField schemaField in schemaFieldList)
      {
        try
        {
          dynamic objField = otaDefect[schemaField.ALMFldName];
          string value = _almHelper.GetFieldStringRepresentation(objField, schemaField.ALMType);
          if (value.Length > 0)
          {
            try
            {
              defect.Fields.Add(GetNewEntityField(schemaField.ALMFldName, value));
            }
            catch (Exception ex)
            {
              _logger.WarnFormat("Problem adding field to Defect: FieldName({0}) Value ({1})", schemaField.ALMFldName, value);
              _logger.Warn("Exception", ex);
            }
          }
        }
        catch
        {
          //Just continue if can't
        }
      }

      // Attachment metadata only is collected; IsImage is decided from the file name by
      // ImageHelper.
      AttachmentFactory attachFactory = (AttachmentFactory)otaDefect.Attachments;
      List attachments = attachFactory.NewList("[force_refresh]");
      for (int a = 1; a <= attachments.Count; a++)
      {
        Attachment thisAttachment = (Attachment)attachments[a];
        IALMAttachment newAttachment = new ALMAttachment();
        newAttachment.Name = ((IAttachment3)thisAttachment)[0];
        newAttachment.Size = thisAttachment.FileSizeEx.ToString();
        newAttachment.Modified = thisAttachment.LastModified.ToString();
        newAttachment.IsImage = ImageHelper.IsImage(newAttachment.Name);

        defect.Attachments.Add(newAttachment);
      }

      // Defect-to-defect links and links to other entities go into two separate collections of the
      // result.
      LinkFactory linkFactoryDefect = (LinkFactory)((ILinkable)otaDefect).BugLinkFactory;
      _almHelper.AddDefectLinks(linkFactoryDefect, defect.LinkedDefects);


      LinkFactory linkFactoryLinked = (LinkFactory)((ILinkable)otaDefect).LinkFactory;

      _almHelper.AddLinksToDefect(otaDefect, linkFactoryLinked, defect.LinkedOthers);

      if (_logger.IsDebugEnabled)
      {
        _logger.DebugFormat("Success :: Return\n{0}", Newtonsoft.Json.JsonConvert.SerializeObject(defect));
      }

      return defect;
    }

    /// <summary>
    /// Works on defectId directly and does not change the current selection.
    /// </summary>
    public Dictionary<string, string> GetDefectFields(int defectId, List<string> fieldNames)
    {
      _logger.Trace($"GetDefectFields::defectId({Log4NetExtensions.LogParam(defectId)})  fieldNames({Log4NetExtensions.LogParam(fieldNames)})");
      BugFactory fact = (BugFactory)_almHelper.otaTDConn.BugFactory;
      Bug bug = (Bug)fact[defectId];
      if (bug == null)
      {
        var ex = new ArgumentException(string.Format("Unable to find defect ID <{0}>", defectId), "defectId");
        _logger.Error(ex.Message, ex);
        throw ex;
      }

      Dictionary<string, string> fieldResults = new Dictionary<string, string>();

      // Every requested name gets an entry, "" when the field object is null; a duplicate name in
      // fieldNames makes Dictionary.Add throw.
      foreach (string fn in fieldNames)
      {
        dynamic otaField = bug[fn];
        if (otaField != null)
        {
          fieldResults.Add(fn, _almHelper.GetFieldStringRepresentation(otaField));
        }
        else
        {
          fieldResults.Add(fn, "");
        }
      }

      return fieldResults;
    }

    public List<IDefectListItem> GetDefects(long recordLimit, Dictionary<string, string> filterDefinitions = null)
    {
      _logger.Trace($"GetDefects::recordLimit({Log4NetExtensions.LogParam(recordLimit)})  filterDefinitions({Log4NetExtensions.LogParam(filterDefinitions)})");
      List<IDefectListItem> defects = new List<IDefectListItem>();

      BugFactory bdFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      // DEFECT_UI_COLUMNS entries are split on commas and only the text before "~" is used as the
      // field name, so "BG_SUMMARY~Summary" reads BG_SUMMARY.
      string[] columns = RulesetContext.GetVariable("DEFECT_UI_COLUMNS").Split(',');
      List oDefectList;
      if (filterDefinitions == null)
        oDefectList = bdFactory.NewList("[force_refresh]");
      else
      {
        TDFilter defectFilter = GetTDFilter(filterDefinitions);
        oDefectList = defectFilter.NewList();
      }

      // The 1-based loop stops at whichever is smaller, the list size or recordLimit.
      for (int i = 1; i <= oDefectList.Count && i <= recordLimit; i++)
      {
        Bug oDefect = (Bug)oDefectList[i];

        IDefectListItem thisDefect = new DefectListItem();
        // Elements is always 10 long; with three columns, positions 3 to 9 stay null, and columns
        // past the tenth are ignored.
        thisDefect.Elements = new string[10];
        for (var col = 0; col < columns.Length && col < 10; col++)
        {
          thisDefect.Elements[col] = _almHelper.GetFieldStringRepresentation(oDefect[columns[col].GetTextBefore("~")]);
        }
        defects.Add(thisDefect);
      }
      return defects;
    }

    public List<IDefectListItem> GetDefects(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null)
    {
      _logger.Trace($"GetDefects::fields({Log4NetExtensions.LogParam(fields)})  perPage({Log4NetExtensions.LogParam(perPage)})  pageNumber({Log4NetExtensions.LogParam(pageNumber)})  filterDefinitions({Log4NetExtensions.LogParam(filterDefinitions)})");
      List<IDefectListItem> defects = new List<IDefectListItem>();

      BugFactory bdFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      List oDefectList;
      if (filterDefinitions == null)
        oDefectList = bdFactory.NewList("[force_refresh]");
      else
      {
        TDFilter defectFilter = GetTDFilter(filterDefinitions);
        oDefectList = defectFilter.NewList();
      }

      // Page numbers start at 1: perPage 10 and pageNumber 3 give rows 21 to 30, cut to 21 to 25
      // when the list has 25 rows.
      var min = ((pageNumber - 1) * perPage) + 1;
      var max = (min + perPage) - 1;
      if (max > oDefectList.Count) max = oDefectList.Count;

      // When the page lies past the end, min exceeds max and an empty list is returned.
      for (int i = min; i <= max; i++)
      {
        Bug oDefect = (Bug)oDefectList[i];

        IDefectListItem thisDefectItem = new DefectListItem();
        thisDefectItem.Elements = new string[fields.Count];
        int index = 0;
        foreach (var thisField in fields)
        {
          thisDefectItem.Elements[index] = _almHelper.GetFieldStringRepresentation(oDefect[thisField]);
          index++;
        }
        defects.Add(thisDefectItem);
      }
      return defects;
    }


    /// <summary>
    /// Defects have one schema, so the outer list always holds a single entry.
    /// </summary>
    public List<List<IALMSchemaField>> GetDefectSchemas()
    {
      _logger.Trace($"GetDefectSchemas::");
      List<List<IALMSchemaField>> retList = new List<List<IALMSchemaField>>();
      retList.Add(this.GetSchema("Defect"));
      return retList;
    }

    public string GetEntityId(string subEntityType)
    {
      _logger.Trace($"GetEntityId::subEntityType({Log4NetExtensions.LogParam(subEntityType)})");
      switch (subEntityType)
      {
        case "Defect": return Id;
        default:
          var ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
          throw ex;
      }
    }

    public string GetFieldValue(string fieldName)
    {
      _logger.Trace($"GetFieldValue::fieldName({Log4NetExtensions.LogParam(fieldName)})");
      // Only BG_ names are accepted; any other name throws ArgumentException.
      if (fieldName.StartsWith("BG_"))
      {
        if (isNewDefect)
        {
          return VirtualFieldSupport.GetFieldValue(fieldName);
        }
        else
        {
          // The release and cycle reference fields are read through the schema overload so their
          // schema type drives the string form; the schema lookup returns null when the field is
          // not in the sorted schema.
          if (fieldName.Equals("BG_DETECTED_IN_REL") || fieldName.Equals("BG_DETECTED_IN_RCYC") || fieldName.Equals("BG_TARGET_IN_REL") || fieldName.Equals("BG_TARGET_IN_RCYC"))
          {

            List<IALMSchemaField> allFields = this.GetSchema("Defect");
            var schemaField = allFields.FirstOrDefault(o => o.ALMFldName.Equals(fieldName));
            return GetFieldValue(fieldName, schemaField);
          }
          else
          {
            dynamic objField = otaDefect[fieldName];
            return _almHelper.GetFieldStringRepresentation(objField);
          }
        }
      }
      else
      {
        var ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
        throw ex;
      }
    }

    /// <summary>
    /// Unlike the single-argument overload, a new defect is rejected because there is no Bug object
    /// to read from.
    /// </summary>
    public string GetFieldValue(string fieldName, IALMSchemaField schemaField)
    {
      _logger.Trace($"GetFieldValue::fieldName({Log4NetExtensions.LogParam(fieldName)})  schemaField({Log4NetExtensions.LogParam(schemaField)})");
      if (fieldName.StartsWith("BG_"))
      {
        if (isNewDefect)
        {
          throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
        }
        else
        {
          dynamic objField = otaDefect[fieldName];
          return _almHelper.GetFieldStringRepresentation(objField, schemaField);
        }
      }
      else
      {
        var ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
        throw ex;
      }
    }

    public IOtaField GetOtaFieldDefinition(string fieldName)
    {
      _logger.Trace($"GetOtaFieldDefinition::fieldName({Log4NetExtensions.LogParam(fieldName)})");
      return _almHelper.GetOtaField(fieldName);
    }

    /// <summary>
    /// Only "Defect" is accepted; it maps to table BUG, and the field order comes from the global
    /// DEFECT_SORTED_FIELDS variable split on commas.
    /// </summary>
    public List<IALMSchemaField> GetSchema(string entityType)
    {
      _logger.Trace($"GetSchema::entityType({Log4NetExtensions.LogParam(entityType)})");
      if (_almHelper.otaTDConn == null) throw new InvalidOperationException("No TDConnection for Service");
      if (!_almHelper.otaTDConn.Connected) throw new InvalidOperationException("Not connected to a project");

      string ALMTableName = "";
      string sortedFields = "";

      switch (entityType)
      {
        case "Defect":
          ALMTableName = "BUG";
          sortedFields = RulesetContext.GetVariable("DEFECT_SORTED_FIELDS", RulesetVarType.Global);
          break;
        default:
          throw new ArgumentException("Entity type " + entityType + " is invalid for Defect");
      }

      List<IALMSchemaField> schemaList = _almHelper.GetSortedSchema(ALMTableName, schemaFieldFactory, sortedFields.Split(',').ToList());

      if (_logger.IsDebugEnabled)
      {
        _logger.DebugFormat("Success :: lstItems\n{0}", Newtonsoft.Json.JsonConvert.SerializeObject(schemaList));
      }

      return schemaList;
    }

    /// <summary>
    /// For an existing defect this reads otaDefect, so it throws when no defect is selected.
    /// </summary>
    public string Id
    {
      get
      {
        return (isNewDefect) ? "" : otaDefect.ID.ToString();
      }
    }

    public bool IsEntitySelected(string subEntityType)
    {
      _logger.Trace($"IsEntitySelected::subEntityType({Log4NetExtensions.LogParam(subEntityType)})");
      switch (subEntityType)
      {
        case "Defect": return otaDefect != null;
        default:
          var ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
          throw ex;
      }
    }

    /// <summary>
    /// A null subEntityType is treated as "Defect". With keepLocked, the defect is locked again
    /// right after posting.
    /// </summary>
    public void Post(string subEntityType = null, bool keepLocked = false)
    {
      _logger.Trace($"Post::subEntityType({Log4NetExtensions.LogParam(subEntityType)})  keepLocked({Log4NetExtensions.LogParam(keepLocked)})");
      switch (subEntityType)
      {
        case null:
        case "Defect":
          otaDefect.Post();
          if (keepLocked) otaDefect.LockObject();
          return;
      }
      throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmDefectData");

    }

    public void Refresh()
    {
      _logger.Trace($"Refresh::");
      if (otaDefect != null) otaDefect.Refresh();
    }

    /// <summary>
    /// With queue set, one queued email goes to the whole comma-joined list. Otherwise users are
    /// sent in batches of maxCount joined with ";": five users and maxCount 2 send batches of 2, 2
    /// and 1, the last one because recordCount reaches outstandingRecordCount.
    /// </summary>
    public void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
    {
      _logger.Trace($"SendEmail::subject({Log4NetExtensions.LogParam(subject)})  comment({Log4NetExtensions.LogParam(comment)})  toUsers({Log4NetExtensions.LogParam(toUsers)})  ccUsers({Log4NetExtensions.LogParam(ccUsers)})  groups({Log4NetExtensions.LogParam(groups)})  addAttachments({Log4NetExtensions.LogParam(addAttachments)})  queue({Log4NetExtensions.LogParam(queue)})  maxCount({Log4NetExtensions.LogParam(maxCount)})");
      List<string> compiledUserList = _almHelper.GetUserListForEmail(toUsers, groups, queue);

      string compiledToList = string.Join(",", compiledUserList);
      int outstandingRecordCount = compiledUserList.Count;
      int recordCount = 0;

      StringBuilder toList = new StringBuilder();
      string spacer = string.Empty;
      if (queue)
      {
        ((IALMSystemSupport)RulesetContext.SystemSupport).QueueEmail(compiledToList, ccUsers, subject, comment, this.EntityType, this.Id, this.Summary);
      }
      else
      {
        foreach (string user in compiledUserList)
        {
          toList.Append(spacer + user);
          spacer = ";";
          recordCount++;

          // A maxCount of 0 or less satisfies the first test on every user, so each user is mailed
          // alone.
          if (recordCount >= maxCount || recordCount == outstandingRecordCount)
          {
            try
            {
              bool testAttach = false;
              bool.TryParse(addAttachments, out testAttach);
              // flags is 8, or 9 when addAttachments parses as true; an unparsable string counts
              // as false.
              int flags = 8;
              if (testAttach)
              {
                flags += 1;
              }

              outstandingRecordCount -= recordCount;
              recordCount = 0;

              spacer = string.Empty;
              ((IMailableEntity)GetOtaDefect()).Mail(toList.ToString(), ccUsers, flags, subject, comment);
              toList.Clear();
              // ccUsers is cleared after the first successful send, so copies go only with the
              // first batch.
              ccUsers = string.Empty;
            }
            catch (System.Runtime.InteropServices.COMException ex)
            {
              toList.Clear();
              switch (ex.ErrorCode)
              {
                case -2147220455:
                case -2147220457:
                case -2147220094:
                  RulesetContext.AddPostProcessingMessage(new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage("Error sending email", "The email wasn't sent because the selected user doesn't have an email address configured.", ""));
                  break;
                default:
                  RulesetContext.AddPostProcessingMessage(new Telsatra.AgiliProve.Core.API.Models.PostProcessMessage("Error sending email", "Error sending email\nCode: " + ex.ErrorCode.ToString() + "\nMessage:" + ex.Message, ""));
                  break;
              }
            }
          }
        }
      }
    }

    /// <summary>
    /// New defects store the value in VirtualFieldSupport; existing ones must be selected first.
    /// </summary>
    public void SetFieldValue(string fieldName, string value)
    {
      _logger.Trace($"SetFieldValue::fieldName({Log4NetExtensions.LogParam(fieldName)})  value({Log4NetExtensions.LogParam(value)})");
      if (fieldName.StartsWith("BG_"))
      {
        if (isNewDefect)
        {
          VirtualFieldSupport.SetFieldValue(fieldName, value);
        }
        else
        {
          verifyEntitySelected("Defect");
          // When VirtualFieldSupport is holding the same defect, identified by BG_BUG_ID, the
          // write goes there so its pending values stay in step with the Bug.
          if (VirtualFieldSupport != null && otaDefect.ID.ToString().Equals(VirtualFieldSupport.GetFieldValue("BG_BUG_ID")))
          {
            VirtualFieldSupport.SetFieldValue(fieldName, value);
          }
          else
          {
            ((IBug2)this.otaDefect)[fieldName] = value;
          }
        }
      }
      else
      {
        var ex = new ArgumentException("SetFieldValue : Invalid field name " + fieldName, "fieldName");
        _logger.Error(ex.Message, ex);
        throw ex;
      }
    }

    /// <summary>
    /// Writes through the helper, which converts the string by schemaField; new defects are
    /// rejected.
    /// </summary>
    public void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
    {
      _logger.Trace($"SetFieldValue::fieldName({Log4NetExtensions.LogParam(fieldName)})  value({Log4NetExtensions.LogParam(value)})  schemaField({Log4NetExtensions.LogParam(schemaField)})");
      if (fieldName.StartsWith("BG_"))
      {
        if (isNewDefect)
        {
          throw new ArgumentException("GetFieldValue with schema field for " + fieldName + " is not valid on new item");
        }
        else
        {

          _almHelper.SetFieldStringRepresentation(otaDefect, value, schemaField);
        }
      }
      else
      {
        var ex = new ArgumentException("GetFieldValue : Invalid field name " + fieldName, "fieldName");
        throw ex;
      }
    }

    public string Summary
    {
      get
      {
        return (isNewDefect) ? "" : otaDefect.Summary;
      }
    }

    /// <summary>
    /// Returns nothing and only checks by side effect: building the filter and its list throws when
    /// the filter cannot be applied, and a null filter checks nothing.
    /// </summary>
    public void VerifyFilter(Dictionary<string, string> filter)
    {
      _logger.Trace($"VerifyFilter::filter({Log4NetExtensions.LogParam(filter)})");
      List<IDefectListItem> defects = new List<IDefectListItem>();

      BugFactory bdFactory = (BugFactory)_almHelper.otaTDConn.BugFactory;
      string[] columns = RulesetContext.GetVariable("DEFECT_UI_COLUMNS").Split(',');
      if (filter != null)
      {
        TDFilter defectFilter = GetTDFilter(filter);
        List oDefectList = defectFilter.NewList();
      }
    }

    #region Hard Lock Functions

    /// <summary>
    /// Takes a normal OTA lock first, then rewrites that session's LOCKS row for this bug to a
    /// marker user, a fixed lock time and session 0, so the row no longer belongs to the current
    /// session.
    /// </summary>
    public void AddHardLock()
    {
      _logger.Trace($"AddHardLock::");
      otaDefect.LockObject();
      string sql = "UPDATE LOCKS SET LK_USER = 'AgiliProve HardLock', lk_Lock_time = '2057,11,11,11,11,11', lk_session_id=0 Where LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' AND LK_OBJECT_KEY = '" + SqlQuote(Id) + "' AND LK_OBJECT_TYPE = 'BUG'";
      Command command = (Command)_almHelper.otaTDConn.Command;
      command.CommandText = sql;
      command.Execute();

      // Refresh reloads the defect after the direct table change.
      otaDefect.Refresh();
    }

    /// <summary>
    /// Gives the LOCKS row for this bug back to the current user and session, so it can again be
    /// handled as an ordinary lock of this session.
    /// </summary>
    public void RemoveHardLock()
    {
      _logger.Trace($"RemoveHardLock::");
      string updateSql = "Update Locks set LK_USER = '" + SqlQuote(_almHelper.otaTDConn.UserName) + "', LK_SESSION_ID = '" + _almHelper.otaTDConn.ProjectSessionId.ToString() + "' where LK_OBJECT_KEY = '" + SqlQuote(Id) + "' and LK_OBJECT_TYPE = 'BUG'";
      Command command = (Command)_almHelper.otaTDConn.Command;
      command.CommandText = updateSql;
      command.Execute();
    }

    /// <summary>
    /// IsHardLocked
    /// </summary>
    /// <returns> true if it is hard locked </returns>
    public bool IsHardLocked()
    {
      _logger.Trace($"IsHardLocked::");
      if (isNewDefect) return false;
      string query = "SELECT LK_USER, LK_SESSION_ID from LOCKS where LK_OBJECT_KEY = '" + SqlQuote(Id) + "' AND LK_OBJECT_TYPE = 'BUG'";
      Command command = (Command)_almHelper.otaTDConn.Command;
      command.CommandText = query;
      Recordset recordSet = (Recordset)command.Execute();
      // Only the first returned row is checked, and it counts as hard locked only when its LK_USER
      // is the marker written by AddHardLock.
      if (recordSet.RecordCount > 0)
      {
        string lockUser = recordSet.get_FieldValue("LK_USER").ToString();
        if (lockUser.Equals("AgiliProve HardLock"))
        {
          return true;
        }
      }
      return false;
    }
    #endregion hardlock region

    #region Versioning Region

    public bool IsVersionControl()
    {
      _logger.Trace($"IsVersionControl::");
      return _almHelper.IsVersionControlEnabled();
    }

    /// <summary>
    /// Version control state is reported from the helper, not from the defect.
    /// </summary>
    public bool IsCheckedOut()
    {
      _logger.Trace($"IsCheckedOut::");
      throw new NotImplementedException();
    }

    /// <summary>
    /// Always returns "".
    /// </summary>
    public string GetCheckedOutByUser()
    {
      _logger.Trace($"GetCheckedOutByUser::");
      return "";
    }

    public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
    {
      _logger.Trace($"CheckOut::comment({Log4NetExtensions.LogParam(comment)})  allowAlreadyCheckedOut({Log4NetExtensions.LogParam(allowAlreadyCheckedOut)})");
      throw new NotImplementedException();
    }

    public void CheckIn(string comment, bool allowAlreadyCheckedIn)
    {
      _logger.Trace($"CheckIn::comment({Log4NetExtensions.LogParam(comment)})  allowAlreadyCheckedIn({Log4NetExtensions.LogParam(allowAlreadyCheckedIn)})");
      throw new NotImplementedException();
    }

    public void UndoCheckOut(bool allowAlreadyCheckedIn)
    {
      _logger.Trace($"UndoCheckOut::allowAlreadyCheckedIn({Log4NetExtensions.LogParam(allowAlreadyCheckedIn)})");
      throw new NotImplementedException();
    }
    #endregion

    /// <summary>
    /// Any exception, including a null otaDefect, is reported as not locked.
    /// </summary>
    public bool IsLocked()
    {
      _logger.Trace($"IsLocked::");

      try
      {
        return otaDefect.IsLocked;
      }
      catch
      {
        return false;
      }
    }

    /// <summary>
    /// With no defect selected this does nothing; errors from the OTA lock are logged and rethrown.
    /// </summary>
    public void LockObject()
    {
      _logger.Trace($"LockObject::");
      try
      {
        if (otaDefect == null)
        {
          return;
        }

        // LockObject returning true only triggers a debug log here.
        if (otaDefect.LockObject()) _logger.Debug("LockObject refreshed data RunId(" + Id + ")");
      }
      catch (Exception ex)
      {
        _logger.Error("LockObject threw an exception", ex);
        throw;
      }
    }

    /// <summary>
    /// Skips when no defect is selected, so callers such as DoUIAction can call it unconditionally.
    /// </summary>
    public void UnlockObject()
    {
      _logger.Trace($"UnlockObject::");
      try
      {
        if (otaDefect == null)
        {
          return;
        }

        otaDefect.UnLockObject();
      }
      catch (Exception ex)
      {
        _logger.Error("LockObject threw an exception", ex);
        throw;
      }
    }

    /// <summary>
    /// Saves both the selection and the new-defect flag so a nested AlmSetup can be undone with
    /// RecoverStash.
    /// </summary>
    public void StashState()
    {
      _logger.Trace($"StashState::");
      Stash_isNewDefect = this.isNewDefect;
      Stash_otaDefect = otaDefect;
    }

    public void RecoverStash()
    {
      _logger.Trace($"RecoverStash::");
      isNewDefect = Stash_isNewDefect;
      otaDefect = Stash_otaDefect;
      otaDefect = Stash_otaDefect;
    }



    #region Private Functions

    private IEntityField GetNewEntityField(string name, string value)
    {
      _logger.Trace($"GetNewEntityField::name({Log4NetExtensions.LogParam(name)})  value({Log4NetExtensions.LogParam(value)})");
      IEntityField entityField = entityFieldFactory.GetNew();
      entityField.Name = name;
      entityField.Value = value;
      return entityField;
    }

    /// <summary>
    /// Plain keys are applied to the bug filter. Keys of the form "BUG-REQ-&gt;FIELD" are applied
    /// to a requirement filter, which then becomes a cross filter on the bugs; other prefixes
    /// before "-&gt;" are ignored.
    /// </summary>
    private TDFilter GetTDFilter(Dictionary<string, string> FieldValues)
    {
      _logger.Trace($"GetTDFilter::FieldValues({Log4NetExtensions.LogParam(FieldValues)})");
      BugFactory workFact = (BugFactory)_almHelper.otaTDConn.BugFactory;
      ReqFactory relatedWorkFact = (ReqFactory)_almHelper.otaTDConn.ReqFactory;

      TDFilter workFilter = (TDFilter)workFact.Filter;
      TDFilter relatedWorkFilter = (TDFilter)relatedWorkFact.Filter;

      bool relatedFilter = false;
      try
      {
        // For {"BG_STATUS":"Open","BUG-REQ->RQ_REQ_NAME":"x"}, BG_STATUS goes on the bug filter
        // and RQ_REQ_NAME on the requirement filter, whose Text is passed to SetXFilter.
        foreach (string key in FieldValues.Keys)
        {
          if (!key.Contains("->"))
          {
            string value = FieldValues[key];
            ((ITDFilter2)workFilter)[key] = FieldValues[key];
          }
          else
          {
            string modEntity = key.GetTextBefore("->");
            string modKey = key.GetTextAfter("->");
            string modValue = FieldValues[key];
            switch (modEntity)
            {
              case "BUG-REQ":
                relatedFilter = true;
                ((ITDFilter2)relatedWorkFilter)[modKey] = modValue;
                break;
            }
          }
        }

        // Ordering by BG_BUG_ID keeps the row numbers used for paging in the list methods stable
        // between calls.
        workFilter.set_Order("BG_BUG_ID", 1);

        if (relatedFilter)
          workFilter.SetXFilter("BUG-REQ", true, relatedWorkFilter.Text);

        return workFilter;
      }
      catch (Exception ex)
      {
        // Any failure, including a null FieldValues, becomes AlmFilterException with only the
        // message kept.
        throw new AlmFilterException(ex.Message);
      }
    }

    /// <summary>
    /// Relies on IsEntitySelected, so a type other than "Defect" throws its ArgumentException
    /// before this one.
    /// </summary>
    private void verifyEntitySelected(string entType)
    {
      _logger.Trace($"verifyEntitySelected::entType({Log4NetExtensions.LogParam(entType)})");
      if (!IsEntitySelected(entType))
      {
        throw new System.ArgumentException("No " + entType.ToString() + " Selected", "entType");
      }
    }

    /// <summary>
    /// Doubles single quotes for SQL string literals, so "a'b" becomes "a''b"; null becomes "".
    /// </summary>
    private static string SqlQuote(string value)
    {
      return value == null ? "" : value.Replace("'", "''");
    }

    #endregion Private Functions

    /// <summary>
    /// The logger is named after the declaring type's full name, found by reflection.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
  }
}

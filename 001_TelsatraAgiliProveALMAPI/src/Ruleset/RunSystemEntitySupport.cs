/*
 * Exposes a test-run record, and its steps, to the ruleset engine through one support object.
 * Plain data, locking, check-in/out, query and attachment calls log a trace and pass straight to
 * the run data object that the ALM helper currently holds. Lifecycle hooks (field edits, new,
 * move, post, delete, module entry and exit, dialogs) instead look up a named executable on the
 * "Run" ruleset entity and run its verifications and consequences. These hooks retry while a
 * UIActionResponseException resolves to CONTINUE and stop on TRUE or FALSE. The ruleset entity is
 * read at construction and again only through ResetRulesetEntity.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Reflection;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
/// <summary>
/// Adapter between the ruleset engine and the run data layer. It holds no run state of its own
/// beyond the cached ruleset entity; everything else is read through AlmRunData on demand.
/// </summary>
[AnalyzeLogging]
public class RunSystemEntitySupport : AbstractALMSystemEntitySupport, IRunSystemEntitySupport, ISystemEntitySupportLockable
{
  /// <summary>
  /// One logger per class, named after the declaring type's full name, shared by all instances for
  /// the trace lines each member writes on entry.
  /// </summary>
  private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
  /// <summary>
  /// Re-read from the helper on every access rather than stored, so each call reaches whatever run
  /// data object the helper holds at that moment.
  /// </summary>
  public IAlmRunData AlmRunData { get { return ALMSystemSupport.AlmHelper.AlmRunData; } }
  /// <summary>
  /// Ruleset definition for the "Run" entity, holding field mappings, named executables and the
  /// action list used by the hooks and GetUIActions.
  /// </summary>
  IRulesetEntity runRulesetEntity = null;

  /// <summary>
  /// The system support object must be assigned before the ruleset entity lookup on the next lines,
  /// because that lookup goes through its RulesetContext.
  /// </summary>
  public RunSystemEntitySupport(IALMSystemSupport almSystemSupport)
  {
    _logger.Trace("<constructor>RunSystemEntitySupport::almSystemSupport(" + _logger.LogParam(almSystemSupport) + ")");
    this.almSystemSupport = almSystemSupport;
    runRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Run");
  }

  /// <summary>
  /// Re-reads the "Run" ruleset entity from the context, so later hooks use the context's current
  /// definition instead of the one read at construction.
  /// </summary>
  public override void ResetRulesetEntity()
  {
    _logger.Trace("ResetRulesetEntity::");
    runRulesetEntity = almSystemSupport.RulesetContext.GetRulesetEntity("Run");
  }

  public override string EntityType { get { return "Run"; } }
  public override string Id { get { return AlmRunData.Id; } }
  public override string Name { get { return AlmRunData.Name; } }

  /// <summary>
  /// Every field is reported visible; the field name is only traced.
  /// </summary>
  public override bool IsFieldVisible(string fieldName)
  {
    _logger.Trace("IsFieldVisible::fieldName(" + _logger.LogParam(fieldName) + ")");
    return true;
  }
  /// <summary>
  /// Both SetFieldValue overloads write through the run data object; the overload with a schema
  /// field passes that schema along unchanged.
  /// </summary>
  public override void SetFieldValue(string fieldName, string value)
  {
    _logger.Trace("SetFieldValue::fieldName(" + _logger.LogParam(fieldName) + ")  value(" + _logger.LogParam(value) + ")");
    AlmRunData.SetFieldValue(fieldName, value);
  }
  public override void SetFieldValue(string fieldName, string value, IALMSchemaField schemaField)
  {
    _logger.Trace("SetFieldValue::fieldName(" + _logger.LogParam(fieldName) + ")  value(" + _logger.LogParam(value) + ")  schemaField(" + _logger.LogParam(schemaField) + ")");
    AlmRunData.SetFieldValue(fieldName, value, schemaField);
  }
  public override string GetFieldValue(string fieldName)
  {
    _logger.Trace("GetFieldValue::fieldName(" + _logger.LogParam(fieldName) + ")");
    return AlmRunData.GetFieldValue(fieldName);
  }
  public override string GetFieldValue(string fieldName, IALMSchemaField schemaField)
  {
    _logger.Trace("GetFieldValue::fieldName(" + _logger.LogParam(fieldName) + ")  schemaField(" + _logger.LogParam(schemaField) + ")");
    return AlmRunData.GetFieldValue(fieldName, schemaField);
  }
  /// <summary>
  /// Returns the id the run data object reports for the named sub-entity type, such as a step.
  /// </summary>
  public override string GetEntityId(string subEntityType)
  {
    _logger.Trace("GetEntityId::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    return AlmRunData.GetEntityId(subEntityType);
  }

  /// <summary>
  /// IsLocked, AddHardLock, RemoveHardLock and IsHardLocked all delegate to the run data object,
  /// which keeps the lock state.
  /// </summary>
  public override bool IsLocked()
  {
    _logger.Trace("IsLocked::");
    return AlmRunData.IsLocked();
  }
  public void AddHardLock()
  {
    _logger.Trace("AddHardLock::");
    AlmRunData.AddHardLock();
  }
  public void RemoveHardLock()
  {
    _logger.Trace("RemoveHardLock::");
    AlmRunData.RemoveHardLock();
  }

  /// <summary>
  /// Is this instance hard locked?
  /// </summary>
  public bool IsHardLocked()
  {
    _logger.Trace("IsHardLocked::");
    return AlmRunData.IsHardLocked();
  }

  /// <summary>
  /// Runs no rules before a field is modified; it only writes a trace line.
  /// </summary>
  public override void PreFieldModifyHook(string fieldName)
  {
    _logger.Trace("PreFieldModifyHook::fieldName(" + _logger.LogParam(fieldName) + ")");
  }

  public override void Refresh()
  {
    _logger.Trace("Refresh::");
    AlmRunData.Refresh();
  }

  /// <summary>
  /// The parameterless form asks about the run itself; the other overload asks about a named
  /// sub-entity type.
  /// </summary>
  public override bool IsEntitySelected()
  {
    _logger.Trace("IsEntitySelected::");
    return AlmRunData.IsEntitySelected();
  }
  public override bool IsEntitySelected(string subEntityType)
  {
    _logger.Trace("IsEntitySelected::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    return AlmRunData.IsEntitySelected(subEntityType);
  }

  /// <summary>
  /// Answers whether a field may take a new value by running that field's FieldCanChange rules. The
  /// value is published first as the local ruleset variable "NewValue" so rule expressions can read
  /// it; null is stored as an empty string.
  /// </summary>
  public override bool FieldCanChange(string fieldName, string newValue)
  {
    _logger.Trace("FieldCanChange::fieldName(" + _logger.LogParam(fieldName) + ")  newValue(" + _logger.LogParam(newValue) + ")");
    almSystemSupport.RulesetContext.SetVariable("NewValue", newValue ?? "", RulesetVarType.Local);
    IField field = null;
    // A field missing from the mapping leaves field null, and the answer then falls back to
    // whether the mapping as a whole is editable.
    runRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
    if (field == null)
      return runRulesetEntity.FieldMapping.isEditable();
    // A mapped field that is not editable returns false without running any rules.
    if (field.isEditable())
    {
      while (true)
      {
        // Verifications run before consequences, so a failing check stops the consequences from
        // running. Reaching the return means both passed.
        try
        {
          field.FieldCanChange.ExecuteVerifications();
          field.FieldCanChange.ExecuteConsequences();
          return true;
        }
        catch (UIActionResponseException ex)
        {
          // The system support resolves the UI response into a result. TRUE or FALSE becomes the
          // answer, CONTINUE retries from the verifications, and any other value is an
          // InvalidOperationException carrying the response status.
          switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
          {
            case HandleUIActionResult.TRUE:
              return true;
            case HandleUIActionResult.FALSE:
              return false;
            case HandleUIActionResult.CONTINUE:
              // This break only leaves the switch, so the while loop runs the verifications and
              // consequences again.
              break;
            default:
              throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
          }
        }
      }
    }
    return false;
  }

  /// <summary>
  /// Runs the consequences attached to a field's change event; a field absent from the mapping is
  /// ignored.
  /// </summary>
  public override void FieldChange(string fieldName)
  {
    _logger.Trace("FieldChange::fieldName(" + _logger.LogParam(fieldName) + ")");
    IField field = null;
    runRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out field);
    if (field == null)
      return;
    // Repeats only while a UI response resolves to CONTINUE; the break after the try ends the loop
    // once the consequences finish without an exception.
    while (true)
    {
      try
      {
        field.FieldChange.ExecuteConsequences();
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
          // The method returns nothing, so TRUE and FALSE both simply end the hook.
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            continue;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
      break;
    }
  }

  /// <summary>
  /// Runs the "RunNew" or "StepNew" consequences. A null sub-entity type falls back to EntityType,
  /// so New() with no argument acts on the run.
  /// </summary>
  public override void New(string subEntityType = null)
  {
    _logger.Trace("New::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    IExecutableSupport executableSupport = null;
    // Only "Run" and "Step" pick an executable name; the name is the sub-entity type followed by
    // the hook name.
    switch (subEntityType ?? EntityType)
    {
      case "Run":
        executableSupport = runRulesetEntity.GetExecutableSupport("RunNew");
        break;
      case "Step":
        executableSupport = runRulesetEntity.GetExecutableSupport("StepNew");
        break;
    }
    // Consequences are retried while a UI response resolves to CONTINUE; TRUE and FALSE both end
    // the call, and success breaks out of the loop.
    while (true)
    {
      try
      {
        executableSupport.ExecuteConsequences();
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            continue;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
      break;
    }
  }
  
  /// <summary>
  /// Same dispatch and retry pattern as New, using the "RunMoveTo" and "StepMoveTo" executables.
  /// </summary>
  public override void MoveTo(string subEntityType = null)
  {
    _logger.Trace("MoveTo::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    IExecutableSupport executableSupport = null;
    switch (subEntityType ?? EntityType)
    {
      case "Run":
        executableSupport = runRulesetEntity.GetExecutableSupport("RunMoveTo");
        break;
      case "Step":
        executableSupport = runRulesetEntity.GetExecutableSupport("StepMoveTo");
        break;
    }
    while (true)
    {
      try
      {
        executableSupport.ExecuteConsequences();
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            continue;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
      break;
    }
  }

  /// <summary>
  /// Decides whether a run or step may be posted by running "RunCanPost" or "StepCanPost". Passing
  /// both verifications and consequences gives true; otherwise a UI response decides.
  /// </summary>
  public override bool CanPost(string subEntityType = null)
  {
    _logger.Trace("CanPost::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    IExecutableSupport executableSupport = null;
    switch (subEntityType ?? EntityType)
    {
      case "Run":
        executableSupport = runRulesetEntity.GetExecutableSupport("RunCanPost");
        break;
      case "Step":
        executableSupport = runRulesetEntity.GetExecutableSupport("StepCanPost");
        break;
    }
    // result is assigned only on the success path. The TRUE and FALSE cases return directly and
    // CONTINUE loops, so the final return is reached only after a clean pass.
    bool result;
    while (true)
    {
      try
      {
        executableSupport.ExecuteVerifications();
        executableSupport.ExecuteConsequences();
        result = true;
        break;
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
            return true;
          case HandleUIActionResult.FALSE:
            return false;
          case HandleUIActionResult.CONTINUE:
            // Leaves the switch only; the loop then reruns the verifications from the start.
            break;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Posting itself runs no ruleset executable. The run data object saves the record, and
  /// keepLocked, true by default, is passed to it unchanged.
  /// </summary>
  public override void Post(string subEntityType = null, bool keepLocked = true)
  {
    _logger.Trace("Post::subEntityType(" + _logger.LogParam(subEntityType) + ")  keepLocked(" + _logger.LogParam(keepLocked) + ")");
    AlmRunData.Post(subEntityType, keepLocked);
  }

  /// <summary>
  /// Runs the "RunAfterPost" or "StepAfterPost" consequences. Callers run it after Post; it does
  /// not call Post itself.
  /// </summary>
  public override void AfterPost(string subEntityType = null)
  {
    _logger.Trace("AfterPost::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    IExecutableSupport executableSupport = null;
    switch (subEntityType ?? EntityType)
    {
      case "Run":
        executableSupport = runRulesetEntity.GetExecutableSupport("RunAfterPost");
        break;
      case "Step":
        executableSupport = runRulesetEntity.GetExecutableSupport("StepAfterPost");
        break;
    }
    while (true)
    {
      try
      {
        executableSupport.ExecuteConsequences();
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            continue;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
      break;
    }
  }

  /// <summary>
  /// Mirrors CanPost with the "RunCanDelete" and "StepCanDelete" executables. Example: a
  /// verification that raises a UI response the user answers so it resolves to FALSE makes this
  /// return false before any consequences run.
  /// </summary>
  public override bool CanDelete(string subEntityType = null)
  {
    _logger.Trace("CanDelete::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    IExecutableSupport executableSupport = null;
    switch (subEntityType ?? EntityType)
    {
      case "Run":
        executableSupport = runRulesetEntity.GetExecutableSupport("RunCanDelete");
        break;
      case "Step":
        executableSupport = runRulesetEntity.GetExecutableSupport("StepCanDelete");
        break;
    }
    bool result;
    while (true)
    {
      try
      {
        executableSupport.ExecuteVerifications();
        executableSupport.ExecuteConsequences();
        result = true;
        break;
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
            return true;
          case HandleUIActionResult.FALSE:
            return false;
          case HandleUIActionResult.CONTINUE:
            break;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
    }
    return result;
  }

  /// <summary>
  /// Deletion goes directly to the run data object without running CanDelete first, so callers that
  /// need the rule check call CanDelete beforehand.
  /// </summary>
  public override void DeleteCurrentEntity(string subEntityType = null)
  {
    _logger.Trace("DeleteCurrentEntity::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    AlmRunData.DeleteCurrentEntity(subEntityType);
  }

  /// <summary>
  /// Comments are not supported for runs; any call throws NotImplementedException after the trace.
  /// </summary>
  public override bool CanAddComment(string subEntityType = null)
  {
    _logger.Trace("CanAddComment::subEntityType(" + _logger.LogParam(subEntityType) + ")");
    throw new NotImplementedException("ALM Add Comment not yet implemented.");
  }

  /// <summary>
  /// Passes the named UI action to the run data object and returns its response unchanged.
  /// </summary>
  public override IUIActionResponse DoUIAction(string UIActionName)
  {
    _logger.Trace("DoUIAction::UIActionName(" + _logger.LogParam(UIActionName) + ")");
    return AlmRunData.DoUIAction(UIActionName);
  }

  public override void DialogBox(string name, bool isOpen)
  {
    _logger.Trace("DialogBox::name(" + _logger.LogParam(name) + ")  isOpen(" + _logger.LogParam(isOpen) + ")");
    // The "RunDialog" executable is handed to the base class's HandleDialogBox together with the
    // dialog name and whether it is opening or closing.
    IExecutableSupport HandleFormLoad = runRulesetEntity.GetExecutableSupport("RunDialog");
    HandleDialogBox(name, isOpen, HandleFormLoad);
  }

  /// <summary>
  /// Runs the "RunEnterModule" consequences. The executable is looked up inside the try, so each
  /// CONTINUE retry looks it up again before running. TRUE and FALSE both end the call.
  /// </summary>
  public void EnterModule()
  {
    _logger.Trace("EnterModule::");
    while (true)
    {
      try
      {
        IExecutableSupport executableSupport = runRulesetEntity.GetExecutableSupport("RunEnterModule");
        executableSupport.ExecuteConsequences();
        return;
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
            return;
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            break;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
    }
  }

  /// <summary>
  /// Counterpart of EnterModule for leaving the module, using "RunExitModule" with the same retry
  /// and result handling.
  /// </summary>
  public void ExitModule()
  {
    _logger.Trace("ExitModule::");
    while (true)
    {
      try
      {
        IExecutableSupport executableSupport = runRulesetEntity.GetExecutableSupport("RunExitModule");
        executableSupport.ExecuteConsequences();
        return;
      }
      catch (UIActionResponseException ex)
      {
        switch (almSystemSupport.HandleUIActionResponse(ex, EntityType))
        {
          case HandleUIActionResult.TRUE:
            return;
          case HandleUIActionResult.FALSE:
            return;
          case HandleUIActionResult.CONTINUE:
            break;
          default:
            throw new InvalidOperationException("Bad UIActionResponseExceptionType (" + ex.UIActionResponse.Status.ToString() + ")", ex);
        }
      }
    }
  }

  /// <summary>
  /// Does nothing when no virtual field support is set; otherwise clears the required flag on the
  /// named field. ignoreError is passed through unchanged.
  /// </summary>
  public void ClearFieldReqd(string fldName, bool ignoreError = true)
  {
    _logger.Trace("ClearFieldReqd::fldName(" + _logger.LogParam(fldName) + ")  ignoreError(" + _logger.LogParam(ignoreError) + ")");
    if (VirtualFieldSupport != null)
    {
      VirtualFieldSupport.ClearFieldReqd(fldName, ignoreError);
    }
  }

  /// <summary>
  /// Same guard as ClearFieldReqd; marks the named field as required when virtual field support is
  /// present.
  /// </summary>
  public void SetFieldReqd(string fldName, bool ignoreError = true)
  {
    _logger.Trace("SetFieldReqd::fldName(" + _logger.LogParam(fldName) + ")  ignoreError(" + _logger.LogParam(ignoreError) + ")");
    if (VirtualFieldSupport != null)
    {
      VirtualFieldSupport.SetFieldReqd(fldName, ignoreError);
    }
  }

  /// <summary>
  /// Determines whether this instance is version control.
  /// </summary>
  /// <returns>
  /// 	<c>true</c> if this instance is version control; otherwise, <c>false</c>.
  /// </returns>
  public bool IsVersionControl()
  {
    _logger.Trace("IsVersionControl::");
    return AlmRunData.IsVersionControl();
  }

  /// <summary>
  /// Determines whether this instance is checked out.
  /// </summary>
  /// <returns>
  /// 	<c>true</c> if this instance is checked out; otherwise, <c>false</c>.
  /// </returns>
  public bool IsCheckedOut()
  {
    _logger.Trace("IsCheckedOut::");
    return AlmRunData.IsCheckedOut();
  }

  /// <summary>
  /// Returns the user the run data object reports as holding the checkout.
  /// </summary>
  public string GetCheckedOutByUser()
  {
    _logger.Trace("GetCheckedOutByUser::");
    return AlmRunData.GetCheckedOutByUser();
  }

  /// <summary>
  /// CheckIn, CheckOut and UndoCheckOut forward their flags to the run data object. CheckOut
  /// reports through checkOutPerformed whether a checkout actually took place.
  /// </summary>
  public void CheckIn(string comment, bool allowAlreadyCheckedIn)
  {
    _logger.Trace("CheckIn::comment(" + _logger.LogParam(comment) + ")  allowAlreadyCheckedIn(" + _logger.LogParam(allowAlreadyCheckedIn) + ")");
    AlmRunData.CheckIn(comment, allowAlreadyCheckedIn);
  }

  public void CheckOut(string comment, bool allowAlreadyCheckedOut, out bool checkOutPerformed)
  {
    _logger.Trace("CheckOut::comment(" + _logger.LogParam(comment) + ")  allowAlreadyCheckedOut(" + _logger.LogParam(allowAlreadyCheckedOut) + ")");
    AlmRunData.CheckOut(comment, allowAlreadyCheckedOut, out checkOutPerformed);
  }

  public void UndoCheckOut(bool allowAlreadyCheckedIn)
  {
    _logger.Trace("UndoCheckOut::allowAlreadyCheckedIn(" + _logger.LogParam(allowAlreadyCheckedIn) + ")");
    AlmRunData.UndoCheckOut(allowAlreadyCheckedIn);
  }

  /// <summary>
  /// Sets the lock.
  /// </summary>
  public void LockObject()
  {
    _logger.Trace("LockObject::");
    AlmRunData.LockObject();
  }

  /// <summary>
  /// Removes the lock.
  /// </summary>
  public void UnlockObject()
  {
    _logger.Trace("UnlockObject::");
    AlmRunData.UnlockObject();
  }

  /// <summary>
  /// Points the run data object at a run and a step; doRefresh, false by default, is forwarded with
  /// them.
  /// </summary>
  public void AlmOtaRunSetup(string runId, string stepId, bool doRefresh = false)
  {
    _logger.Trace("AlmOtaRunSetup::runId(" + _logger.LogParam(runId) + ")  stepId(" + _logger.LogParam(stepId) + ")  doRefresh(" + _logger.LogParam(doRefresh) + ")");
    AlmRunData.AlmRunSetup(runId, stepId, doRefresh);
  }

  /// <summary>
  /// Run-only variant of AlmOtaRunSetup that selects a run without naming a step.
  /// </summary>
  public void AlmOtaSetup(string runId, bool doRefresh = false)
  {
    _logger.Trace("AlmOtaSetup::runId(" + _logger.LogParam(runId) + ")  doRefresh(" + _logger.LogParam(doRefresh) + ")");
    AlmRunData.AlmSetup(runId, doRefresh);
  }

  /// <summary>
  /// Returns the schemas as a list of field lists, as the run data object supplies them.
  /// </summary>
  public List<List<IALMSchemaField>> GetRunSchemas()
  {
    _logger.Trace("GetRunSchemas::");
    return AlmRunData.GetRunSchemas();
  }

  public List<IALMSchemaField> GetSchema(string entityType)
  {
    _logger.Trace("GetSchema::entityType(" + _logger.LogParam(entityType) + ")");
    return AlmRunData.GetSchema(entityType);
  }

  public IRunEntity GetRunEntity(string almId)
  {
    _logger.Trace("GetRunEntity::almId(" + _logger.LogParam(almId) + ")");
    return AlmRunData.GetRunEntity(almId);
  }

  /// <summary>
  /// The two overloads resolve the location of an attachment on a run, or on one of its steps when
  /// runStepId is supplied.
  /// </summary>
  public string GetAttachmentFileLocation(int runId, string attachmentName)
  {
    _logger.Trace("GetAttachmentFileLocation::runId(" + _logger.LogParam(runId) + ")  attachmentName(" + _logger.LogParam(attachmentName) + ")");
    return AlmRunData.GetAttachmentFileLocation(runId, attachmentName);
  }

  public string GetAttachmentFileLocation(int runId, int runStepId, string attachmentName)
  {
    _logger.Trace("GetAttachmentFileLocation::runId(" + _logger.LogParam(runId) + ")  runStepId(" + _logger.LogParam(runStepId) + ")  attachmentName(" + _logger.LogParam(attachmentName) + ")");
    return AlmRunData.GetAttachmentFileLocation(runId, runStepId, attachmentName);
  }

  public string GetStepAttachment(int runId, int stepId, string attachmentName)
  {
    _logger.Trace("GetStepAttachment::runId(" + _logger.LogParam(runId) + ")  stepId(" + _logger.LogParam(stepId) + ")  attachmentName(" + _logger.LogParam(attachmentName) + ")");
    return AlmRunData.GetStepAttachment(runId, stepId, attachmentName);
  }

  /// <summary>
  /// Lists the actions whose rules pass for a run. Only "Run" is accepted, and any other entity
  /// type throws ArgumentException. The run is selected with a refresh and no step before any rule
  /// is checked, so the rules see that run's current data.
  /// </summary>
  public List<IUIAction> GetUIActions(string entityType, long? almId)
  {
    _logger.Trace("GetUIActions::entityType(" + _logger.LogParam(entityType) + ")  almId(" + _logger.LogParam(almId) + ")");
    switch (entityType)
    {
      case "Run":
        AlmOtaRunSetup(almId.ToString(), "", true);
        break;
      default:
        ArgumentException ex = new ArgumentException("Invalid Entity Type : entType<" + entityType + ">", "entType");
        throw ex;
    }
    List<IUIAction> uiActions = new List<IUIAction>();
    // Each action in the ruleset's list is kept when CheckRules(false) returns true, and only its
    // name and display text are copied into the result, in list order.
    foreach (IAction action in runRulesetEntity.ActionList)
    {
      if (action.ExecutableSupport.CheckRules(false))
      {
        uiActions.Add(new UIAction()
        {
          Name = action.Name,
          DisplayText = action.DisplayText
        });
      }
    }
    return uiActions;
  }

  #region IRunViewSystemEntitySupport Members
  /// <summary>
  /// Get Runs
  /// </summary>
  /// <param name="recordLimit">Limit number of records to be returned</param>
  /// <param name="filterDefinitions">Query filters</param>
  public List<IRunListItem> GetRuns(long recordLimit, Dictionary<string, string> filterDefinitions = null)
  {
    // Returns at most recordLimit runs; the filter dictionary, null by default, is forwarded as
    // is.
    _logger.Trace("GetRuns::recordLimit(" + _logger.LogParam(recordLimit) + ")  filterDefinitions(" + _logger.LogParam(filterDefinitions) + ")");
    return AlmRunData.GetRuns(recordLimit, filterDefinitions);
  }

  /// <summary>
  /// Get Runs
  /// </summary>
  /// <param name="fields">Fields to be returned</param>
  /// <param name="perPage">Number of records to return per query</param>
  /// <param name="pageNumber">The query page number on startup</param>
  /// <param name="filterDefinitions">Query filters</param>
  public List<IRunListItem> GetRuns(List<string> fields, int perPage, int pageNumber, Dictionary<string, string> filterDefinitions = null)
  {
    // Paged form: returns the requested fields for one page of perPage rows.
    _logger.Trace("GetRuns::fields(" + _logger.LogParam(fields) + ")  perPage(" + _logger.LogParam(perPage) + ")  pageNumber(" + _logger.LogParam(pageNumber) + ")  filterDefinitions(" + _logger.LogParam(filterDefinitions) + ")");
    return AlmRunData.GetRuns(fields, perPage, pageNumber, filterDefinitions);
  }

  /// <summary>
  /// Verify the passed filter is valid for Runs
  /// </summary>
  public void VerifyFilter(Dictionary<string, string> filter)
  {
    // Checks a filter against the rules for runs. The run data object decides what is invalid and
    // how that is reported.
    _logger.Trace("VerifyFilter::filter(" + _logger.LogParam(filter) + ")");
    AlmRunData.VerifyFilter(filter);
  }

  /// <summary>
  /// Get the Row Definition from RUN_UI_COLUMNS ruleset variable
  /// </summary>
  public List<IConfigurableRowDefinition> GetRunRowDefinitions()
  {
    // Builds grid columns from the global ruleset variable RUN_UI_COLUMNS, a comma-separated list
    // of entries in the form column~label~width. When the variable is missing the list comes back
    // empty.
    _logger.Trace("GetRunRowDefinitions::");
    List<IConfigurableRowDefinition> rowDefinitions = new List<IConfigurableRowDefinition>();
    if (almSystemSupport.RulesetContext.VariableExists("RUN_UI_COLUMNS", RulesetVarType.Global))
    {
      string runColumnDef = almSystemSupport.RulesetContext.GetVariable("RUN_UI_COLUMNS");
      string[] colDefs = runColumnDef.Split(',');
      int count = 0;
      foreach (string colDef in colDefs)
      {
        ConfigurableRowDefinition rowDefinition = new ConfigurableRowDefinition();
        string[] defParts = colDef.Split('~');
        // Example: "RN_RUN_ID~Run~8,RN_STATUS~Status~12" gives two rows, one with column
        // RN_RUN_ID, label Run and width 8, and one with column RN_STATUS, label Status and width
        // 12.
        rowDefinition.ColumnName = defParts[0];
        rowDefinition.Label = defParts[1];
        int width = 5;
        int.TryParse(defParts[2], out width);
        rowDefinition.Width = width;
        rowDefinitions.Add(rowDefinition);
        // The count is checked after each row is added, so at most ten columns are built and later
        // entries are ignored.
        if (++count == 10) break;
      }
    }
    return rowDefinitions;
  }

  /// <summary>
  /// Counts runs matching the filter, or every run when the filter is null.
  /// </summary>
  public int GetRunCount(Dictionary<string, string> filterDefinitions = null)
  {
    _logger.Trace("GetRunCount::filterDefinitions(" + _logger.LogParam(filterDefinitions) + ")");
    return AlmRunData.GetRunCount(filterDefinitions);
  }

  /// <summary>
  /// Returns the requested fields of defects linked to the current run, keyed in the outer
  /// dictionary as the run data object supplies them. includeStepDefects also takes in defects
  /// linked to the run's steps.
  /// </summary>
  public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool includeStepDefects)
  {
    _logger.Trace("GetLinkedDefectFields::fieldNames(" + _logger.LogParam(fieldNames) + ")  includeStepDefects(" + _logger.LogParam(includeStepDefects) + ")");
    return AlmRunData.GetLinkedDefectFields(fieldNames, includeStepDefects);
  }

  /// <summary>
  /// Returns one value of the named field per step of the current run.
  /// </summary>
  public List<string> GetRunStepsFieldValue(string fieldName)
  {
    _logger.Trace("GetRunStepsFieldValue::fieldName(" + _logger.LogParam(fieldName) + ")");
    return AlmRunData.GetRunStepsFieldValue(fieldName);
  }

  /// <summary>
  /// GetStepFields and GetCoveredRequirementFields both return a dictionary of field-name/value
  /// maps for the current run's steps or covered requirements.
  /// </summary>
  public Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames)
  {
    _logger.Trace("GetStepFields::fieldNames(" + _logger.LogParam(fieldNames) + ")");
    return AlmRunData.GetStepFields(fieldNames);
  }

  public Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(List<string> fieldNames)
  {
    _logger.Trace("GetCoveredRequirementFields::fieldNames(" + _logger.LogParam(fieldNames) + ")");
    return AlmRunData.GetCoveredRequirementFields(fieldNames);
  }

  /// <summary>
  /// Reads the named fields of the run with the given id and returns them as a field-name to value
  /// map.
  /// </summary>
  public Dictionary<string, string> GetRunFields(int runId, List<string> fieldNames)
  {
    _logger.Trace("GetRunFields::runId(" + _logger.LogParam(runId) + ")  fieldNames(" + _logger.LogParam(fieldNames) + ")");
    return AlmRunData.GetRunFields(runId, fieldNames);
  }

  /// <summary>
  /// Creates a run, re-execution of a run before step.  From startStep to final step.
  /// </summary>
  /// <param name="startStep">Run Step</param>
  /// <param name="appStatusField">Application status field, usually program status</param>
  /// <param name="appStatusValue">Pass/Fail</param>
  /// <returns>True if successful</returns>
  public bool RunReExecutionCreate(DesStepInfo startStep, string appStatusField, string appStatusValue)
  {
    _logger.Trace("RunReExecutionCreate::startStep(" + _logger.LogParam(startStep) + ")  appStatusField(" + _logger.LogParam(appStatusField) + ")  appStatusValue(" + _logger.LogParam(appStatusValue) + ")");
    return AlmRunData.RunReExecutionCreate(startStep, appStatusField, appStatusValue);
  }

  /// <summary>
  /// StashState saves the run data object's current state and RecoverStash restores it; the two are
  /// used as a pair around work that changes the selection.
  /// </summary>
  public void StashState()
  {
    _logger.Trace("StashState::");
    AlmRunData.StashState();
  }

  public void RecoverStash()
  {
    _logger.Trace("RecoverStash::");
    AlmRunData.RecoverStash();
  }
  #endregion

  /// <summary>
  /// Copies run data into the signature entity through the run data object.
  /// </summary>
  public override void FillDBEntity(ISignatureEntity entity)
  {
    _logger.Trace("FillDBEntity::entity(" + _logger.LogParam(entity) + ")");
    AlmRunData.FillDBEntity(entity);
  }

  /// <summary>
  /// Runs are never cloned; every call throws NotSupportedException after the trace.
  /// </summary>
  public override string Clone(string entType)
  {
    _logger.Trace("Clone::entType(" + _logger.LogParam(entType) + ")");
    throw new NotSupportedException("Runs cannot be cloned.");
  }

  /// <summary>
  /// Folder structures cannot be created in the Runs module; every call throws
  /// NotImplementedException.
  /// </summary>
  public override void CreateFolderStructure(IFolderStructure folderStructure)
  {
    _logger.Trace("CreateFolderStructure::folderStructure(" + _logger.LogParam(folderStructure) + ")");
    throw new NotImplementedException("Cannot create folder structures in Runs module.");
  }

  /// <summary>
  /// Every mail argument, including queue and maxCount, goes unchanged to the run data object.
  /// </summary>
  public override void SendEmail(string subject, string comment, string toUsers, string ccUsers, string groups, string addAttachments, bool queue, int maxCount)
  {
    _logger.Trace("SendEmail::subject(" + _logger.LogParam(subject) + ")  comment(" + _logger.LogParam(comment) + ")  toUsers(" + _logger.LogParam(toUsers) + ")  ccUsers(" + _logger.LogParam(ccUsers) + ")  groups(" + _logger.LogParam(groups) + ")  addAttachments(" + _logger.LogParam(addAttachments) + ")  queue(" + _logger.LogParam(queue) + ")  maxCount(" + _logger.LogParam(maxCount) + ")");
    AlmRunData.SendEmail(subject, comment, toUsers, ccUsers, groups, addAttachments, queue, maxCount);
  }

  /// <summary>
  /// Throws ArgumentException naming the entity type when the run data object reports nothing of
  /// that type selected, and returns quietly otherwise.
  /// </summary>
  private void verifyEntitySelected(string entType)
  {
    _logger.Trace("verifyEntitySelected::entType(" + _logger.LogParam(entType) + ")");
    if (!AlmRunData.IsEntitySelected(entType))
    {
      throw new ArgumentException("No " + entType.ToString() + " Selected", "entType");
    }
  }

  /// <summary>
  /// Key-based paging over items awaiting approval. firstKey, lastKey and direction mark the page
  /// position, and all of them pass unchanged to the run data object.
  /// </summary>
  public override List<IApproverViewEntityItem> GetApproverList(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int limit, string firstKey, string lastKey, int direction, string uiActionName)
  {
    _logger.Trace("GetApproverList::approvalPendingFieldName(" + _logger.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + _logger.LogParam(approvalStatusFieldName) + ")  FieldValues(" + _logger.LogParam(FieldValues) + ")  limit(" + _logger.LogParam(limit) + ")  firstKey(" + _logger.LogParam(firstKey) + ")  lastKey(" + _logger.LogParam(lastKey) + ")  direction(" + _logger.LogParam(direction) + ")  uiActionName(" + _logger.LogParam(uiActionName) + ")");
    return AlmRunData.GetApproverList(approvalPendingFieldName, approvalStatusFieldName, FieldValues, limit, firstKey, lastKey, direction, uiActionName);
  }

  /// <summary>
  /// Page-number form of the approver list, returning only the requested fields.
  /// </summary>
  public override List<IApproverViewEntityItem> GetApproverList(List<string> fields, string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues, int perPage, int pageNumber, string uiActionName)
  {
    _logger.Trace("GetApproverList::fields(" + _logger.LogParam(fields) + ")  approvalPendingFieldName(" + _logger.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + _logger.LogParam(approvalStatusFieldName) + ")  FieldValues(" + _logger.LogParam(FieldValues) + ")  perPage(" + _logger.LogParam(perPage) + ")  pageNumber(" + _logger.LogParam(pageNumber) + ")  uiActionName(" + _logger.LogParam(uiActionName) + ")");
    return AlmRunData.GetApproverList(fields, approvalPendingFieldName, approvalStatusFieldName, FieldValues, perPage, pageNumber, uiActionName);
  }

  /// <summary>
  /// Counts the items matching the approval pending and status fields and the given field values.
  /// </summary>
  public override int GetApproverListCount(string approvalPendingFieldName, string approvalStatusFieldName, Dictionary<string, string> FieldValues)
  {
    _logger.Trace("GetApproverListCount::approvalPendingFieldName(" + _logger.LogParam(approvalPendingFieldName) + ")  approvalStatusFieldName(" + _logger.LogParam(approvalStatusFieldName) + ")  FieldValues(" + _logger.LogParam(FieldValues) + ")");
    return AlmRunData.GetApproverListCount(approvalPendingFieldName, approvalStatusFieldName, FieldValues);
  }

  /// <summary>
  /// Field definitions come from the ALM helper itself rather than from the run data object.
  /// </summary>
  public override IOtaField GetOtaFieldDefinition(string fieldName)
  {
    _logger.Trace($"GetOtaFieldDefinition::fieldName({_logger.LogParam(fieldName)})");
    return ALMSystemSupport.AlmHelper.GetOtaField(fieldName);
  }

  /// <summary>
  /// Attachment count, attachment list and defect count are all answered by the run data object for
  /// the given entity type.
  /// </summary>
  public override int GetAttachmentCount(string entityType)
  {
    _logger.Trace("GetAttachmentCount::entityType(" + _logger.LogParam(entityType) + ")");
    return AlmRunData.GetAttachmentCount(entityType);
  }

  public override string GetAttachmentList(string entityType)
  {
    _logger.Trace("GetAttachmentList::entityType(" + _logger.LogParam(entityType) + ")");
    return AlmRunData.GetAttachmentList(entityType);
  }

  public override int GetDefectCount(string entityType)
  {
    _logger.Trace("GetDefectCount::entityType(" + _logger.LogParam(entityType) + ")");
    return AlmRunData.GetDefectCount(entityType);
  }

  /// <summary>
  /// Asks the run data object whether a run with this id exists.
  /// </summary>
  public override bool AlmEntityExists(string id)
  {
    _logger.Trace("AlmEntityExists::id(" + _logger.LogParam(id) + ")");
    return AlmRunData.AlmEntityExists(id);
  }

}
}

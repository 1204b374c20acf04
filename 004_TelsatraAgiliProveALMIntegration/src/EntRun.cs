/*
 * Connects ALM Run and Run Step form events to the ruleset engine. Each event handler stores the
 * form's field collections and passes the current run and step ids to the run ruleset entity. It
 * then resets local ruleset variables, forwards the event to the run system entity support, pushes
 * the resulting field state back to the UI collections and runs post-processing. The stored
 * collections are shared state: GetFieldValue, SetFieldValue and the required-flag helpers read
 * and write them, so they see only the fields from the most recent handler call. Field-name
 * prefixes route the work, with RN_ names going to the run collection and ST_ names to the step
 * collection.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.Analyzer.Log;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Reflection;
using System.Text;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
  /// <summary>
  /// Implements both the run event interface and virtual field support, so one instance receives
  /// form events and also answers field reads and writes against the collections those events
  /// stored.
  /// </summary>
  [AnalyzeLogging]
  public class EntRun
    : IEntRun, IVirtualFieldSupport
  {
    #region Variables

    /// <summary>
    /// One logger shared by all instances, named after the declaring type's full name.
    /// </summary>
    private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

    /// <summary>
    /// Context given at construction; handlers reach the ruleset context, run system entity
    /// support, defect engine, transaction locks and OTA connection through it.
    /// </summary>
    private AlmContext almContext = null;
    /// <summary>
    /// Ruleset entity that receives the run and step ids before each event through its system
    /// entity support; its context holds the local selection variables, and it is passed to each UI
    /// field collection update.
    /// </summary>
    internal RunRulesetEntity RunRulesetEntity = null;
    /// <summary>
    /// Set by DialogBox while a dialog named Bug Details or New Bug is open; while true,
    /// Run_ActionCanExecute sends actions to the defect engine instead of the run ruleset.
    /// </summary>
    private bool isDefectForward = false;
    /// <summary>
    /// Extra field names to hide, split from the comma list given to UpdateFieldUiInformation; null
    /// when that list was empty, and passed on every collection update.
    /// </summary>
    private string[] addlHideFields = null;

    /// <summary>
    /// Run form fields from the latest SetupRunFields call, kept so later field reads, writes and
    /// UI updates work on the same collection.
    /// </summary>
    private dynamic Run_Fields = null;
    /// <summary>
    /// Step form fields from the latest SetupRunFields call, or null when no step was passed or the
    /// step belongs to a different run than the run fields.
    /// </summary>
    private dynamic RunStep_Fields = null;

    /// <summary>
    /// Last tree selection handed to Run_ActionCanExecute; stored only on the run-ruleset path, not
    /// when actions go to the defect engine.
    /// </summary>
    public dynamic ActiveTreeSelection { protected get; set; }

    #endregion

    #region Constructor

    /// <summary>
    /// Only stores the context and entity; nothing else is read from them until the first event
    /// arrives.
    /// </summary>
    public EntRun(AlmContext almContext, RunRulesetEntity runRulesetEntity)
    {
      _logger.Trace("<constructor>EntRun::almContext(" + almContext.LogParam() + ")  runRulesetEntity(" + runRulesetEntity.LogParam() + ")");
      this.almContext = almContext;
      this.RunRulesetEntity = runRulesetEntity;
    }

    #endregion

    #region Public Methods

    /// <summary>
    /// Each per-event handler follows the same order: store fields and find the ids, pass the ids
    /// to the system entity support, reset local variables, run the event, refresh UI collections,
    /// then post-process. The ids are set and locals reset before the event so the rules work on
    /// the current record.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void Run_MoveTo(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      // Cast to object so the dynamic LogFields results join the string as plain concatenation
      // rather than a dynamically bound expression.
      _logger.Trace("Run_MoveTo::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        // Must run first: it stores the collections that UpdateRunFieldsCollections reads at the
        // end, and yields a null step id when the step fields do not belong to this run.
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.MoveTo("Run");

        // Run-level events refresh both the run and the step collections, so rule changes to
        // either reach the form.
        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        // UI action responses go to their own handler; any other failure is reported with a title
        // and message and swallowed, so the form event returns normally.
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_MoveTo Failed");
      }
    }

    /// <summary>
    /// Asks the rules whether fieldName may take the new value; the value is first reduced to a
    /// string before it is passed on.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool Run_FieldCanChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName, dynamic newDynamicValue)
    {
      _logger.Trace("Run_FieldCanChange::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  fieldName(" + fieldName.LogParam() + ")  newDynamicValue(newDynamicValue-dynamic)");

      string newValue = "";
      try
      {
        // Tree nodes are passed on by their Name rather than by their ToString text.
        if (newDynamicValue is ISysTreeNode)
        {
          ISysTreeNode val = (ISysTreeNode)newDynamicValue;
          newValue = val.Name;
        }
        else if (newDynamicValue == null)
        {
          newValue = "";
        }
        else
        {
          // A ToString that throws is replaced by an UnHandledType exception, which the outer
          // catch reports; newValue is still empty then, so the message reads failed to change
          // <field> to <>.
          try
          {
            newValue = newDynamicValue.ToString();
          } catch
          {
            throw new Exception("UnHandledType");
          }
        }

        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result = almContext.RunSystemEntitySupport.FieldCanChange(fieldName, newValue);

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        // Any failure answers false, the same answer the rules give to refuse the change.
        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");

        return false;
      }
    }

    /// <summary>
    /// Runs the field-change rules for fieldName; only the name is passed on, no new value.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void Run_FieldChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName)
    {
      _logger.Trace("Run_FieldChange::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  fieldName(" + fieldName.LogParam() + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.FieldChange(fieldName);

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_FieldChange failed to change <" + fieldName + ">");
      }
    }

    /// <summary>
    /// Forwards a new-run event tagged Run; the step fields passed in are kept only if their
    /// ST_RUN_ID matches the run's RN_RUN_ID.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void Run_New(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("Run_New::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.New("Run");

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_New Failed");
      }
    }

    /// <summary>
    /// Returns the rules' verdict on posting the run; any exception yields false.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool Run_CanPost(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("Run_CanPost::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result= almContext.RunSystemEntitySupport.CanPost("Run");

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_CanPost Failed");

        return false;
      }
    }

    /// <summary>
    /// Returns the rules' verdict on deleting the run; any exception yields false.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool Run_CanDelete(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("Run_CanDelete::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result = almContext.RunSystemEntitySupport.CanDelete("Run");

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_CanDelete Failed");

        return false;
      }
    }

    /// <summary>
    /// Forwards the after-post event tagged Run with the same setup and refresh sequence as the
    /// other run events.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void Run_AfterPost(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("Run_AfterPost::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.AfterPost("Run");

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run_AfterPost Failed");
      }
    }

    /// <summary>
    /// Module events carry no field collections, so SetupRunFields and the id setup are skipped and
    /// no UI collection is refreshed; locals are reset through the run entity's own ruleset
    /// context.
    /// </summary>
    public void EnterModule()
    {
      _logger.Trace("EnterModule::");

      try
      {
        RunRulesetEntity.RulesetContext.ResetLocalVariables();
        almContext.RunSystemEntitySupport.EnterModule();

        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "EnterModule failed");
      }
    }

    /// <summary>
    /// Mirrors EnterModule, forwarding the exit event with the same reset and post-processing.
    /// </summary>
    public void ExitModule()
    {
      _logger.Trace("ExitModule::");

      try
      {
        RunRulesetEntity.RulesetContext.ResetLocalVariables();
        almContext.RunSystemEntitySupport.ExitModule();

        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "ExitModule failed");
      }
    }


    /// <summary>
    /// Step-level counterpart of Run_MoveTo: same setup, but the event is tagged Step and only the
    /// step collection is refreshed afterwards.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void RunStep_MoveTo(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("RunStep_MoveTo::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.MoveTo("Step");

        // Step events refresh only the step collection; the run collection is left as the form
        // sent it.
        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_MoveTo Failed");
      }
    }

    /// <summary>
    /// Same value conversion and failure handling as Run_FieldCanChange, with only the step
    /// collection refreshed afterwards.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool RunStep_FieldCanChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName, dynamic newDynamicValue)
    {
      _logger.Trace("RunStep_FieldCanChange::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  fieldName(" + fieldName.LogParam() + ")  newDynamicValue(newDynamicValue-dynamic)");

      string newValue = "";
      try
      {
        if (newDynamicValue is ISysTreeNode)
        {
          ISysTreeNode val = (ISysTreeNode)newDynamicValue;
          newValue = val.Name;
        }
        else if (newDynamicValue == null)
        {
          newValue = "";
        }
        else
        {
          try
          {
            newValue = newDynamicValue.ToString();
          }
          catch
          {
            throw new Exception("UnHandledType");
          }
        }

        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result = almContext.RunSystemEntitySupport.FieldCanChange(fieldName, newValue);

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_FieldCanChange failed to change <" + fieldName + "> to <" + newValue + ">");

        return false;
      }
    }

    /// <summary>
    /// Step counterpart of Run_FieldChange; the system entity support receives just the field name,
    /// so Run versus Step shows only in which collection is refreshed.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void RunStep_FieldChange(dynamic Run_Fields, dynamic RunStep_Fields, string fieldName)
    {
      _logger.Trace("RunStep_FieldChange::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  fieldName(" + fieldName.LogParam() + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.FieldChange(fieldName);

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_FieldChange failed to change <" + fieldName + ">");
      }
    }

    /// <summary>
    /// Forwards a new-step event tagged Step; if the step fields name another run, the step id
    /// passed on is null.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void RunStep_New(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("RunStep_New::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.New("Step");

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_New Failed");
      }
    }

    /// <summary>
    /// Returns whether the rules allow the step to be posted; exceptions give false.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool RunStep_CanPost(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("RunStep_CanPost::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result = almContext.RunSystemEntitySupport.CanPost("Step");

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_CanPost Failed");

        return false;
      }
    }

    /// <summary>
    /// Returns whether the rules allow the step to be deleted; exceptions give false.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool RunStep_CanDelete(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("RunStep_CanDelete::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        bool result = almContext.RunSystemEntitySupport.CanDelete("Step");

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_CanDelete Failed");

        return false;
      }
    }

    /// <summary>
    /// Forwards the after-post event tagged Step, refreshing only the step collection.
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void RunStep_AfterPost(dynamic Run_Fields, dynamic RunStep_Fields)
    {
      _logger.Trace("RunStep_AfterPost::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      try
      {
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.AfterPost("Step");

        this.UpdateRunFieldsCollections("Step");
        IntegrationHelper.DoPostProcessing(almContext);
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "RunStep_AfterPost Failed");
      }
    }

    /// <summary>
    /// Opens/Closes Dialog boxes
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public void DialogBox(dynamic Run_Fields, dynamic RunStep_Fields, string name, bool isOpen)
    {
      _logger.Trace("DialogBox::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  name(" + name.LogParam() + ")  isOpen(" + isOpen.LogParam() + ")");

      try
      {
        // Names are matched exactly and case-sensitively; opening either bug dialog sets
        // isDefectForward and closing it clears it. A null name throws here and is reported by the
        // general catch before any fields are stored.
        if (name.Equals("Bug Details") || name.Equals("New Bug"))
        {
          isDefectForward = isOpen;
        }

        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();
        // Processes
        almContext.RunSystemEntitySupport.DialogBox(name, isOpen);

        // Refreshes both collections but, unlike the other form events, calls no post-processing.
        this.UpdateRunFieldsCollections("Run");
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);
      }
      catch (Exception Ex)
      {
        AlmIntegrationHelper.HandleException(Ex, "Unexpected Error", "Run DialogBox Failed");
      }
    }

    /// <summary>
    /// Not used
    /// </summary>
    public bool GenericCall(string callName, dynamic parameters)
    {
      // Only logs the call and reports success; callName and parameters have no other effect.
      _logger.Trace("GenericCall::callName(" + callName.LogParam() + ")  parameters(parameters-dynamic)");
      return true;
    }

    /// <summary>
    /// Call the Action (custom button) of the Run form or RunStep form
    /// </summary>
    [FieldsParameter("Run_Fields,RunStep_Fields")]
    public bool Run_ActionCanExecute(dynamic Run_Fields, dynamic RunStep_Fields, dynamic ActiveTreeSelection, string actionName)
    {
      _logger.Trace("Run_ActionCanExecute::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")  ActiveTreeSelection(ActiveTreeSelection-dynamic)  actionName(" + actionName.LogParam() + ")");

      try
      {
        // While a bug dialog is open the action is answered by the defect engine and none of the
        // run setup below happens; the finally block still releases transaction locks.
        if (isDefectForward)
        {
          return ((EntDefect)almContext.GetDefectEngine()).Defect_ActionCanExecute(actionName);
        }


        // The parameter shadows the property, so this. is needed to store it.
        this.ActiveTreeSelection = ActiveTreeSelection;
        // Setup
        string runId;
        string RunStepId;
        this.SetupRunFields(Run_Fields, RunStep_Fields, out runId, out RunStepId);

        // Reset local vars
        ((IRunSystemEntitySupport)RunRulesetEntity.SystemEntitySupport).AlmOtaRunSetup(runId, RunStepId, false);
        almContext.RulesetContext.ResetLocalVariables();

        // Handle Active Selection
        if (ActiveTreeSelection != null)
        {
          // Builds a comma list of the selected Run ids and skips anything that is not a Run;
          // comma starts empty, so for runs 5 and 9 plus one other node the ids become 5,9 and the
          // count 2.
          StringBuilder activeIds = new StringBuilder();
          string comma = "";
          int count = 0;
          foreach (object item in ActiveTreeSelection)
          {
            if (item is Run)
            {
              activeIds.Append(comma + ((Run)item).ID.ToString());
              count++;
              comma = ",";
            }
          }

          // Set as local variables after the reset above, so they are in place when the action
          // executes; with no selection neither is set.
          RunRulesetEntity.RulesetContext.SetVariable("ActiveSelectionIds", activeIds.ToString(), RulesetVarType.Local);
          RunRulesetEntity.RulesetContext.SetVariable("ActiveSelectionCount", count.ToString(), RulesetVarType.Local);
        }

        // Processes
        bool result = ((Telsatra.AgiliProve.ALM.API.Ruleset.RunRulesetEntity)almContext.RulesetContext.GetRulesetEntity("Run")).ExecuteALMAction("Run", actionName);

        // The action ran on the run entity looked up by name in the context, not through the
        // RunRulesetEntity field; afterwards only the count variable is removed, while
        // ActiveSelectionIds stays among the locals.
        RunRulesetEntity.RulesetContext.RemoveVariable("ActiveSelectionCount", RulesetVarType.Local);

        this.UpdateRunFieldsCollections("Run");
        IntegrationHelper.DoPostProcessing(almContext);

        return result;
      }
      catch (UIActionResponseException ex)
      {
        AlmIntegrationHelper.HandleUIActionResponseException(ex);

        return false;
      }
      catch (System.Exception ex)
      {
        AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "Run_ActionCanExecute : problem running action <" + actionName + ">");

        return false;
      }
      finally
      {
        // Runs on every exit, including the defect branch and both catch paths, so transaction
        // locks are released however the method ends.
        almContext.TransactionLocks.ReleaseTransactionLocks();
      }
    }

    #endregion

    #region Private Methods

    [FieldsParameter("Run_Fields,RunStep_Fields")]
    private void SetupRunFields(dynamic Run_Fields, dynamic RunStep_Fields, out string runId, out string RunStepId)
    {
      _logger.Trace("SetupRunFields::Run_Fields(" + (object)ObjectExtensions.LogFields(Run_Fields) + ")  RunStep_Fields(" + (object)ObjectExtensions.LogFields(RunStep_Fields) + ")");

      // The step collection is cleared before matching, so a step stored by an earlier call is
      // never kept when the new step does not match.
      this.Run_Fields = Run_Fields;
      this.RunStep_Fields = null;

      RunStepId = null;
      // A null default means a missing RN_RUN_ID leaves both ids null and no step collection
      // stored.
      runId = AlmIntegrationHelper.GetCollectionFieldValue(Run_Fields, "RN_RUN_ID", null);
      if (runId != null)
      {
        if (RunStep_Fields != null)
        {
          string ST_RUN_ID = AlmIntegrationHelper.GetCollectionFieldValue(RunStep_Fields, "ST_RUN_ID", null);
          // Step fields are kept only when ST_RUN_ID equals the run id as text; for run 12, a step
          // with ST_RUN_ID 12 is kept and its ST_ID returned, while 13 or a missing value leaves
          // the step id null.
          if (runId.Equals(ST_RUN_ID))
          {
            this.RunStep_Fields = RunStep_Fields;
            RunStepId = AlmIntegrationHelper.GetCollectionFieldValue(RunStep_Fields, "ST_ID", null);
          }
        }
      }
    }

    private void UpdateRunFieldsCollections(string entityType)
    {
      _logger.Trace("UpdateRunFieldsCollections::entityType(" + entityType.LogParam() + ")");

      // Run refreshes both collections with the shared hide list; Step refreshes only the step
      // collection; any other type is only logged as a warning and nothing is updated.
      switch (entityType)
      {
        case "Run":
          AlmIntegrationHelper.UpdateUI_FieldsCollection(RunRulesetEntity, Run_Fields, addlHideFields);
          AlmIntegrationHelper.UpdateUI_FieldsCollection(RunRulesetEntity, RunStep_Fields, addlHideFields);
          break;
        case "Step":
          AlmIntegrationHelper.UpdateUI_FieldsCollection(RunRulesetEntity, RunStep_Fields, addlHideFields);
          break;
        // Error
        default:
          _logger.Warn("Invalid entity type for UpdateRunFieldsCollections:" + entityType.LogParam());
          break;
      }
    }

    public string GetFieldValue(string fieldName)
    {
      _logger.Trace("GetFieldValue::fieldName(" + fieldName.LogParam() + ")");

      // Reads from the collection the last SetupRunFields stored; missing fields come back as an
      // empty string, and a name without an RN_ or ST_ prefix is logged and rejected with
      // ArgumentException.
      if (fieldName.StartsWith("RN_"))
      {
        return AlmIntegrationHelper.GetCollectionFieldValue(Run_Fields, fieldName, "");
      }
      else if (fieldName.StartsWith("ST_"))
      {
        return AlmIntegrationHelper.GetCollectionFieldValue(RunStep_Fields, fieldName, "");
      }
      else
      {
        var ex = new ArgumentException("Fieldname(" + fieldName + ") is invalid.", "fieldName");
        _logger.Error(ex.Message, ex);
        throw ex;
      }
    }

    public void SetFieldValue(string fieldName, string fieldValue)
    {
      _logger.Trace("SetFieldValue::fieldName(" + fieldName.LogParam() + ")  fieldValue(" + fieldValue.LogParam() + ")");

      // Writes into the collection stored by the last SetupRunFields, chosen by prefix; other
      // prefixes are logged and rejected as in GetFieldValue.
      if (fieldName.StartsWith("RN_"))
      {
        AlmIntegrationHelper.SetCollectionFieldValue(Run_Fields, fieldName, fieldValue);
      }
      else if (fieldName.StartsWith("ST_"))
      {
        AlmIntegrationHelper.SetCollectionFieldValue(RunStep_Fields, fieldName, fieldValue);
      }
      else
      {
        var ex = new ArgumentException( @"Fieldname(" + fieldName + ") is invalid.", "fieldName");
        _logger.Error(ex.Message, ex);
        throw ex;
      }
    }

    public void UpdateFieldUiInformation(string fields, string hideFields, string listFields, string reqdFields)
    {
      _logger.Trace("UpdateFieldUiInformation::fields(" + fields.LogParam() + ")  hideFields(" + hideFields.LogParam() + ")  listFields(" + listFields.LogParam() + ")  reqdFields(" + reqdFields.LogParam() + ")");

      // Each list is comma separated and handled on its own; a failure on one name is logged and
      // the loop moves on to the next.
      if (!String.IsNullOrEmpty(fields))
      {
        // Run and step orders count separately from -999; names with no known prefix go to the run
        // collection and share its counter. For RN_A,ST_B,X,RN_C the orders are -999, -999, -998
        // and -997.
        int RN_Order = -999;
        int ST_Order = -999;
        foreach (string fieldName in fields.Split(','))
        {
          try
          {
            if (fieldName.StartsWith("RN_"))
            {
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fieldName, "ViewOrder", RN_Order);
              // The counter advances only after a successful set, so when a field fails the next
              // one reuses its order.
              RN_Order++;
            }
            else if (fieldName.StartsWith("ST_"))
            {
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(RunStep_Fields, fieldName, "ViewOrder", ST_Order);
              ST_Order++;
            }
            else
            {
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fieldName, "ViewOrder", RN_Order);
              RN_Order++;
            }
          }
          catch (System.Exception ex)
          {
            _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
          }
        }
      }

      if (!String.IsNullOrEmpty(reqdFields))
      {
        foreach (string fieldName in reqdFields.Split(','))
        {
          try
          {
            // Required flags go to the step collection only for ST_ names; every other name,
            // prefixed or not, is marked on the run collection.
            if (fieldName.StartsWith("ST_"))
            {
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(RunStep_Fields, fieldName, "IsRequired", true);
            }
            else
            {
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fieldName, "IsRequired", true);
            }
          }
          catch (System.Exception ex)
          {
            _logger.Error("Error Updating View Order: fieldName=" + fieldName, ex);
          }
        }
      }

      if (!String.IsNullOrEmpty(listFields))
      {
        foreach (string fieldList in listFields.Split(','))
        {
          try
          {
            // Entries pair a field with a customization list around a tilde: the text after ~
            // names the list fetched over the OTA connection, and the text before it names the
            // field whose List property gets the list's root node. Entries with neither prefix are
            // skipped without a log.
            if (fieldList.StartsWith("RN_"))
            {
              CustomizationList cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldList.GetTextAfter("~"));
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fieldList.GetTextBefore("~"), "List", cl.RootNode);
            }
            else if (fieldList.StartsWith("ST_"))
            {
              CustomizationList cl = OtaHelper.GetCustomizationList(almContext.otaTDConn, fieldList.GetTextAfter("~"));
              AlmIntegrationHelper.SetCollectionFieldPropertyValue(RunStep_Fields, fieldList.GetTextBefore("~"), "List", cl.RootNode);
            }
          }
          catch (System.Exception ex)
          {
            _logger.Error("Error Updating List fields: fieldName=" + fieldList, ex);
          }
        }
      }

      // Hidden fields are not applied here; the array replaces any earlier one and is used by each
      // later UpdateRunFieldsCollections call.
      if (!String.IsNullOrEmpty(hideFields))
      {
        addlHideFields = hideFields.Split(',');
      }
      else
      {
        addlHideFields = null;
      }
    }

    public void ClearFieldReqd(string fldName, bool ignoreError = true)
    {
      _logger.Trace("ClearFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");

      // Routes by prefix like the required list in UpdateFieldUiInformation, with ST_ names going
      // to the step collection and anything else to the run collection; failures are logged, not
      // thrown.
      try
      {
        if (fldName.StartsWith("ST_"))
        {
          AlmIntegrationHelper.SetCollectionFieldPropertyValue(RunStep_Fields, fldName, "IsRequired", false);
        }
        else
        {
          AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fldName, "IsRequired", false);
        }
      }
      catch (System.Exception ex)
      {
        _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
      }
    }

    public void SetFieldReqd(string fldName, bool ignoreError = true)
    {
      _logger.Trace("SetFieldReqd::fldName(" + fldName.LogParam() + ")  ignoreError(" + ignoreError.LogParam() + ")");

      // Sets the required flag with the same routing and logging as ClearFieldReqd.
      try
      {
        if (fldName.StartsWith("ST_"))
        {
          AlmIntegrationHelper.SetCollectionFieldPropertyValue(RunStep_Fields, fldName, "IsRequired", true);
        }
        else
        {
          AlmIntegrationHelper.SetCollectionFieldPropertyValue(Run_Fields, fldName, "IsRequired", true);
        }
      }
      catch (System.Exception ex)
      {
        _logger.Error("Error Clearing Required Flag: fldName=" + fldName, ex);
      }
    }
    #endregion
  }
}

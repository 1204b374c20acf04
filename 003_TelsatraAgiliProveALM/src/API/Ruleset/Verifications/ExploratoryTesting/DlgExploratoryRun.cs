/*
 * Shows a modal WinForms dialog for an exploratory test run in ALM and records the observation
 * session afterwards. Setup reads comma-separated field lists and flags from the parameter
 * dictionary, loads the run schema, and fills the field panel. When opened from a test set, Setup
 * first creates a new run, stashing the current run data and recovering it later. The ICustomUI
 * ShowDialog shows the form; if Start was pressed, it runs the observation steps, adds the elapsed
 * time to the run duration and derives the overall status. It then restores the ruleset variables
 * it saved on entry.
 */
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.Util;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Factories;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System;
using System.Windows.Forms;
using System.Linq;
using System.Collections.Generic;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
  public class DlgExploratoryRun : Form, ICustomUI
  {


    IAlmHelper _almHelper;

    Button btnClose;
    Button btnStart;
    Button btnAttachments;
    Button btnViewTestInfo;

    PnlEditFieldsRuleset pnlFields;

    ModelFactory<ALMSchemaField> _schemaFieldFactory = new ModelFactory<ALMSchemaField>();

    Dictionary<string, string> _parameters = null;
    IRulesetContext _rulesetContext = null;
    TDConnection _otaTDConn = null;
    IALMSystemEntitySupport _runSystemEntitySupport = null;
    IAlmRulesetEntity _runRulesetEntity = null;


    /// <summary>
    /// Set only by btnStart_Click and read after the modal dialog closes, so closing with Close
    /// skips the observation phase.
    /// </summary>
    bool _doObservations = false;

    string _almModule = null;



    List<IALMSchemaField> _runSchema = null;
    List<string> _runViewFields = null;
    List<string> _stepAddlFieldInfo = null;

    string _runExpField = null;
    string _runTestersField = null;
    string _stepReqLinkageField = null;
    bool _autoCreateFirstObservation = false;
    bool _durationInMinutes = false;

    List<string> _testViewFieldInfo = null;
    List<string> _defectViewFieldInfo = null;

    /// <summary>
    /// Default only; Setup always overwrites it from the "observationScaleFactor" parameter.
    /// </summary>
    string _observationUIScaleFactor = "1.5";

    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Setup must run after construction and before ShowDialog, which relies on the context and
    /// entity support that Setup assigns.
    /// </summary>
    public DlgExploratoryRun()
    {
      InitializeComponent();
    }

    public void Setup(
    object otaTDConn,
    IRulesetContext rulesetContext,
    string almModule,
    Dictionary<string, string> parameters)
    {

      _otaTDConn = (TDConnection)otaTDConn;
  

      _parameters = parameters;
      _rulesetContext = rulesetContext;
      _almHelper = ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper;
      _almModule = almModule;




      // Every parameter key read here must exist, since the dictionary indexer throws on a missing
      // key; RemoveEmptyEntries turns "A,,B," into [A, B].
      _runViewFields = parameters["runViewFieldInfo"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
      _stepAddlFieldInfo = parameters["stepAddlFieldInfo"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
      _runExpField = parameters["fieldRunExploratoryTest"].ToString();
      _runTestersField = parameters["fieldRunTesters"].ToString();
      _stepReqLinkageField = parameters["stepReqLinkage"].ToString();
      // TryParse leaves the flag false when the value is not "true" or "false" (case-insensitive).
      bool.TryParse(parameters["autoCreateObservation"], out _autoCreateFirstObservation);
      bool.TryParse(parameters["durationInMinutes"], out _durationInMinutes);


      _testViewFieldInfo = parameters["testViewFieldInfo"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
      _defectViewFieldInfo = parameters["defectViewFieldInfo"].Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
      _observationUIScaleFactor = parameters["observationScaleFactor"].ToString();


      _runSchema = _almHelper.GetSortedSchema("RUN", _schemaFieldFactory, null);
      _runSystemEntitySupport = (IALMSystemEntitySupport)_rulesetContext.SystemSupport.GetSystemEntitySupport("Run");
      _runRulesetEntity = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity("Run");


      // The panel needs the helper before UpdateRunInfo adds fields to it.
      pnlFields._almHelper = _almHelper;

      // Any module other than "Run" or "TestSet" leaves the panel without fields or attachment
      // count.
      if (almModule == "Run")
      {
        UpdateRunInfo();
      }
      else if (almModule == "TestSet")
      {
        // The current run data is stashed so that a failure while creating the new run, or the end
        // of ShowDialog, can put it back.
        _almHelper.AlmRunData.StashState();
        try
        {
          SetupNewRun();
          UpdateRunInfo();
        }
        catch
        {
          _almHelper.AlmRunData.RecoverStash();
          throw;
        }
      }


    }

    CustomDialogResult ICustomUI.ShowDialog()
    {
      GC.Collect();

      //preserve local variables
      List<string> localVars = _rulesetContext.GetVariableNames(RulesetVarType.Local);
      // Local variables are copied here because ResetLocalVariables in the finally block clears
      // them after the observation steps.
      Dictionary<string, string> restoreLocalVars = new Dictionary<string, string>();

      foreach (string localVar in localVars)
      {
        restoreLocalVars.Add (localVar, _rulesetContext.GetVariable(localVar, RulesetVarType.Local));
      }
      //preserve transaction variables
      var restoreTransactionVars = _rulesetContext.PullTransactionVariables(null);

      // The global "DLG:ExpTesting" flag is "Y" only while this dialog and its observation steps
      // run; the finally block removes it.
      _runSystemEntitySupport.RulesetContext.SetVariable("DLG:ExpTesting", "Y", RulesetVarType.Global);

      try
      {
        var dlgResult = ShowDialog();

        if (_doObservations)
        {
          // The timer spans only the observation steps, not the time spent in this form before
          // Start.
          DateTime starttime = DateTime.Now;
          DlgExploratoryRunSteps.DoSteps(
            _runSystemEntitySupport,
            _stepAddlFieldInfo,
            _autoCreateFirstObservation,
            _testViewFieldInfo,
            _defectViewFieldInfo,
            _stepReqLinkageField,
            _observationUIScaleFactor
            );

          DateTime endtime = DateTime.Now;
          TimeSpan duration = endtime - starttime;
          // RN_DURATION must hold an integer. The elapsed time is added to it, so repeated
          // sessions accumulate.
          int durationalreadyset = int.Parse(_runSystemEntitySupport.GetFieldValue("RN_DURATION"));
          if (_durationInMinutes)
          {
            // Example: a 90-second session becomes 150 seconds, TotalMinutes 2.5, cast to 2
            // minutes added. Without the extra 60 seconds it would add 1 minute.
            duration = duration.Add(TimeSpan.FromSeconds(60)); // Just in case duration end up with fractions of a minute
            durationalreadyset += (int)duration.TotalMinutes;
          }
          else
          {
            // In seconds mode the cast truncates, so a 90.7-second session adds 90.
            durationalreadyset += (int)duration.TotalSeconds;
          }
          _runSystemEntitySupport.SetFieldValue("RN_DURATION", durationalreadyset.ToString());
          _runSystemEntitySupport.Post("Run", false);
          UpdateOverallStatus();
        }
      }
      catch (Exception)
      {
        throw;
      }
      finally
      {
        _runSystemEntitySupport.RulesetContext.RemoveVariable("DLG:ExpTesting", RulesetVarType.Global);
        // The form is disposed here, so this instance cannot be shown again after this call.
        this.Dispose(true);
        _rulesetContext.ResetLocalVariables();
        foreach (KeyValuePair<string, string> localVar in restoreLocalVars)
        {
          _rulesetContext.SetVariable(localVar.Key, localVar.Value, RulesetVarType.Local);
        }
        foreach (var item in restoreTransactionVars)
        {
          _rulesetContext.SetVariable(item.Key, item.Value, RulesetVarType.Transaction);
        }

        if (_almModule == "TestSet")
        {
          // Only the TestSet path stashed state in Setup, so only that path recovers it.
          _almHelper.AlmRunData.RecoverStash();
        }

      }

      // Success is returned whether or not observations were started; only an exception signals
      // failure.
      return CustomDialogResult.Success;



    }


    /// <summary>
    /// Creates a new run under the selected test instance and throws when there is none.
    /// </summary>
    private void SetupNewRun()
    {
      var ota_test = ((AlmTestSetData)_almHelper.AlmTestSetData).GetOtaTSTest();
      if (ota_test == null)
      {
        throw new Exception("There is no Test Instances selected for the test set");
      }
      RunFactory rnf = (RunFactory)ota_test.RunFactory;
      // The name is "EXP-" followed by month-day_hour-minute-second without leading zeros, so two
      // runs created in the same second get the same name.
      string runname = "EXP-" + DateTime.Now.ToString("M-d_H-m-s");
      Run newrun = (Run)rnf.AddItem(runname);
      newrun.Status = "Not Completed";
      ((AlmRunData)_almHelper.AlmRunData).AlmOtaSetup(newrun);

      // The new run is handed to AlmRunData before the entity support is switched to it, and then
      // it is posted so it exists before parameters and steps are read.
      _runSystemEntitySupport.New("Run");
      newrun.Post();


      // Handle Run Params

      ((AlmHelperCOM)_almHelper).otaTDConn.IgnoreHtmlFormat = true;
      // Errors while reading or editing parameters are shown and swallowed, so run creation
      // continues. IgnoreHtmlFormat is switched back off afterwards.
      try
      {

        var pvFact = ((ISupportParameterValues)newrun).ParameterValueFactory;

        var paramList = pvFact.NewList("[force_refresh]");
        if (paramList.Count > 0)
        {
          DlgRunParams.DoRunParameters(paramList);
        }

      }
      catch (Exception e)
      {
        MessageBox.Show(string.Format("Error: {0}", e.ToString()), "Error on Setting Params");

      }
      ((AlmHelperCOM)_almHelper).otaTDConn.IgnoreHtmlFormat = false;


      // Handle any design steps

      newrun.CopyDesignSteps();
      // A second post saves the copied design steps.
      newrun.Post();


    }

    private void UpdateRunInfo()
    {

      pnlFields._rulesetContext = _rulesetContext;
      pnlFields._otaTDConn = _otaTDConn;
      pnlFields._entityType = "Run";
      pnlFields._almModule = _almModule;
      pnlFields._systemEntitySupport = _runSystemEntitySupport;
      pnlFields._abstractALMRulesetEntity = _runRulesetEntity;

      // Fields appear in the configured order. Names with no exact, case-sensitive ALMFldName
      // match in the run schema are skipped silently.
      foreach (string runField in _runViewFields)
      {
        IALMSchemaField field = _runSchema.FirstOrDefault(o => o.ALMFldName.Equals(runField));
        if (field != null)
        {
          pnlFields.AddField(field);
        }

      }

      // Called once after all fields are added, so the splitter is sized to the full set.
      pnlFields.AutoUpdateSplitter();

      UpdateAttachments();

    }

    private void UpdateAttachments()
    {
      Run theRun = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun();
      AttachmentFactory attFact = (AttachmentFactory)theRun.Attachments;
      // "[force_refresh]" reloads the list from the server, so the count on the button includes
      // attachments added in the attachment dialog.
      var attachments = attFact.NewList("[force_refresh]");
      btnAttachments.Text = string.Format("Run Attachments : {0}", attachments.Count);

    }


    private void btnClose_Click(object sender, EventArgs e)
    {
      Close();
    }

    /// <summary>
    /// Runs the BeginRun action on the run entity, marks the session for observations, posts and
    /// closes. ShowDialog then continues with the steps.
    /// </summary>
    private void btnStart_Click(object sender, EventArgs e)
    {
      this.Cursor = Cursors.WaitCursor;

      IAlmRulesetEntity rse = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity("Run");
      var loadResult = rse.ExecuteALMAction("Run", "RunView.BeginRun");

      _doObservations = true;
      rse.SystemEntitySupport.Post(rse.Name, true);
      Close();
    }


    private void pnlFields_ApplySetEnabled(object sender, bool e)
    {
      // Only writes the flag to the console; it does not change the buttons.
      Console.WriteLine(string.Format("Apply Set Enabled = {0}", e));
    }

    private void btnViewTestInfo_Click(object sender, EventArgs e)
    {
      Run theRun = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun();
      TSTestFactory tstacf = (TSTestFactory)_otaTDConn.TSTestFactory;
      // The test instance is looked up by the run's TestInstanceID, and its design test supplies
      // the ID that the info dialog shows.
      TSTest tst = (TSTest)tstacf[theRun.TestInstanceID];
      Test tc = (Test)tst.Test;


      List<IALMSchemaField> testSchema = _almHelper.GetSortedSchema("TEST", _schemaFieldFactory, null);

      string tcId = tc["TS_TEST_ID"].ToString();
      object tcName = tc["TS_NAME"].ToString();

      DlgTestInfo dlgTestInfo = new DlgTestInfo();
      dlgTestInfo.Show(_otaTDConn, _rulesetContext, _testViewFieldInfo, tcId, testSchema);
      // dlgTestInfo.Show returns before Dispose is called here, so the info dialog is assumed to
      // be modal.
      dlgTestInfo.Dispose();

    }


    private void btnAttachments_Click(object sender, EventArgs e)
    {
      DlgAttachments.DoAttachments(_runSystemEntitySupport, false);
      // The button count is refreshed after the dialog, because attachments may have been added or
      // removed there.
      UpdateAttachments();
    }

    /// <summary>
    /// Derives the run status from all its steps by precedence: Blocked, then Failed, then Not
    /// Completed (for Not Completed or No Run steps), then Passed. Example: Passed, No Run, Passed
    /// gives Not Completed. With no steps, or only unlisted statuses, the status stays "Passed".
    /// </summary>
    private void UpdateOverallStatus()
    {
      StepFactory stepFact = (StepFactory)((AlmRunData)_almHelper.AlmRunData).GetOtaRun().StepFactory;
      var steps = stepFact.NewList("[force_refresh]");

      bool blocked = false;
      bool failed = false;
      bool noRun = false;
      bool notCompleted = false;
      bool passed = false;


      string finalStatus = "Passed";

      // The list returned by the OTA factory is indexed from 1 to Count.
      for (int i = 1; i <= steps.Count; i++)
      {
        Step aStep = (Step)steps[i];
        switch(aStep.Status.ToUpper())
        {
          case "BLOCKED":
            blocked = true;
            break;
          case "FAILED":
            failed = true;
            break;
          case "NO RUN":
            noRun = true;
            break;
          case "NOT COMPLETED":
            notCompleted = true;
            break;
          case "PASSED":
            passed = true;
            break;

        }


      }

      if (blocked)
      {
        finalStatus = "Blocked";

      }
      else if (failed)
      {
        finalStatus = "Failed";
      }
      else if (notCompleted | noRun)
      {
        finalStatus = "Not Completed";
      }
      else if (passed)
      {
        finalStatus = "Passed";
      }

      ((AlmRunData)_almHelper.AlmRunData).GetOtaRun().Status = finalStatus;
      // Posting saves the status assigned to the OTA run just above.
      _runSystemEntitySupport.Post("Run", false);




    }


    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      // Disposes only the designer container; base.Dispose releases the controls.
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      this.btnClose = new System.Windows.Forms.Button();
      this.btnStart = new System.Windows.Forms.Button();
      this.btnAttachments = new System.Windows.Forms.Button();
      this.btnViewTestInfo = new System.Windows.Forms.Button();
      this.pnlFields = new Telsatra.AgiliProve.ALM.API.Ruleset.UI.PnlEditFieldsRuleset();
      this.SuspendLayout();
      // 
      // btnClose
      // 
      this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
      this.btnClose.Location = new System.Drawing.Point(796, 521);
      this.btnClose.Name = "btnClose";
      this.btnClose.Size = new System.Drawing.Size(76, 28);
      this.btnClose.TabIndex = 0;
      this.btnClose.Text = "Close";
      this.btnClose.UseVisualStyleBackColor = true;
      this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
      // 
      // btnStart
      // 
      this.btnStart.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Run;
      this.btnStart.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnStart.Location = new System.Drawing.Point(12, 12);
      this.btnStart.Name = "btnStart";
      this.btnStart.Size = new System.Drawing.Size(125, 23);
      this.btnStart.TabIndex = 2;
      this.btnStart.Text = "Start Observations";
      this.btnStart.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.btnStart.UseVisualStyleBackColor = true;
      this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
      // 
      // btnAttachments
      // 
      this.btnAttachments.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.Attachment;
      this.btnAttachments.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnAttachments.Location = new System.Drawing.Point(143, 10);
      this.btnAttachments.Name = "btnAttachments";
      this.btnAttachments.Size = new System.Drawing.Size(144, 27);
      this.btnAttachments.TabIndex = 8;
      this.btnAttachments.Text = "Run Attachments : 99";
      this.btnAttachments.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.btnAttachments.UseVisualStyleBackColor = true;
      this.btnAttachments.Click += new System.EventHandler(this.btnAttachments_Click);
      // 
      // btnViewTestInfo
      // 
      this.btnViewTestInfo.Image = global::Telsatra.AgiliProve.ALM.Data.Properties.Resources.TestPlan;
      this.btnViewTestInfo.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
      this.btnViewTestInfo.Location = new System.Drawing.Point(293, 10);
      this.btnViewTestInfo.Name = "btnViewTestInfo";
      this.btnViewTestInfo.Size = new System.Drawing.Size(105, 27);
      this.btnViewTestInfo.TabIndex = 16;
      this.btnViewTestInfo.Text = "View Test Info";
      this.btnViewTestInfo.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
      this.btnViewTestInfo.UseVisualStyleBackColor = true;
      this.btnViewTestInfo.Click += new System.EventHandler(this.btnViewTestInfo_Click);
      // 
      // pnlFields
      // 
      this.pnlFields._fieldChange = "";
      this.pnlFields.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
                  | System.Windows.Forms.AnchorStyles.Left)
                  | System.Windows.Forms.AnchorStyles.Right)));
      this.pnlFields.Location = new System.Drawing.Point(12, 43);
      this.pnlFields.Name = "pnlFields";
      this.pnlFields.Size = new System.Drawing.Size(860, 472);
      this.pnlFields.TabIndex = 17;
      this.pnlFields.ApplySetEnabled += new System.EventHandler<bool>(this.pnlFields_ApplySetEnabled);
      // 
      // DlgExploratoryRun
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(884, 561);
      this.Controls.Add(this.pnlFields);
      this.Controls.Add(this.btnViewTestInfo);
      this.Controls.Add(this.btnAttachments);
      this.Controls.Add(this.btnStart);
      this.Controls.Add(this.btnClose);
      this.Name = "DlgExploratoryRun";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
      this.Text = "Exploratory Run";
      this.ResumeLayout(false);

    }

    #endregion



  }







}

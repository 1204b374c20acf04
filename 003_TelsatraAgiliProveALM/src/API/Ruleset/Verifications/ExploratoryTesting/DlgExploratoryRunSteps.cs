/*
 * Lets the user record exploratory-test observations as steps of the current run and saves them
 * back to those steps. DoSteps fills the dialog's fields, calls InitDialog to load the run's steps
 * into lvSteps, and then shows it modally. Selecting a row first saves the previously active step
 * through SaveCurrentStep and then binds the chosen step to the controls. _otaActiveStep and
 * _lviActive hold the step being edited and its list row. Status changes from the combo box or the
 * Pass/Fail buttons go through SetStepStatus, which asks the ruleset for permission before
 * posting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using log4net;
using Ot = Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Properties;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor;
using log4net.Core;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting {
    public partial class DlgExploratoryRunSteps : Form {
        /// <summary>
        /// Builds the schema field objects for both the STEP schema, in InitDialog, and the TEST
        /// schema, in btnViewTestInfo_Click.
        /// </summary>
        private ModelFactory<ALMSchemaField> _schemaFieldFactory = new ModelFactory<ALMSchemaField>();
        /// <summary>
        /// DoSteps sets these three fields before InitDialog runs, because InitDialog and the
        /// selection handler read them.
        /// </summary>
        private IALMSystemEntitySupport _runSystemEntitySupport = null;
        private IAlmRulesetEntity _runRulesetEntity = null;
        private bool _autoCreateFirstObservation = false;

        /// <summary>
        /// Sub-item indexes into each lvSteps row. Index 0 holds only the icon and a blank " "
        /// text.
        /// </summary>
        private const int COL_NAME = 1;
        private const int COL_STATUS = 2;
        private const int COL_DESC = 3;

        /// <summary>
        /// The field name is resolved from _stepReqLinkageMap at the end of InitDialog. While it is
        /// empty, the requirement-linkage controls are hidden and the value is never saved.
        /// </summary>
        private string _stepReqLinkageField = "";
        private string _stepReqLinkageMap = "";
        private IAlmHelper _almHelper;
        private Ot.Run _otaRun;
        private List<string> _stepAddlFields = new List<string>();
        private List<string> _testFields = new List<string>();
        private List<string> _defectFields = new List<string>();
        private Ot.TDConnection _otaTDConn = null;
        /// <summary>
        /// Passed to the memo control on the first step binding only, because
        /// lvSteps_SelectedIndexChanged clears it afterwards.
        /// </summary>
        private string _uiScale = "";

        /// <summary>
        /// Refreshed from the Run field mapping on every selection. IsFieldEditable falls back to
        /// it for fields that the mapping does not list.
        /// </summary>
        private bool _defaultFieldEditable = false;

        /// <summary>
        /// Null until InitDialog loads the STEP schema. It is searched by ALM field name when the
        /// extra-fields panel is built.
        /// </summary>
        private List<IALMSchemaField> _stepSchema = null;
        /// <summary>
        /// Both stay null until a step is first selected. SaveCurrentStep, SetStepStatus and the
        /// text and memo handlers assume both are set.
        /// </summary>
        private Ot.Step _otaActiveStep = null;
        private ListViewItem _lviActive = null;

        public DlgExploratoryRunSteps() {
            InitializeComponent();

            // The image order must match GetAttachDefectImageIndex: 0 is blank, 1 is attachment
            // only, 2 is defect only, 3 is both.
            var il = new ImageList();
            il.ImageSize = new Size(40, 18);
            il.Images.Add(Resources.Blank);
            il.Images.Add(Resources.AttachmentOnly);
            il.Images.Add(Resources.DefectOnly);
            il.Images.Add(Resources.AttachmentDefect);

            lvSteps.SmallImageList = il;
            lvSteps.LargeImageList = il;
        }

        /// <summary>
        /// Opens the dialog modally and disposes it after it closes. The private fields are
        /// assigned before InitDialog because InitDialog reads _runSystemEntitySupport,
        /// _stepAddlFields, _autoCreateFirstObservation and _stepReqLinkageMap from the instance.
        /// </summary>
        public static void DoSteps(IALMSystemEntitySupport runSystemEntitySupport, List<string> stepAddlFields, bool autoCreateFirstObservation,
                                   List<string> testFields, List<string> defectFields, string stepReqLinkageMap, string uiScaleFactor) {
            var 
                dlg = new DlgExploratoryRunSteps();
            dlg._runSystemEntitySupport = runSystemEntitySupport;
            dlg._stepAddlFields = stepAddlFields;
            // The cast throws if the ruleset entity named "Run" does not implement
            // IAlmRulesetEntity.
            dlg._runRulesetEntity = (IAlmRulesetEntity)runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");
            dlg._autoCreateFirstObservation = autoCreateFirstObservation;
            dlg._stepReqLinkageMap = stepReqLinkageMap;
            dlg.InitDialog(runSystemEntitySupport, testFields, defectFields, uiScaleFactor);
            dlg.ShowDialog();
            dlg.Dispose();
        }

        /// <summary>
        /// Counts the step's attachments and bug links with fresh lists on every call and maps the
        /// two counts to an icon index. For example, 2 attachments and 0 defects give 1, and 1
        /// attachment and 3 defects give 3.
        /// </summary>
        private int GetAttachDefectImageIndex(Ot.Step otaStep) {
            int attachCount = otaStep.Attachments.NewList("[force_refresh]").Count;
            Ot.ILinkable link = (Ot.ILinkable)otaStep;
            Ot.LinkFactory lf = link.BugLinkFactory;
            int defectCount = lf.NewList("[force_refresh]").Count;
            if (attachCount == 0 && defectCount == 0) {
                return 0;
            } else if (attachCount > 0 && defectCount == 0) {
                return 1;
            } else if (attachCount == 0 && defectCount > 0) {
                return 2;
            } else if ( attachCount > 0 && defectCount > 0 ) {
                return 3;
            }
            return 0;
        }

        /// <summary>
        /// Reads the field with the connection's IgnoreHtmlFormat switched on, so the raw stored
        /// value is returned. The flag is then set to false rather than to its earlier value. A
        /// null value gives "".
        /// </summary>
        private string GetRawStringValue(Ot.Step otaStep, string fieldName) {
            _otaTDConn.IgnoreHtmlFormat = true;
            object rawValue = otaStep[fieldName];
            _otaTDConn.IgnoreHtmlFormat = false;
            return (rawValue != null) ? rawValue.ToString() : "";
        }

        private void InitDialog(IALMSystemEntitySupport runSystemEntitySupport, List<string> testFields, List<string> defectFields, string uiScaleFactor) {
            // Holding Ctrl and Shift while the dialog opens shows the Copy HTML button and the
            // scale-factor label. Otherwise both stay hidden.
            if ((Control.ModifierKeys & Keys.Shift) == Keys.Shift
                 && (Control.ModifierKeys & Keys.Control) == Keys.Control ) {
                this.btnCopyHTML.Visible = true;
                this.lblScaleFactor.Visible = true;
            } else {
                this.btnCopyHTML.Visible = false;
                this.lblScaleFactor.Visible = false;
            }
            lvSteps.SelectedIndices.Clear();
            lvSteps.Items.Clear();
            // Replaces the three fixed status items set up in the designer with the ST_STATUS list
            // from the project customization.
            ResetStatusList();
            _testFields = testFields;
            _defectFields = defectFields;
            _otaTDConn = _runSystemEntitySupport.ALMSystemSupport.AlmHelper.otaTDConn;
            _almHelper = _runSystemEntitySupport.ALMSystemSupport.AlmHelper;
            pnlFields._almHelper = _almHelper;
            // The run whose steps are listed comes from the helper's AlmRunData, not from the
            // entity support that DoSteps was given.
            _otaRun = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun();

            _stepSchema = _almHelper.GetSortedSchema("STEP", _schemaFieldFactory, null);

            Ot.StepFactory stepFactory = _otaRun.StepFactory;
            // Ot lists are 1-based, which is why the loop runs from 1 to Count and the list-view
            // index is ix - 1.
            Ot.List steps = stepFactory.NewList("[force_refresh]");
            // The extra-fields tab is removed when no additional step fields are configured, so
            // only the Observation tab remains.
            if ( _stepAddlFields.Count == 0 ) {
                tcTabs.TabPages.Remove(tpAddlFields);
            }
            int selectIndex = -1;
            if (steps.Count > 0) {
                for (int ix = 1; ix <= steps.Count; ix++) {
                    Ot.Step otaStep = (Ot.Step)steps[ix];
                    ListViewItem lvi = lvSteps.Items.Add(" ");
                    lvi.SubItems.Add(otaStep.Name);
                    lvi.SubItems.Add(otaStep.Status);
                    lvi.SubItems.Add(GetRawStringValue(otaStep, "ST_DESCRIPTION"));
                    lvi.ImageIndex = GetAttachDefectImageIndex(otaStep);
                    lvi.Tag = otaStep;
                    // Picks the first step that is neither Passed nor Failed. For the statuses
                    // Passed, Failed, No Run and Not Completed, selectIndex becomes 2. When every
                    // step is finished, the last row is selected instead.
                    if ( selectIndex == -1 && !otaStep.Status.Equals("Passed") && !otaStep.Status.Equals("Failed")) {
                        selectIndex = ix - 1;
                    }
                }
                if ( selectIndex == -1 ) { 
                    lvSteps.SelectedIndices.Add(lvSteps.Items.Count - 1);
                } else {
                    lvSteps.SelectedIndices.Add(selectIndex);
                }
            } else {
                // A run with no steps gets one new observation only when auto-create was
                // requested. Otherwise the list stays empty and the controls keep their designer
                // state.
                if (_autoCreateFirstObservation) {
                    NewObservation();
                }
            }
            // The linkage field name and the UI scale are stored last. They are read later by the
            // selection handler and EnableFields.
            if (!String.IsNullOrWhiteSpace(_stepReqLinkageMap)) _stepReqLinkageField = _runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run").FieldMapping.GetFieldName(_stepReqLinkageMap);
            _uiScale = uiScaleFactor;
        }

        /// <summary>
        /// Creates a step and posts it to the server straight away, then adds and selects its row.
        /// Selecting the row triggers lvSteps_SelectedIndexChanged, which saves the step that was
        /// active before.
        /// </summary>
        private void NewObservation() {
            Ot.StepFactory stepFactory = _otaRun.StepFactory;
            Ot.Step otaStep = (Ot.Step)stepFactory.AddItem(DBNull.Value);
            // The name comes from the current row count. With 3 rows the new step is "Step 4",
            // whatever the existing steps are called.
            otaStep.Name = String.Format("Step {0}", lvSteps.Items.Count + 1);
            otaStep.Status = "Not Completed";
            ((Ot.IStep2)otaStep)["ST_EXPECTED"] = "N/A for Exploratory";
            ((Ot.IStep2)otaStep)["ST_DESCRIPTION"] = "";
            otaStep.Post();
            ListViewItem lvi = lvSteps.Items.Add(" ");
            // A new step has no attachments or defects yet, so it gets the blank icon without
            // querying the server.
            lvi.ImageIndex = 0;
            lvi.SubItems.Add(otaStep.Name);
            lvi.SubItems.Add(otaStep.Status);
            lvi.SubItems.Add(GetRawStringValue(otaStep, "ST_DESCRIPTION"));
            lvi.Tag = otaStep;
            lvSteps.SelectedItems.Clear();
            lvi.Selected = true;
            lvSteps.EnsureVisible(lvSteps.Items.Count-1);
        }

        /// <summary>
        /// Fills the combo with the names of the root's direct children, in list order. If
        /// ST_STATUS has no list, the combo is left empty.
        /// </summary>
        private void ResetStatusList() {
            cboStatus.Items.Clear();

            Ot.Customization cust = _runSystemEntitySupport.ALMSystemSupport.AlmHelper.otaTDConn.Customization;
            Ot.CustomizationFields fields = cust.Fields;
            Ot.CustomizationField field = fields["STEP", "ST_STATUS"];
            if (field.List != null) {
                Ot.CustomizationList lst = field.List;
                Ot.CustomizationListNode node = lst.RootNode;
                Ot.List lstStatus = node.Children;
                for (int ix = 1; ix <= lstStatus.Count; ix++) {
                    Ot.CustomizationListNode statusNode = lstStatus[ix];
                    cboStatus.Items.Add(statusNode.Name);
                }
            }
        }

        /// <summary>
        /// A field present in the Run mapping decides for itself, using the default as its
        /// fallback. An unmapped name, including an empty linkage field name, returns
        /// _defaultFieldEditable.
        /// </summary>
        private bool IsFieldEditable(string fieldName) {
            IField fld = null;
            if (_runRulesetEntity.FieldMapping.Fields.TryGetValue(fieldName, out fld)) {
                return fld.isEditable(_defaultFieldEditable);
            } else {
                return this._defaultFieldEditable;
            }
        }
        /// <summary>
        /// With no selection, every step-specific control is disabled. Otherwise the previous step
        /// is saved, the run data is pointed at the new step, and the controls are reloaded from
        /// that step.
        /// </summary>
        private void lvSteps_SelectedIndexChanged(object sender, EventArgs e) {
            if (lvSteps.SelectedItems.Count == 0) {
                this.btnPassObservation.Enabled = false;
                this.btnPassAndNext.Enabled = false;
                this.btnFailObservation.Enabled = false;
                this.btnAttachments.Enabled = false;
                this.btnViewTestInfo.Enabled = false;
                this.btnNewDefect.Enabled = false;
                this.btnDefectList.Enabled = false;
                this.txtScenarioName.Enabled = false;
                this.mcObservation.Enabled = false;
                this.cboStatus.Enabled = false;
                this.txtReqLinkage.Enabled = false;
                this.btnSelectReq.Enabled = false;
            } else {
                this.btnAttachments.Enabled = true;
                this.btnViewTestInfo.Enabled = true;
                this.btnDefectList.Enabled = true;
                ListViewItem lvi = lvSteps.SelectedItems[0];
                Ot.Step otaStep = (Ot.Step)lvi.Tag;

                // The comparison is by reference, so re-binding the same step, as SetStepStatus
                // does, does not save it again.
                if (_otaActiveStep != null && _otaActiveStep != otaStep) {
                    SaveCurrentStep();
                }

                ((AlmRunData)_almHelper.AlmRunData).AlmOtaSetupStep(otaStep);
                // The run data must be set up for this step first, because the editability check
                // and GetFieldValue for the linkage field below are read through it.
                _almHelper.AlmRunData.AlmRunSetup(_otaRun.ID.ToString(), otaStep.ID.ToString());
                _defaultFieldEditable = _runRulesetEntity.FieldMapping.isEditable();
                // _lviActive must be set before txtScenarioName.Text is assigned. That assignment
                // raises txtScenarioName_TextChanged, which writes into _lviActive and
                // _otaActiveStep.
                _otaActiveStep = otaStep;
                _lviActive = lvi;
                this.txtScenarioName.Text = GetRawStringValue(otaStep, "ST_DESCRIPTION");
                this.cboStatus.Text = otaStep.Status;
                this.cboStatus.Enabled = IsFieldEditable("ST_STATUS");

                if (!String.IsNullOrWhiteSpace(_stepReqLinkageField)) this.txtReqLinkage.Text = _runSystemEntitySupport.GetFieldValue(_stepReqLinkageField);
                // Binds the memo editor to the step's ST_ACTUAL field with a page width of 4.0.
                // _uiScale is cleared a few lines below, so only the first binding receives the
                // scale factor.
                this.mcObservation.Setup(_otaTDConn, _runSystemEntitySupport, ALMMemoControl.MemoEditorType.Step, "ST_ACTUAL", 4.0, _uiScale);
                // Rebuilds the extra-fields panel for each selection, following the order of
                // _stepAddlFields. A name that is missing from the STEP schema is skipped without
                // any message.
                if (_stepAddlFields.Count > 0) {
                    pnlFields.ResetFields();
                    pnlFields._rulesetContext = _runRulesetEntity.RulesetContext;
                    pnlFields._otaTDConn = _otaTDConn;
                    pnlFields._entityType = "Step";
                    pnlFields._systemEntitySupport = _runSystemEntitySupport;
                    pnlFields._abstractALMRulesetEntity = _runRulesetEntity;
                    foreach (string stepField in _stepAddlFields) {
                        IALMSchemaField schFld = _stepSchema.FirstOrDefault(o => o.ALMFldName.Equals(stepField));
                        if (schFld != null) {
                            pnlFields.AddField(schFld);
                        }
                    }
                    pnlFields.AutoUpdateSplitter();
                }
                _uiScale = "";
                EnableFields();
            }
        }

        private void RefreshStepData() {
        }

        /// <summary>
        /// Copies the status, the description and the linkage text from the controls into both the
        /// list row and the step, then posts the step. The row shows the plain description, while
        /// the step stores it wrapped by ToHtml.
        /// </summary>
        private void SaveCurrentStep() {
            _lviActive.SubItems[COL_STATUS].Text = cboStatus.Text;
            _lviActive.SubItems[COL_DESC].Text = txtScenarioName.Text;
            ((Ot.IStep2)_otaActiveStep)["ST_DESCRIPTION"] = ToHtml(txtScenarioName.Text);
            ((Ot.IStep2)_otaActiveStep)["ST_ACTUAL"] = mcObservation.GetAlmString();
            if (!String.IsNullOrWhiteSpace(_stepReqLinkageField)) ((Ot.IStep2)_otaActiveStep)[_stepReqLinkageField] = txtReqLinkage.Text;
            _otaActiveStep.Status = cboStatus.Text;
            _otaActiveStep.Post();
        }

        /// <summary>
        /// Escapes only angle brackets and turns line breaks into &lt;br /&gt;. For example,
        /// "a&lt;b\r\nc" becomes "&lt;html&gt;&lt;body&gt;a&amp;lt;b&lt;br
        /// /&gt;c&lt;/body&gt;&lt;/html&gt;". "\r\n" is replaced before "\r", so a CRLF pair gives
        /// one break, and a lone "\n" is left unchanged.
        /// </summary>
        private string ToHtml(string text) {
            StringBuilder s = new StringBuilder();
            s.Append("<html><body>");
            s.Append(text
                    .Replace("<", "&lt;")
                    .Replace(">", "&gt;")
                    .Replace("\r\n", "<br />")
                    .Replace("\r", "<br />"));
            s.Append("</body></html>");
            return s.ToString();
        }

        /// <summary>
        /// Pass, Fail and Pass and Next stay enabled only while the combo shows "Not Completed" or
        /// "No Run", compared without regard to case. Once a step is Passed or Failed, they are
        /// disabled.
        /// </summary>
        private void EnableFields() {
            if (_lviActive == null) {
                txtScenarioName.Enabled = false;
                mcObservation.Enabled = false;
            } else {
                mcObservation.Enabled = true;
                txtScenarioName.Enabled = IsFieldEditable("ST_DESCRIPTION");
            }

            bool statusEnabled = (cboStatus.Text.Equals("Not Completed", StringComparison.InvariantCultureIgnoreCase) ||
                                 cboStatus.Text.Equals("No Run", StringComparison.InvariantCultureIgnoreCase));
            this.btnPassObservation.Enabled = statusEnabled;
            this.btnFailObservation.Enabled = statusEnabled;
            this.btnPassAndNext.Enabled = statusEnabled;

            mcObservation.IsReadOnly = !IsFieldEditable("ST_ACTUAL");
            this.txtReqLinkage.Enabled = IsFieldEditable(_stepReqLinkageField);
            this.btnSelectReq.Enabled = IsFieldEditable(_stepReqLinkageField);
            if (String.IsNullOrWhiteSpace(_stepReqLinkageField)) {
                this.lblReqLinkage.Visible = false;
                this.txtReqLinkage.Visible = false;
                this.btnSelectReq.Visible = false;
            } else {
                this.lblReqLinkage.Visible = true;
                this.txtReqLinkage.Visible = true;
                this.btnSelectReq.Visible = true;
            }
        }

        /// <summary>
        /// Finds the test instance of the run, then its test, and shows that test's configured
        /// fields in DlgTestInfo. The dialog is disposed once Show returns.
        /// </summary>
        private void btnViewTestInfo_Click(object sender, EventArgs e) {
            Ot.Run closeRun = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun();
            Ot.TSTest tst = _otaTDConn.TSTestFactory[closeRun.TestInstanceID];
            Ot.Test otaTest = tst.Test;
            List<IALMSchemaField> testFieldList = _almHelper.GetSortedSchema("TEST", _schemaFieldFactory, null);

            var testId = otaTest["TS_TEST_ID"].ToString();
            var testName = otaTest["TS_NAME"].ToString();
            DlgTestInfo dlg = new DlgTestInfo();
            dlg.Show(_otaTDConn, _runSystemEntitySupport.RulesetContext, _testFields, testId, testFieldList);
            dlg.Dispose();
        }

        /// <summary>
        /// Builds an HTML summary of the test set, test, run, step, scenario and observation to
        /// hand to the defect list. The values come from the entity support, which the selection
        /// handler bound to the current step. Afterwards the row's icon is recomputed, since
        /// defects may have been linked.
        /// </summary>
        private void btnDefectList_Click(object sender, EventArgs e) {
            Ot.ILinkable link = (Ot.ILinkable)_otaActiveStep;
            Ot.LinkFactory lf = link.BugLinkFactory;

            string testSetName = _runSystemEntitySupport.GetFieldValue("CY_CYCLE");
            string testName = _runSystemEntitySupport.GetFieldValue("TS_NAME");
            string runName = _runSystemEntitySupport.GetFieldValue("RN_RUN_NAME");
            string stepName = _runSystemEntitySupport.GetFieldValue("ST_STEP_NAME");
            string scenarioName = _runSystemEntitySupport.GetFieldValue("ST_DESCRIPTION");
            string observation = _runSystemEntitySupport.GetFieldValue("ST_ACTUAL");
            StringBuilder sb;
            // When the observation has non-blank text between body tags, only that inner HTML is
            // embedded, so the summary does not nest a second html document.
            string textBetweenBody = observation.GetTextBetween("<body>", "</body>");
            if (!String.IsNullOrWhiteSpace(textBetweenBody)) {
                observation = textBetweenBody;
            }
            sb = new StringBuilder();
            sb.AppendLine("<html><body>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Test Set: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + testSetName + "</span></p>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Test: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + testName + "</span></p>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Run: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + runName + "</span></p>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Step: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + stepName + "</span></p>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Scenario Name: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + scenarioName + "</span></p>");
            sb.AppendLine("<p style=\"margin-top: 0px;margin-bottom: 0px;line-height: 1.15;\"><span style=\"font-family: Arial;font-size: 8pt;color: #0000FF;\"><strong>Observation: </strong></span><span style=\"font-family: Arial;font-size: 8pt;\"> " + observation + "</span></p>");
            sb.AppendLine("</body></html>");
            DlgDefectList.ShowDefectList(_almHelper.otaTDConn, _runRulesetEntity.RulesetContext, lf, sb.ToString(), _defectFields);
            lvSteps.SelectedItems[0].ImageIndex = GetAttachDefectImageIndex((Ot.Step)lvSteps.SelectedItems[0].Tag);
        }

        /// <summary>
        /// Saves pending edits to the active step, if there is one, before closing the dialog.
        /// </summary>
        private void btnEndObservations_Click(object sender, EventArgs e) {
            if (_otaActiveStep != null) {
                SaveCurrentStep();
            }
            this.Close();
        }

        /// <summary>
        /// The attachments dialog works through the entity support bound to the current step. The
        /// row's icon is refreshed afterwards because the attachment count may have changed.
        /// </summary>
        private void btnAttachments_Click(object sender, EventArgs e) {
            DlgAttachments.DoAttachments(_runSystemEntitySupport, true);
            lvSteps.SelectedItems[0].ImageIndex = GetAttachDefectImageIndex((Ot.Step)lvSteps.SelectedItems[0].Tag);
        }

        private void btnAdd_Click(object sender, EventArgs e) {
            NewObservation();
        }

        private void cboStatus_Validating(object sender, CancelEventArgs e) {
            Console.WriteLine("cboStatus_Validating");
        }

        /// <summary>
        /// SelectionChangeCommitted is raised only by user choices, not by setting Text in code.
        /// For that reason the Pass and Fail buttons call SetStepStatus themselves.
        /// </summary>
        private void cboStatus_SelectionChangeCommitted(object sender, EventArgs e) {
            SetStepStatus();
        }

        /// <summary>
        /// Acts only when the combo text differs from the step's stored status. For example, if a
        /// Not Completed step is set to "Passed" and FieldCanChange allows it, the row and the step
        /// are updated, the step is posted, ST_STATUS change rules run, and the step is re-bound.
        /// If the change is refused, the combo reverts to "Not Completed".
        /// </summary>
        private void SetStepStatus() {
            _runRulesetEntity.RulesetContext.ResetLocalVariables();
            String orgStatus = _otaActiveStep.Status;
            if (cboStatus.Text != orgStatus) {
                if (_runSystemEntitySupport.FieldCanChange("ST_STATUS", cboStatus.Text)) {
                    _lviActive.SubItems[COL_STATUS].Text = this.cboStatus.Text;
                    _otaActiveStep.Status = this.cboStatus.Text;
                    _otaActiveStep.Post();
                    _runRulesetEntity.RulesetContext.ResetLocalVariables();
                    EnableFields();
                    _runSystemEntitySupport.FieldChange("ST_STATUS");
                    // Re-runs the selection handler with null arguments so that controls whose
                    // editability depends on the new status are reloaded.
                    lvSteps_SelectedIndexChanged(null, null);
                } else {
                    cboStatus.Text = orgStatus;
                }
            }

        }

        /// <summary>
        /// Writes the description into the step on every change without posting it. SaveCurrentStep
        /// posts it later.
        /// </summary>
        private void txtScenarioName_TextChanged(object sender, EventArgs e) {
            _lviActive.SubItems[COL_DESC].Text = this.txtScenarioName.Text;
            ((Ot.IStep2)_otaActiveStep)["ST_DESCRIPTION"] = ToHtml(txtScenarioName.Text);
        }

        /// <summary>
        /// Leaving the memo editor saves the whole step, including status, description and linkage.
        /// </summary>
        private void mcObservation_Leave(object sender, EventArgs e) {
            ((Ot.IStep2)_otaActiveStep)["ST_ACTUAL"] = this.mcObservation.GetAlmString(); 
            SaveCurrentStep();
        }

        private void btnPassObservation_Click(object sender, EventArgs e) {
            this.cboStatus.Text = "Passed";
            SetStepStatus();
        }

        /// <summary>
        /// Moves the selection to the next row, which saves the current step through the selection
        /// handler. On the last row it offers to create a new observation instead.
        /// </summary>
        private void NextObservation() {
            int indx = lvSteps.SelectedIndices[0];
            if (lvSteps.Items.Count > indx + 1) {
                indx++;
                lvSteps.SelectedIndices.Clear();
                lvSteps.SelectedIndices.Add(indx);
            } else {
                DialogResult btn = MessageBox.Show("Do you want to create a new Observation?", "New Observation", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (btn == System.Windows.Forms.DialogResult.Yes) NewObservation();
            }
        }

        /// <summary>
        /// The text is checked again after SetStepStatus because a refused change puts the old
        /// status back. In that case the selection stays where it is.
        /// </summary>
        private void btnPassAndNext_Click(object sender, EventArgs e) {
            this.cboStatus.Text = "Passed";
            SetStepStatus();
            if (this.cboStatus.Text == "Passed") NextObservation();
        }

        private void btnFailObservation_Click(object sender, EventArgs e) {
            this.cboStatus.Text = "Failed";
            SetStepStatus();
        }

        /// <summary>
        /// The button is hidden in the designer layout. The handler assembles an HTML summary of
        /// the test set, test, run and step names and reads the ID of the run's assigned cycle when
        /// one is set.
        /// </summary>
        private void btnNewDefect_Click(object sender, EventArgs e) {
            StringBuilder sb = new StringBuilder();
            sb.Append("<html><body>");
            Ot.TSTest tst = _otaTDConn.TSTestFactory[_otaRun.TestInstance];
            Ot.TestSet ts = tst.TestSet;
            Ot.Test otaTest = tst.Test;
            sb.AppendLine("<b><font color=\"#000080\">Test Set: </font></b>" + ts.Name + "<br>");
            sb.AppendLine("<b><font color=\"#000080\">Test: </font></b>" + otaTest.Name + "<br>");
            sb.AppendLine("<b><font color=\"#000080\">Run: </font></b>" + this._otaRun.Name + "<br>");
            sb.AppendLine("<br>");
            sb.AppendLine("<b><font color=\"#000080\">Step: </font></b>" + this._otaActiveStep.Name + "<br>");
            sb.AppendLine("</body></html>");
            string refDefect = "";
            object assignedCycle = ((AlmRunData)_almHelper.AlmRunData).GetOtaRun()["RN_ASSIGN_RCYC"];
            if (assignedCycle != null) {
                refDefect = ((dynamic)assignedCycle).ID.ToString();
            }
        }

        /// <summary>
        /// Puts the memo editor's ALM string on the clipboard. The button is visible only when Ctrl
        /// and Shift are held as the dialog opens.
        /// </summary>
        private void btnCopyHTML_Click(object sender, EventArgs e) {
            Clipboard.SetText(this.mcObservation.GetAlmString());
            MessageBox.Show("Placed HTML Data on Clipboard");
        }

        /// <summary>
        /// Append mode merges the existing comma-separated list with the new selection, dropping
        /// empty entries and duplicates, so "1,2" plus "2,3" gives "1,2,3". Otherwise the selection
        /// replaces the text. An empty selection leaves the text unchanged.
        /// </summary>
        private void btnSelectReq_Click(object sender, EventArgs e) {
            DlgReqSelection req = new DlgReqSelection(_otaTDConn, _otaRun);
            req.ShowDialog();
            if (req.SelectedReqs.Length > 0) {
                if (req.Append) {
                    List<String> oldReqs = this.txtReqLinkage.Text.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries).ToList();
                    oldReqs = oldReqs.Union(req.SelectedReqs.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries)).ToList();
                    this.txtReqLinkage.Text = String.Join(",", oldReqs);
                } else { 
                    this.txtReqLinkage.Text = req.SelectedReqs;
                }
            }
        }

        private void pnlFields_ApplySetEnabled(object sender, bool e) {

        }
    }
}

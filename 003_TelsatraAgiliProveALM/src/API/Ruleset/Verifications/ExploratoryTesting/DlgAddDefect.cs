/*
 * Runs a modal dialog for filling in and posting a new ALM defect. NewDefect creates the OTA bug
 * and presets its detector, detection date and description, plus the detected-in cycle when asked.
 * It then shows the dialog and returns the bug ID, or an empty string while the bug is still
 * virtual. The constructor fills the field panel from three sources in order: the caller's list,
 * required schema fields, then the global DefectAddlFields. Summary edits pass through the
 * ruleset's FieldCanChange and SetFieldValue, and Add is enabled only when the panel reports valid
 * and the summary is non-blank.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    public class DlgAddDefect : Form
    {
        private IRulesetContext _rulesetContext;
        private IAlmHelper _almHelper;
        private IAlmRulesetEntity _defectRulesetEntity;
        private Bug _otaBug;
        private List<string> _defectFields = new List<string>();
        private PnlEditFieldsRuleset pnlFE;
        private Button btnAdd;
        private Label label1;
        private TextBox txtSummary;
        /// <summary>
        /// Last summary the ruleset accepted; it is restored when a later edit is rejected in
        /// txtSummary_Validating.
        /// </summary>
        private string origSummary = "";
        private IContainer components = null;

        public DlgAddDefect(TDConnection otaTDConn, IRulesetContext rulesetContext, Bug otaBug, List<string> defectFields)
        {
            InitializeComponent();
            _rulesetContext = rulesetContext;
            _almHelper = ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper;
            _defectRulesetEntity = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity("Defect");
            _otaBug = otaBug;
            _defectFields = defectFields;
            ModelFactory<ALMSchemaField> modelFactory = new ModelFactory<ALMSchemaField>();
            // The sorted BUG schema is the lookup table that field names are resolved against in
            // all three loops below.
            List<IALMSchemaField> sortedDefectSchema = _almHelper.GetSortedSchema("BUG", modelFactory, null);
            // pnlFE is created by InitializeComponent, so these assignments run after it and
            // before any AddField call.
            pnlFE._rulesetContext = _rulesetContext;
            pnlFE._almHelper = _almHelper;
            pnlFE._otaTDConn = otaTDConn;
            pnlFE._entityType = "Defect";
            pnlFE._systemEntitySupport = _rulesetContext.SystemSupport.GetSystemEntitySupport("Defect");
            pnlFE._abstractALMRulesetEntity = (IAlmRulesetEntity)_rulesetContext.GetRulesetEntity("Defect");
            // Panel validity changes are routed through ApplySetEnabled so that a blank summary
            // can still disable Add.
            pnlFE.ApplySetEnabled += ApplySetEnabled;
            txtSummary.Text = _otaBug.Summary;
            origSummary = txtSummary.Text;
            List<string> addedFields = new List<string>();

            // Caller fields come first, in the caller's order; BG_SUMMARY is skipped because it
            // has its own text box above the panel.
            foreach (string fldName in defectFields)
            {
                if (!fldName.Equals("BG_SUMMARY"))
                {
                    IALMSchemaField ff = sortedDefectSchema.Where(o => o.ALMFldName == fldName).FirstOrDefault();
                    pnlFE.AddField(ff);
                    addedFields.Add(fldName);
                }
            }

            // Required schema fields the caller left out are appended in schema order; addedFields
            // keeps each one from being added twice.
            foreach (IALMSchemaField ff in sortedDefectSchema)
            {
                if (ff.IsRequired && !addedFields.Contains(ff.ALMFldName) && !ff.ALMFldName.Equals("BG_SUMMARY"))
                {
                    pnlFE.AddField(ff);
                    addedFields.Add(ff.ALMFldName);
                }
            }

            string defectAddlFields = _rulesetContext.GetVariable("DefectAddlFields", RulesetVarType.Global);
            if (!string.IsNullOrEmpty(defectAddlFields))
            {
                // Names are not trimmed, so "BG_A, BG_B" yields " BG_B". That name matches no
                // schema field, so ff is null and it is skipped.
                string[] flds = defectAddlFields.Split(',');
                foreach (string fldName in flds)
                {
                    if (!addedFields.Contains(fldName))
                    {
                        if (!fldName.Equals("BG_SUMMARY"))
                        {
                            IALMSchemaField ff = sortedDefectSchema.Where(o => o.ALMFldName == fldName).FirstOrDefault();
                            if (ff != null) pnlFE.AddField(ff);
                        }
                        // The name is recorded even when it was not found or was BG_SUMMARY, so a
                        // repeated name in the variable is handled once.
                        addedFields.Add(fldName);
                    }
                }
            }

            txtSummary.Focus();
            // Sets the initial state of Add, which stays disabled if the preset summary is blank.
            pnlFE.UpdateApplyEnabled();
        }

        private void ApplySetEnabled(object sender, bool e)
        {
            // A blank summary overrides the panel's flag e; otherwise the panel decides.
            if (string.IsNullOrWhiteSpace(txtSummary.Text))
            {
                btnAdd.Enabled = false;
            }
            else
                btnAdd.Enabled = e;
        }

        public static string NewDefect(TDConnection otaTDConn, IRulesetContext rulesetContext, string defaultDescription, List<string> defectFields, bool useRunsReleaseCycle = false)
        {
            IAlmHelper alm = ((IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;
            BugFactory factory = (BugFactory)otaTDConn.BugFactory;
            Bug otaBug = factory.AddItem(System.DBNull.Value);
            ((AlmDefectData)alm.AlmDefectData).AlmOtaSetup(otaBug);
            rulesetContext.GetRulesetEntity("Defect").SystemEntitySupport.New("Defect");
            otaBug.DetectedBy = alm.UserId;
            // Stored as a local-culture short date string, not a DateTime.
            otaBug["BG_DETECTION_DATE"] = DateTime.Now.ToShortDateString();
            otaBug["BG_DESCRIPTION"] = defaultDescription;
            if (useRunsReleaseCycle)
            {
                string releaseCycle = alm.AlmRunData.GetFieldValue("RN_ASSIGN_RCYC");
                if (!string.IsNullOrWhiteSpace(releaseCycle))
                {
                    // For a run value such as "Cycle 2 [17]", only the bracketed text "17" is used
                    // to index ReleaseFactory.
                    string rcyc = releaseCycle.GetTextBetween("[", "]");
                    otaBug["BG_DETECTED_IN_RCYC"] = otaTDConn.ReleaseFactory[rcyc];
                }
            }
            DlgAddDefect dlg = new DlgAddDefect(otaTDConn, rulesetContext, otaBug, defectFields);
            // Blocks until the dialog closes; closing without pressing Add leaves the bug
            // unposted, so Virtual decides the return value.
            dlg.ShowDialog();
            if (otaBug.Virtual)
                return "";
            else
                return otaBug.ID.ToString();
        }

        private void btnAdd_Click(object sender, EventArgs e)
        {
            // Post is the only place the bug is written, and the dialog closes only after it
            // returns.
            _otaBug.Post();
            this.Close();
        }

        private void txtSummary_Validating(object sender, CancelEventArgs e)
        {
            // The ruleset decides from the proposed text; a rejected value is reverted and focus
            // stays in the box.
            bool canChange = _defectRulesetEntity.SystemEntitySupport.FieldCanChange("BG_SUMMARY", txtSummary.Text);
            if (!canChange)
            {
                txtSummary.Text = origSummary;
                txtSummary.Focus();
            }
            // Cancelling keeps focus in the summary and prevents Validated from running for this
            // edit.
            e.Cancel = !canChange;
            pnlFE.UpdateApplyEnabled();
        }

        private void txtSummary_Validated(object sender, EventArgs e)
        {
            string newVal = txtSummary.Text;
            try
            {
                // origSummary advances only when the write succeeds; on failure the message is
                // shown and the old value remains the restore point.
                _defectRulesetEntity.SystemEntitySupport.SetFieldValue("BG_SUMMARY", newVal);
                origSummary = newVal;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                txtSummary.Focus();
            }
            // FieldChange is raised whether or not SetFieldValue succeeded.
            _defectRulesetEntity.SystemEntitySupport.FieldChange("BG_SUMMARY");
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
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
            btnAdd = new Button();
            label1 = new Label();
            txtSummary = new TextBox();
            pnlFE = new PnlEditFieldsRuleset();
            SuspendLayout();
            btnAdd.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            btnAdd.Location = new Point(683, 729);
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new Size(89, 30);
            btnAdd.TabIndex = 4;
            btnAdd.Text = "Add Defect";
            btnAdd.UseVisualStyleBackColor = true;
            btnAdd.Click += btnAdd_Click;
            label1.AutoSize = true;
            label1.ForeColor = Color.Red;
            label1.Location = new Point(12, 15);
            label1.Name = "label1";
            label1.Size = new Size(60, 13);
            label1.TabIndex = 0;
            label1.Text = "* Summary:";
            txtSummary.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txtSummary.Location = new Point(78, 12);
            txtSummary.Name = "txtSummary";
            txtSummary.Size = new Size(694, 20);
            txtSummary.TabIndex = 1;
            txtSummary.Validating += txtSummary_Validating;
            txtSummary.Validated += txtSummary_Validated;
            pnlFE._fieldChange = "";
            pnlFE.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            pnlFE.Location = new Point(1, 38);
            pnlFE.Name = "pnlFE";
            pnlFE.Size = new Size(782, 685);
            pnlFE.TabIndex = 2;
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(784, 761);
            Controls.Add(label1);
            Controls.Add(txtSummary);
            Controls.Add(btnAdd);
            Controls.Add(pnlFE);
            FormBorderStyle = FormBorderStyle.SizableToolWindow;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "DlgAddDefect";
            StartPosition = FormStartPosition.CenterParent;
            Text = "Add New Defect";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}

/*
 * Hosts a rich-text memo editor in a modal dialog that edits one ALM field and stores the result
 * in a ruleset variable. Setup must run first. It reads the parameter dictionary, picks an editor
 * type from the module name and field prefix, and configures the memo control.
 * ICustomUI.ShowDialog then shows the form, and Apply closes it with OK only when the blank rule
 * passes. On OK the editor's ALM string is written to the target variable as a local variable, and
 * the form is disposed after every call, so one instance serves one edit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using System.Drawing;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor
{
    public class DlgRichTextEditor : Form, ICustomUI
    {
        private ALMMemoControl memoEditor;
        private Button btnApply;
        private Button btnGetHTML;
        private Button btnGetRawText;
        private TDConnection _otaTDConn = null;
        private IRulesetContext _rulesetContext = null;
        private string _almModule = null;
        private Dictionary<string, string> _parameters = null;
        /// <summary>
        /// Name of the ruleset variable that receives the edited text, taken from the
        /// TargetVariable parameter.
        /// </summary>
        private string _targetVariable = null;
        private ISystemEntitySupport _systemEntitySupport = null;
        /// <summary>
        /// When true, the OK path fixes all tables in the editor before reading the text to store;
        /// nothing in this class sets it to false.
        /// </summary>
        private bool _makkeTablesFixed = true;
        /// <summary>
        /// Overwritten by Setup from the AllowBlank parameter; when false, Apply rejects text that
        /// is empty or only whitespace.
        /// </summary>
        private bool _allowBlank = true;
        private System.ComponentModel.IContainer components = null;

        public DlgRichTextEditor()
        {
            InitializeComponent();
        }
        
        /// <summary>
        /// Every key is read with the dictionary indexer, so a missing TargetVariable, FieldName,
        /// AllowBlank, EditorPageWidth, UIScale or Title entry throws KeyNotFoundException.
        /// </summary>
        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _otaTDConn = (TDConnection)otaTDConn;
            _rulesetContext = rulesetContext;
            _almModule = almModule;
            _parameters = parameters;
            _targetVariable = parameters["TargetVariable"];
            _systemEntitySupport = _rulesetContext.SystemSupport.GetSystemEntitySupport(almModule);


            // ModifierKeys reads the live keyboard state, so the two clipboard buttons appear only
            // if Ctrl and Shift are both held at the moment Setup runs.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift && (ModifierKeys & Keys.Control) == Keys.Control)
            {
                btnGetHTML.Visible = true;
                btnGetRawText.Visible = true;
            }
            else
            {
                btnGetHTML.Visible = false;
                btnGetRawText.Visible = false;
            }

            // Each of the 5 current almModule types need to get distinguised as there are
            // various rendering differences for each type.  This determination occurs
            // in the code below.
            string fieldName = _parameters["FieldName"];
            bool allowBlank = false;
            // TryParse yields false for anything other than true or false in any letter case, so a
            // blank or unknown AllowBlank value forbids blank text.
            bool.TryParse(_parameters["AllowBlank"], out allowBlank);
            // Stays Unknown for any module name other than the five listed, and the case labels
            // match case-sensitively.
            ALMMemoControl.MemoEditorType memoEditorType = ALMMemoControl.MemoEditorType.Unknown;
            switch (almModule)
            {
                case "Req":
                    memoEditorType = ALMMemoControl.MemoEditorType.Requirement;
                    break;
                case "Test":
                    // For example, a FieldName of "DS_X" or "ds_x" gives DesignStep, and any other
                    // Test field gives Test.
                    if (fieldName.StartsWith("DS", StringComparison.OrdinalIgnoreCase))
                        memoEditorType = ALMMemoControl.MemoEditorType.DesignStep;
                    else
                        memoEditorType = ALMMemoControl.MemoEditorType.Test;
                    break;
                case "TestSet":
                    memoEditorType = ALMMemoControl.MemoEditorType.TestSet;
                    break;
                case "Run":
                    // Both branches give Step, so every Run field is edited as a step.
                    if (fieldName.StartsWith("ST", StringComparison.OrdinalIgnoreCase))
                        memoEditorType = ALMMemoControl.MemoEditorType.Step;
                    else
                        memoEditorType = ALMMemoControl.MemoEditorType.Step;
                    break;
                case "Defect":
                    memoEditorType = ALMMemoControl.MemoEditorType.Defect;
                    break;
            }

            // Double.Parse uses the current culture and throws on a non-numeric EditorPageWidth.
            memoEditor.Setup(_otaTDConn, _systemEntitySupport, memoEditorType, fieldName, Double.Parse(_parameters["EditorPageWidth"]), _parameters["UIScale"]);
            // Cancel is the default result, so closing the window any way other than Apply reports
            // failure.
            DialogResult = DialogResult.Cancel;
            string dlgText = _parameters["Title"];
            // A null or empty Title falls back to the field name; for example, FieldName "X" gives
            // the caption "Edit Field X".
            if (string.IsNullOrEmpty(dlgText))
                Text = "Edit Field " + fieldName;
            else
                Text = dlgText;

            _allowBlank = allowBlank;
        }

        /// <summary>
        /// Only an OK result writes the variable and returns Success. Both branches dispose the
        /// form, so showing the same instance again throws ObjectDisposedException.
        /// </summary>
        CustomDialogResult ICustomUI.ShowDialog()
        {
            GC.Collect();

            DialogResult dialogResult = ShowDialog();
            switch (dialogResult)
            {
                case DialogResult.OK:
                    if(_makkeTablesFixed) memoEditor.MakeAllTablesFixed();
                    // Writes through the ruleset context of the entity support obtained in Setup,
                    // under the name from TargetVariable.
                    _systemEntitySupport.RulesetContext.SetVariable(_targetVariable, memoEditor.GetAlmString(), RulesetVarType.Local);
                    Dispose(true);
                    return CustomDialogResult.Success;
                default:
                    Dispose(true);
                    return CustomDialogResult.Failure;
            }
        }

        /// <summary>
        /// The blank check looks at the raw text, so content with no visible characters still
        /// counts as blank.
        /// </summary>
        private void btnApply_Click(object sender, EventArgs e)
        {
            if (!_allowBlank)
            {
                string rawText = memoEditor.GetRawText();
                if (string.IsNullOrWhiteSpace(rawText))
                {
                    MessageBox.Show("Field must not be blank.", "Apply Prevented",  MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }


            // Setting DialogResult ends the modal loop, so ShowDialog returns OK.
            DialogResult = DialogResult.OK;
            Hide();
        }

        /// <summary>
        /// Moves keyboard focus into the editor each time the form becomes active.
        /// </summary>
        private void DlgRichTextEditor_Activated(object sender, EventArgs e)
        {
            memoEditor.ForceEditorFocus();
        }

        /// <summary>
        /// Builds the string the same way the OK path does, fixing tables and then calling
        /// GetAlmString, and copies it to the clipboard.
        /// </summary>
        private void btnGetHTML_Click(object sender, EventArgs e)
        {
            memoEditor.MakeAllTablesFixed();
            string almString = memoEditor.GetAlmString();
            Clipboard.SetText(almString);
            MessageBox.Show("Placed HTML Data on Clipboard");
        }

        /// <summary>
        /// Copies the same plain text the blank check uses, after fixing tables as the HTML button
        /// does.
        /// </summary>
        private void btnGetRawText_Click(object sender, EventArgs e)
        {
            memoEditor.MakeAllTablesFixed();
            string rawText = memoEditor.GetRawText();
            Clipboard.SetText(rawText);
            MessageBox.Show("Placed Raw Text on Clipboard");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The editor is anchored to all four sides so it resizes with the form, while the buttons
        /// stay pinned bottom-right. The two clipboard buttons start hidden, and Setup decides
        /// whether they are shown.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnApply = new Button();
            this.memoEditor = new ALMMemoControl();
            this.btnGetHTML = new Button();
            this.btnGetRawText = new Button();
            this.SuspendLayout();
            // 
            // btnApply
            // 
            this.btnApply.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnApply.Location = new Point(854, 530);
            this.btnApply.Name = "btnApply";
            this.btnApply.Size = new Size(84, 28);
            this.btnApply.TabIndex = 1;
            this.btnApply.Text = "Apply";
            this.btnApply.UseVisualStyleBackColor = true;
            this.btnApply.Click += new EventHandler(this.btnApply_Click);
            // 
            // memoEditor
            // 
            this.memoEditor.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.memoEditor.IsReadOnly = false;
            this.memoEditor.Location = new Point(0, 0);
            this.memoEditor.Name = "memoEditor";
            this.memoEditor.PageWidth = 4D;
            this.memoEditor.Size = new Size(954, 521);
            this.memoEditor.TabIndex = 0;
            this.memoEditor.ToolbarExpanded = true;
            // 
            // btnGetHTML
            // 
            this.btnGetHTML.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnGetHTML.Location = new Point(76, 530);
            this.btnGetHTML.Name = "btnGetHTML";
            this.btnGetHTML.Size = new Size(84, 28);
            this.btnGetHTML.TabIndex = 2;
            this.btnGetHTML.Text = "GetHTML";
            this.btnGetHTML.UseVisualStyleBackColor = true;
            this.btnGetHTML.Visible = false;
            this.btnGetHTML.Click += new EventHandler(this.btnGetHTML_Click);
            // 
            // btnGetRawText
            // 
            this.btnGetRawText.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
            this.btnGetRawText.Location = new Point(177, 530);
            this.btnGetRawText.Name = "btnGetRawText";
            this.btnGetRawText.Size = new Size(84, 28);
            this.btnGetRawText.TabIndex = 3;
            this.btnGetRawText.Text = "Get Raw Text";
            this.btnGetRawText.UseVisualStyleBackColor = true;
            this.btnGetRawText.Visible = false;
            this.btnGetRawText.Click += new EventHandler(this.btnGetRawText_Click);
            // 
            // DlgRichTextEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(950, 570);
            this.Controls.Add(this.btnGetRawText);
            this.Controls.Add(this.btnGetHTML);
            this.Controls.Add(this.btnApply);
            this.Controls.Add(this.memoEditor);
            this.Name = "DlgRichTextEditor";
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Edit Field";
            this.Activated += new EventHandler(this.DlgRichTextEditor_Activated);
            this.ResumeLayout(false);
        }
    }
}

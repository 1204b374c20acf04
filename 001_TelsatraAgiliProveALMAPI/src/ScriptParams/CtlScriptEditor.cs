/*
 * A WinForms user control for editing, compiling and running C# scripts against a ruleset context,
 * and for moving scripts to and from project parameters. Run Script takes the editor text and
 * compiles it with Roslyn scripting, using AP_Global as the globals type. Compile errors go to the
 * log list. A successful run fills the result and message boxes, and a failed run lists its
 * exception chain; both then send an audit record. The run button and every ruleset menu handler
 * use _rulesetContext, which stays null until the host calls SetObjects. Editor text, auto-log,
 * zoom and log font size survive restarts: SaveState writes them to application settings and the
 * constructor reads them back.
 */
namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Runtime;
    using System.Text;
    using System.Windows.Forms;

    using AgiliProve.ALM.API.Interfaces;
    using AgiliProve.ALM.API.Interfaces.UI.Service;
    using AgiliProve.Core.API.Interfaces.Ruleset;
    using AgiliProve.Core.API.Interfaces.System;

    using Core.API.Extensions;

    using Microsoft.CodeAnalysis;
    using Microsoft.CodeAnalysis.CSharp.Scripting;
    using Microsoft.CodeAnalysis.Scripting;

    using Telerik.WinForms.Controls.SyntaxEditor.Taggers;
    using Telerik.WinForms.SyntaxEditor.Core.Tagging;
    using Telerik.WinForms.SyntaxEditor.Core.Text;

    public class CtlScriptEditor : UserControl
    {
        #region Fields

        /// <summary>
        /// Assigned only by SetObjects. The run, load, save, show and export handlers all
        /// dereference it without a null check.
        /// </summary>
        private IRulesetContext _rulesetContext = null;

        /// <summary>
        /// Callback from SetConnectToProject, run by the File menu item that becomes visible at the
        /// same time. Its bool result is ignored.
        /// </summary>
        private Func<bool> _ConnectToProject;

        /// <summary>
        /// Variable name of the last script loaded from project parameters, handed to the save
        /// dialog as its starting target. It stays empty until a load returns a non-empty script.
        /// </summary>
        private string _lastLoadedVar = "";

        /// <summary>
        /// Lookup mode carried between dialogs: it is read back from the load dialog after it
        /// closes and passed into the next load or save dialog.
        /// </summary>
        private bool _byVarName = true;

        private CustomSyntaxEditorInputBehavior _customSyntaxEditorInputBehavior;

        private Dictionary<string, string> _autoCompleteText = new Dictionary<string, string>();

        private System.ComponentModel.IContainer components = null;

        private MenuStrip mnuStrip;
        private ToolStripMenuItem mnuFile;
        private ToolStripMenuItem mnuFileConnectToProject;
        private ToolStripMenuItem mnuRulesetItems;
        private ToolStripMenuItem mnuProjParamLoadScript;
        private ToolStripMenuItem mnuHelp;
        private CheckBox chkAutoLog;
        private Label lblLocation;
        private TextBox txtMessage;
        private Label label2;
        private TextBox txtResult;
        private Label label1;
        private Panel pnlInfo;
        private Button btnRunScript;
        private ListBox lbLog;
        private SplitContainer scInfo;
        private Panel pnlLog;
        private SplitContainer scMain;
        private ToolStripMenuItem showAllVarialbesToolStripMenuItem;
        private ToolStripMenuItem showFieldsToolStripMenuItem;
        private ToolStripMenuItem mnuProjParamSaveScript;
        private Telerik.WinControls.UI.RadSyntaxEditor codeEditor;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripSeparator toolStripSeparator2;
        private SaveFileDialog sfd;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem mnuExportAllScripts;
        private ToolStripMenuItem mnuHelpGC;

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// InitializeComponent must run first, because SetupSyntaxEditor and the settings lines
        /// below use the controls it creates. Running stays disabled until SetObjects supplies a
        /// context.
        /// </summary>
        public CtlScriptEditor()
        {
            this.InitializeComponent();
            this.SetupSyntaxEditor();
            this.btnRunScript.Enabled = false;
            this.chkAutoLog.Checked = Properties.Settings.Default.AutoLog;
            // Font is immutable, so the stored point size is applied by building a new Font with
            // the same name and style.
            this.lbLog.Font = new Font(lbLog.Font.Name, Properties.Settings.Default.LogFontSize, this.lbLog.Font.Style);
            this.lbLog.MouseWheel += this.lbLog_MouseWheel;
            this.codeEditor.ScaleFactor = Properties.Settings.Default.ScaleFactor;

            // Restores the text that SaveState stored. An empty setting leaves the editor's
            // default document in place.
            var debugScript = Properties.Settings.Default.DebugScript;
            if (!string.IsNullOrEmpty(debugScript))
            {
                codeEditor.Document = new TextDocument(debugScript);
            }
        }

        #endregion

        #region Methods

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: a horizontal split puts the editor above a second split holding the log
        /// list on the left and the result panel on the right. The Connect to Project item starts
        /// hidden.
        /// </summary>
        private void InitializeComponent()
        {
            this.mnuStrip = new MenuStrip();
            this.mnuFile = new ToolStripMenuItem();
            this.mnuFileConnectToProject = new ToolStripMenuItem();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.mnuExportAllScripts = new ToolStripMenuItem();
            this.mnuRulesetItems = new ToolStripMenuItem();
            this.mnuProjParamLoadScript = new ToolStripMenuItem();
            this.mnuProjParamSaveScript = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.showAllVarialbesToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.showFieldsToolStripMenuItem = new ToolStripMenuItem();
            this.mnuHelp = new ToolStripMenuItem();
            this.mnuHelpGC = new ToolStripMenuItem();
            this.chkAutoLog = new CheckBox();
            this.lblLocation = new Label();
            this.txtMessage = new TextBox();
            this.label2 = new Label();
            this.txtResult = new TextBox();
            this.label1 = new Label();
            this.pnlInfo = new Panel();
            this.btnRunScript = new Button();
            this.lbLog = new ListBox();
            this.scInfo = new SplitContainer();
            this.pnlLog = new Panel();
            this.scMain = new SplitContainer();
            this.codeEditor = new Telerik.WinControls.UI.RadSyntaxEditor();
            this.sfd = new SaveFileDialog();
            this.mnuStrip.SuspendLayout();
            this.pnlInfo.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scInfo)).BeginInit();
            this.scInfo.Panel1.SuspendLayout();
            this.scInfo.Panel2.SuspendLayout();
            this.scInfo.SuspendLayout();
            this.pnlLog.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).BeginInit();
            this.scMain.Panel1.SuspendLayout();
            this.scMain.Panel2.SuspendLayout();
            this.scMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.codeEditor)).BeginInit();
            this.SuspendLayout();
            // 
            // mnuStrip
            // 
            this.mnuStrip.Items.AddRange(new ToolStripItem[] {
            this.mnuFile,
            this.mnuRulesetItems,
            this.mnuHelp});
            this.mnuStrip.Location = new Point(0, 0);
            this.mnuStrip.Name = "mnuStrip";
            this.mnuStrip.Size = new Size(787, 24);
            this.mnuStrip.TabIndex = 5;
            this.mnuStrip.Text = "menuStrip1";
            // 
            // mnuFile
            // 
            this.mnuFile.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuFileConnectToProject,
            this.toolStripSeparator3,
            this.mnuExportAllScripts});
            this.mnuFile.Name = "mnuFile";
            this.mnuFile.Size = new Size(37, 20);
            this.mnuFile.Text = "File";
            // 
            // mnuFileConnectToProject
            // 
            this.mnuFileConnectToProject.Name = "mnuFileConnectToProject";
            this.mnuFileConnectToProject.Size = new Size(182, 22);
            this.mnuFileConnectToProject.Text = "Connect to Project...";
            this.mnuFileConnectToProject.Visible = false;
            this.mnuFileConnectToProject.Click += new EventHandler(this.mnuFileConnectToProject_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new Size(179, 6);
            // 
            // mnuExportAllScripts
            // 
            this.mnuExportAllScripts.Name = "mnuExportAllScripts";
            this.mnuExportAllScripts.Size = new Size(182, 22);
            this.mnuExportAllScripts.Text = "Export All Scripts...";
            this.mnuExportAllScripts.Click += new EventHandler(this.mnuExportAllScripts_Click);
            // 
            // mnuRulesetItems
            // 
            this.mnuRulesetItems.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuProjParamLoadScript,
            this.mnuProjParamSaveScript,
            this.toolStripSeparator4,
            this.showAllVarialbesToolStripMenuItem,
            this.toolStripSeparator2,
            this.showFieldsToolStripMenuItem});
            this.mnuRulesetItems.Name = "mnuRulesetItems";
            this.mnuRulesetItems.Size = new Size(89, 20);
            this.mnuRulesetItems.Text = "Ruleset Items";
            // 
            // mnuProjParamLoadScript
            // 
            this.mnuProjParamLoadScript.Name = "mnuProjParamLoadScript";
            this.mnuProjParamLoadScript.Size = new Size(219, 22);
            this.mnuProjParamLoadScript.Text = "Load Project Param Script...";
            this.mnuProjParamLoadScript.Click += new EventHandler(this.mnuProjParamLoadScript_Click);
            // 
            // mnuProjParamSaveScript
            // 
            this.mnuProjParamSaveScript.Name = "mnuProjParamSaveScript";
            this.mnuProjParamSaveScript.Size = new Size(219, 22);
            this.mnuProjParamSaveScript.Text = "Save Project Param Script...";
            this.mnuProjParamSaveScript.Click += new EventHandler(this.mnuProjParamSaveScript_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new Size(216, 6);
            // 
            // showAllVarialbesToolStripMenuItem
            // 
            this.showAllVarialbesToolStripMenuItem.Name = "showAllVarialbesToolStripMenuItem";
            this.showAllVarialbesToolStripMenuItem.Size = new Size(219, 22);
            this.showAllVarialbesToolStripMenuItem.Text = "Show All Variables...";
            this.showAllVarialbesToolStripMenuItem.Click += new EventHandler(this.showAllVarialbesToolStripMenuItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new Size(216, 6);
            // 
            // showFieldsToolStripMenuItem
            // 
            this.showFieldsToolStripMenuItem.Name = "showFieldsToolStripMenuItem";
            this.showFieldsToolStripMenuItem.Size = new Size(219, 22);
            this.showFieldsToolStripMenuItem.Text = "Show Fields...";
            this.showFieldsToolStripMenuItem.Click += new EventHandler(this.showFieldsToolStripMenuItem_Click);
            // 
            // mnuHelp
            // 
            this.mnuHelp.DropDownItems.AddRange(new ToolStripItem[] {
            this.mnuHelpGC});
            this.mnuHelp.Name = "mnuHelp";
            this.mnuHelp.Size = new Size(44, 20);
            this.mnuHelp.Text = "Help";
            // 
            // mnuHelpGC
            // 
            this.mnuHelpGC.Name = "mnuHelpGC";
            this.mnuHelpGC.Size = new Size(90, 22);
            this.mnuHelpGC.Text = "GC";
            this.mnuHelpGC.Click += new EventHandler(this.mnuHelpGC_Click);
            // 
            // chkAutoLog
            // 
            this.chkAutoLog.AutoSize = true;
            this.chkAutoLog.Location = new Point(93, 91);
            this.chkAutoLog.Name = "chkAutoLog";
            this.chkAutoLog.Size = new Size(69, 17);
            this.chkAutoLog.TabIndex = 6;
            this.chkAutoLog.Text = "Auto Log";
            this.chkAutoLog.UseVisualStyleBackColor = true;
            // 
            // lblLocation
            // 
            this.lblLocation.BorderStyle = BorderStyle.FixedSingle;
            this.lblLocation.Location = new Point(9, 41);
            this.lblLocation.Name = "lblLocation";
            this.lblLocation.Size = new Size(72, 21);
            this.lblLocation.TabIndex = 5;
            this.lblLocation.Text = "0 : 0";
            this.lblLocation.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // txtMessage
            // 
            this.txtMessage.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtMessage.Location = new Point(93, 65);
            this.txtMessage.Name = "txtMessage";
            this.txtMessage.Size = new Size(322, 20);
            this.txtMessage.TabIndex = 4;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(94, 50);
            this.label2.Name = "label2";
            this.label2.Size = new Size(53, 13);
            this.label2.TabIndex = 3;
            this.label2.Text = "Message:";
            // 
            // txtResult
            // 
            this.txtResult.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right));
            this.txtResult.Location = new Point(93, 25);
            this.txtResult.Name = "txtResult";
            this.txtResult.Size = new Size(322, 20);
            this.txtResult.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(94, 10);
            this.label1.Name = "label1";
            this.label1.Size = new Size(40, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Result:";
            // 
            // pnlInfo
            // 
            this.pnlInfo.Controls.Add(this.chkAutoLog);
            this.pnlInfo.Controls.Add(this.lblLocation);
            this.pnlInfo.Controls.Add(this.txtMessage);
            this.pnlInfo.Controls.Add(this.label2);
            this.pnlInfo.Controls.Add(this.txtResult);
            this.pnlInfo.Controls.Add(this.label1);
            this.pnlInfo.Controls.Add(this.btnRunScript);
            this.pnlInfo.Dock = DockStyle.Fill;
            this.pnlInfo.Location = new Point(0, 0);
            this.pnlInfo.Name = "pnlInfo";
            this.pnlInfo.Size = new Size(424, 143);
            this.pnlInfo.TabIndex = 0;
            // 
            // btnRunScript
            // 
            this.btnRunScript.Location = new Point(7, 8);
            this.btnRunScript.Name = "btnRunScript";
            this.btnRunScript.Size = new Size(75, 25);
            this.btnRunScript.TabIndex = 0;
            this.btnRunScript.Text = "Run Script";
            this.btnRunScript.UseVisualStyleBackColor = true;
            this.btnRunScript.Click += new EventHandler(this.btnRunScript_Click);
            // 
            // lbLog
            // 
            this.lbLog.Dock = DockStyle.Fill;
            this.lbLog.FormattingEnabled = true;
            this.lbLog.Location = new Point(0, 0);
            this.lbLog.Name = "lbLog";
            this.lbLog.Size = new Size(353, 143);
            this.lbLog.TabIndex = 0;
            this.lbLog.DoubleClick += new EventHandler(this.lbLog_DoubleClick);
            // 
            // scInfo
            // 
            this.scInfo.Dock = DockStyle.Fill;
            this.scInfo.Location = new Point(0, 0);
            this.scInfo.Name = "scInfo";
            // 
            // scInfo.Panel1
            // 
            this.scInfo.Panel1.Controls.Add(this.pnlLog);
            // 
            // scInfo.Panel2
            // 
            this.scInfo.Panel2.Controls.Add(this.pnlInfo);
            this.scInfo.Size = new Size(781, 143);
            this.scInfo.SplitterDistance = 353;
            this.scInfo.TabIndex = 0;
            // 
            // pnlLog
            // 
            this.pnlLog.Controls.Add(this.lbLog);
            this.pnlLog.Dock = DockStyle.Fill;
            this.pnlLog.Location = new Point(0, 0);
            this.pnlLog.Name = "pnlLog";
            this.pnlLog.Size = new Size(353, 143);
            this.pnlLog.TabIndex = 0;
            // 
            // scMain
            // 
            this.scMain.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
            this.scMain.Location = new Point(3, 27);
            this.scMain.Name = "scMain";
            this.scMain.Orientation = Orientation.Horizontal;
            // 
            // scMain.Panel1
            // 
            this.scMain.Panel1.Controls.Add(this.codeEditor);
            // 
            // scMain.Panel2
            // 
            this.scMain.Panel2.Controls.Add(this.scInfo);
            this.scMain.Size = new Size(781, 450);
            this.scMain.SplitterDistance = 303;
            this.scMain.TabIndex = 6;
            // 
            // codeEditor
            // 
            this.codeEditor.Dock = DockStyle.Fill;
            this.codeEditor.Location = new Point(0, 0);
            this.codeEditor.Name = "codeEditor";
            this.codeEditor.Size = new Size(781, 303);
            this.codeEditor.TabIndex = 5;
            this.codeEditor.Text = "radSyntaxEditor1";
            this.codeEditor.KeyUp += new KeyEventHandler(this.codeEditor_KeyUp);
            this.codeEditor.MouseUp += new MouseEventHandler(this.codeEditor_MouseUp);
            // 
            // CtlScriptEditor
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.mnuStrip);
            this.Controls.Add(this.scMain);
            this.Name = "CtlScriptEditor";
            this.Size = new Size(787, 477);
            this.mnuStrip.ResumeLayout(false);
            this.mnuStrip.PerformLayout();
            this.pnlInfo.ResumeLayout(false);
            this.pnlInfo.PerformLayout();
            this.scInfo.Panel1.ResumeLayout(false);
            this.scInfo.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scInfo)).EndInit();
            this.scInfo.ResumeLayout(false);
            this.pnlLog.ResumeLayout(false);
            this.scMain.Panel1.ResumeLayout(false);
            this.scMain.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.scMain)).EndInit();
            this.scMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.codeEditor)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Adds C# colouring and code folding to the editor by registering taggers, and replaces
        /// its input handler with the custom behaviour object kept in the field.
        /// </summary>
        private void SetupSyntaxEditor()
        {
            CSharpTagger tagger = new CSharpTagger(this.codeEditor.SyntaxEditorElement);
            this.codeEditor.TaggersRegistry.RegisterTagger<ClassificationTag>(tagger);

            CSharpFoldingTagger foldingTagger = new CSharpFoldingTagger(this.codeEditor.SyntaxEditorElement);
            this.codeEditor.TaggersRegistry.RegisterTagger<FoldingRegionTag>(foldingTagger);

            this._customSyntaxEditorInputBehavior = new CustomSyntaxEditorInputBehavior(this.codeEditor.SyntaxEditorElement);
            this.codeEditor.InputHandler = this._customSyntaxEditorInputBehavior;

            this.codeEditor.AllowShowFocusCues = true;

            // The same handler runs both when the overload popup appears and whenever it moves, so
            // it is repositioned each time.
            this.codeEditor.SyntaxEditorElement.IntelliPrompts.OverloadListWindow.VisibleChanged += this.OverloadListWindow_VisibleChanged_Move;
            this.codeEditor.SyntaxEditorElement.IntelliPrompts.OverloadListWindow.Move += this.OverloadListWindow_VisibleChanged_Move;

            this.codeEditor.SyntaxEditorElement.IntelliPrompts.CompletionListWindow.Height = 500;
        }

        /// <summary>
        /// Pulls the overload popup back inside the right edge of the screen that holds this
        /// control. The limit is Bounds.Left plus the working-area width. Example: Left 1920 and
        /// width 1920 give a limit of 3840; a popup at Left 3700 with width 300 ends at 4000, so it
        /// moves to 3840 - 300 - 5 = 3535.
        /// </summary>
        private void OverloadListWindow_VisibleChanged_Move(object sender, EventArgs e)
        {
            Telerik.WinControls.UI.ShapedForm form = sender as Telerik.WinControls.UI.ShapedForm;

            Screen thisScreen = Screen.FromControl(this);
            Rectangle area = thisScreen.WorkingArea;


            if ((form.Left + form.Width) > (thisScreen.Bounds.Left + area.Width))
            {
                form.Left = ((thisScreen.Bounds.Left + area.Width) - form.Width)-5;
            }

        }

        private string GetAutoCompleteString(string[] items)
        {
            StringBuilder sb = new StringBuilder();
            string sep = "";
            foreach (string currentString in items)
            {
                sb.Append(sep + currentString);
                sep = "~";
            }
            return sb.ToString();
        }

        #endregion

        /// <summary>
        /// Until this is called, the connect menu item stays hidden and its handler cannot be
        /// reached.
        /// </summary>
        public void SetConnectToProject(Func<bool> connectToProject)
        {
            this._ConnectToProject = connectToProject;
            this.mnuFileConnectToProject.Visible = true;
        }

        /// <summary>
        /// Enables the run button and the load item once a context exists, since both need it.
        /// </summary>
        public void SetObjects(IRulesetContext rulesetContext) {
            _rulesetContext = rulesetContext;
            this.btnRunScript.Enabled = true;
            this.mnuProjParamLoadScript.Enabled = true;
        }

        /// <summary>
        /// Ctrl+wheel zooms the log by exactly one point per event, whatever the delta size.
        /// Shrinking is refused once the size is under 5: from 5, one notch down gives 4, and
        /// further notches down do nothing.
        /// </summary>
        private void lbLog_MouseWheel(object sender, MouseEventArgs e)
        {
            bool isCtrlKeyDown = ((Control.ModifierKeys & Keys.Control) == Keys.Control);
            if (isCtrlKeyDown)
            {
                int wheelDelta = e.Delta > 0 ? 1 : -1;
                if (wheelDelta < 0 && lbLog.Font.Size < 5)
                {
                    return;
                }

                this.lbLog.Font = new Font(lbLog.Font.Name, lbLog.Font.SizeInPoints + wheelDelta, this.lbLog.Font.Style);
            }
        }

        /// <summary>
        /// Only this method persists the editor state; the host has to call it before closing or
        /// the changes are lost.
        /// </summary>
        public void SaveState()
        {
            Properties.Settings.Default.DebugScript = this.codeEditor.Document.CurrentSnapshot.GetText();
            Properties.Settings.Default.AutoLog = this.chkAutoLog.Checked;
            Properties.Settings.Default.ScaleFactor = this.codeEditor.ScaleFactor;
            Properties.Settings.Default.LogFontSize = this.lbLog.Font.SizeInPoints;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Registered as the script's log delegate on every run, so script log calls appear in the
        /// list with a "LOG: " prefix.
        /// </summary>
        public void AddLog(string data)
        {
            lbLog.Items.Add("LOG: " + data);
        }

        #region Event Handlers

        private void btnRunScript_Click(object sender, EventArgs e)
        {
            this.Cursor = Cursors.WaitCursor;

            txtResult.Text = "";
            // The log is cleared at the start of each run, so the audited Logs text covers only
            // this run.
            lbLog.Items.Clear();
            // A fresh globals object per run, so no state carries over between runs; the auto-log
            // flag is read at click time.
            AP_Global globals = new AP_Global((IALMSystemSupport)this._rulesetContext.SystemSupport, this.chkAutoLog.Checked);
            globals.AP_Helper.RegisterLogDelegate(this.AddLog);
            // Adds the dynamic-binding assemblies and the core extensions assembly so scripts can
            // use dynamic, ExpandoObject and those extension methods. Debug information is emitted
            // for the compiled script.
            ScriptOptions options = ScriptOptions.Default.WithEmitDebugInformation(true).AddReferences(
                Assembly.GetAssembly(typeof(System.Dynamic.DynamicObject)), 
                Assembly.GetAssembly(typeof(Microsoft.CSharp.RuntimeBinder.CSharpArgumentInfo)), 
                Assembly.GetAssembly(typeof(System.Dynamic.ExpandoObject)), 
                Assembly.GetAssembly(typeof(Telsatra.AgiliProve.Core.API.Extensions.StringExtensions)));
            string code = codeEditor.Document.CurrentSnapshot.GetText();
            // Passing typeof(AP_Global) lets script code use the members of the globals instance
            // given to RunAsync directly, without a prefix.
            Script<object> script = CSharpScript.Create(
                code,
                options,
                typeof(AP_Global));

            // Only error-severity diagnostics stop the run. When any error exists, every
            // diagnostic including warnings is logged, and the method returns before the audit
            // step.
            var diag = script.Compile();
            if (diag.Any(d => d.Severity == DiagnosticSeverity.Error))
            {
                foreach (var d in diag)
                {
                    lbLog.Items.Add(d.ToString());
                }

                this.Cursor = Cursors.Default;
                return;
            }

            try
            {
                // Blocking on Result keeps the run on the UI thread until the script finishes. A
                // failure therefore surfaces as a wrapped exception, which is why the catch walks
                // the inner chain.
                ScriptState<object> resultValue = script.RunAsync(globals).Result;
                if (resultValue.ReturnValue == null)
                {
                    txtResult.Text = "<NULL>";
                }
                else
                {
                    txtResult.Text = resultValue.ReturnValue.ToString();
                }

                txtMessage.Text = globals.AP_Helper.ReturnMessage;
            }
            catch (Exception ex)
            {
                // The exception objects themselves are added rather than their text, so a
                // double-click can show the message and stack trace.
                int exNo = lbLog.Items.Add(ex);
                Exception exCurrent = ex.InnerException;
                while (exCurrent != null)
                {
                    lbLog.Items.Add(exCurrent);
                    exCurrent = exCurrent.InnerException;
                }
            }

            // The audit runs after both successful and failed executions. It records the script
            // text, the shown result, every log line and the selected entity ids.
            Dictionary<string, string> extraInfo = new Dictionary<string, string>();
            extraInfo.Add("Script", this.codeEditor.Document.CurrentSnapshot.GetText());
            extraInfo.Add("Result", this.txtResult.Text);
            StringBuilder sbLogs = new StringBuilder();
            foreach (var log in this.lbLog.Items)
            {
                sbLogs.AppendLine(log.ToString());
            }
            extraInfo.Add("Logs", sbLogs.ToString());
            StringBuilder sbInfo = new StringBuilder();
            // An entity type with nothing selected contributes an empty id after its label.
            sbInfo.AppendLine("Requirment: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Req")));
            sbInfo.AppendLine("Resource: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Resource")));
            sbInfo.AppendLine("Component: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Component")));
            sbInfo.AppendLine("Test: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Test")));
            sbInfo.AppendLine("TestSet: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("TestSet")));
            sbInfo.AppendLine("Run: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Run")));
            sbInfo.AppendLine("Defect: " + GetEntityId(this._rulesetContext.SystemSupport.GetSystemEntitySupport("Defect")));
            extraInfo.Add("Entities", sbInfo.ToString());
            ((IAlmContext)_rulesetContext.SystemSupport).AuditRunScript(extraInfo);

            this.Cursor = Cursors.Default;
        }

        private string GetEntityId(ISystemEntitySupport es) {
            if (es.IsEntitySelected()) {
                return es.Id;
            }

            return "";
        }

        /// <summary>
        /// Exceptions show their message and stack trace; any other entry shows its ToString text.
        /// </summary>
        private void lbLog_DoubleClick(object sender, EventArgs e)
        {
            if (lbLog.SelectedItem is Exception)
            {
                Exception ex = (Exception)(this.lbLog.SelectedItem);
                MessageBox.Show(ex.Message + "\r\n\r\n" + ex.StackTrace, "Exception Details");
            }
            else if (this.lbLog.SelectedItem != null)
            {
                MessageBox.Show(this.lbLog.SelectedItem.ToString());
            }
        }

        /// <summary>
        /// Requires a connected project. After the dialog closes, the lookup mode is kept whatever
        /// the dialog result.
        /// </summary>
        private void mnuProjParamLoadScript_Click(object sender, EventArgs e)
        {
            if (!((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.IsProjectConnected())
            {
                MessageBox.Show(this, "Can't load from Project Parameters if not connected to project.", "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            this.Cursor = Cursors.WaitCursor;

            Point formLocation = Cursor.Position;
            FrmLoadProjParam frm = new FrmLoadProjParam(this._rulesetContext, this._byVarName);
            frm.Location = formLocation;
            DialogResult result = frm.ShowDialog();
            this._byVarName = frm.ByVarName;
            // Only a non-empty script replaces the editor document and records its source
            // variable, so an empty result leaves the editor untouched.
            if (frm.Script.Length > 0)
            {
                codeEditor.Document = new TextDocument(frm.Script);
                this._lastLoadedVar = frm.FromVar;
            }

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Three checks run in order: project connected, user is an AgiliProve admin, and user is
        /// in the TDAdmin group (tested through the "Req" entity support). Each check after the
        /// wait cursor is set resets the cursor before returning.
        /// </summary>
        private void mnuProjParamSaveScript_Click(object sender, EventArgs e)
        {
            if (!((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.IsProjectConnected())
            {
                MessageBox.Show(this, "Can't save to Project Parameters if not connected to project.", "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }

            this.Cursor = Cursors.WaitCursor;

            if (!_rulesetContext.SystemSupport.IsUserAgiliProveAdmin(((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.UserId)) {
                MessageBox.Show(this, "Can't save to Project Parameters, you are not an AgiliProve Admin.", "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Cursor = Cursors.Default;
                return;
            }

            if (!_rulesetContext.SystemSupport.GetSystemEntitySupport("Req").IsInGroup("TDAdmin")) {
                MessageBox.Show(this, "Can't save to Project Parameters, you are not an ALM TDAdmin user.", 
                    "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                this.Cursor = Cursors.Default;
                return;
            }

            Point formLocation = Cursor.Position;
            // The dialog receives the current editor text and the last loaded variable name, so a
            // loaded script can be saved back to the same variable.
            FrmSaveProjParam frm = new FrmSaveProjParam(this._rulesetContext, this._byVarName, this.codeEditor.Document.CurrentSnapshot.GetText(), this._lastLoadedVar);
            frm.Location = formLocation;
            DialogResult result = frm.ShowDialog();

            this.Cursor = Cursors.Default;
        }

        private void mnuFileConnectToProject_Click(object sender, EventArgs e)
        {
            this._ConnectToProject.Invoke();
        }


        /// <summary>
        /// Same connection check as loading, then opens the variable list for the current context.
        /// </summary>
        private void showAllVarialbesToolStripMenuItem_Click(object sender, EventArgs e)
        {

            if (!((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.IsProjectConnected())
            {
                MessageBox.Show(this, "Can't load from Project Parameters if not connected to project.", "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            this.Cursor = Cursors.WaitCursor;

            Point formLocation = Cursor.Position;
            FrmShowVariables frm = new FrmShowVariables(this._rulesetContext);
            frm.Location = formLocation;
            DialogResult result = frm.ShowDialog();

            this.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Same connection check, then opens the field list for the current context.
        /// </summary>
        private void showFieldsToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (!((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper.IsProjectConnected())
            {
                MessageBox.Show(this, "Can't load from Project Parameters if not connected to project.", "Invalid Operation", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                return;
            }
            this.Cursor = Cursors.WaitCursor;

            Point formLocation = Cursor.Position;
            FrmShowFields frm = new FrmShowFields(_rulesetContext);
            frm.Location = formLocation;
            DialogResult result = frm.ShowDialog();

            this.Cursor = Cursors.Default;
        }

        #endregion

        private void codeEditor_KeyUp(object sender, KeyEventArgs e)
        {
            UpdateCursorLoc();
        }

        private void UpdateCursorLoc()
        {
            var cp = codeEditor.SyntaxEditorElement.CaretPosition;
            this.lblLocation.Text = string.Format("{0} : {1}", cp.LineNumber + 1, cp.ColumnNumber + 1);
        }

        private void codeEditor_MouseUp(object sender, MouseEventArgs e)
        {
            UpdateCursorLoc();
        }

        /// <summary>
        /// Writes every project parameter whose raw value, read without running any script, starts
        /// with the script marker. Values without the marker are skipped.
        /// </summary>
        private void mnuExportAllScripts_Click(object sender, EventArgs e)
        {
            this.sfd.Title = "Export All Scripts...";
            this.sfd.Filter = "Test Files (*.txt)|*.txt|All Files (*.*)|*.*";
            var sfdResult = this.sfd.ShowDialog();

            if (sfdResult == DialogResult.OK)
            {
                TextWriter tw = File.CreateText(this.sfd.FileName);
                var exportList = _rulesetContext.projectParamList.ParamList;
                foreach (var item in exportList)
                {
                    var scriptCheckValue = _rulesetContext.GetVariableNoScriptRun(item.VarName);
                    if (scriptCheckValue.StartsWith("~~SCRIPT~~"))
                    {
                        // Each exported script is framed by a line of 80 '@', a "label --
                        // variable" line and 60 '-'. Then comes the text after the marker, closed
                        // by 80 '='.
                        tw.WriteLine("//" + new string('@', 80));
                        tw.WriteLine("// " + item.Label + " -- " + item.VarName);
                        tw.WriteLine("//" + new string('-', 60));
                        tw.WriteLine(scriptCheckValue.GetTextAfter("~~SCRIPT~~"));
                        tw.WriteLine("//" + new string('=', 80));
                    }
                }
                tw.Close();
            }
        }

        /// <summary>
        /// Forces a full garbage collection on demand.
        /// </summary>
        private void mnuHelpGC_Click(object sender, EventArgs e)
        {
            System.GC.Collect();
        }
    }
}

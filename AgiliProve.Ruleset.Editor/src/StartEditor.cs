using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Services;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor
{
    /// <summary>
    /// The editor as the engine starts it (Ctrl+Shift+Z): a window over the ruleset's XML and, for
    /// the ALM entity picked, 001's QC action and approver view panels, which edit the context in
    /// place. Apply loads the XML if it was edited and hands the context back through the update
    /// callback. The Project menu runs 003's EditorHelper commands on the context.
    /// </summary>
    public class StartEditor : IEditor
    {
        private IRulesetContext rulesetContext;
        private IUpdateRulesetContext updateRulesetContext;
        internal Form form;
        private TextBox txtXml;
        private string shownXml;
        private ComboBox cboEntity;
        private TabPage tabQcActions;
        private TabPage tabApproverViews;
        private Label lblStatus;

        public bool startEditor(IRulesetContext oContext)
        {
            rulesetContext = oContext;
            return true;
        }

        public void showEditor(IRulesetContext oContext, IUpdateRulesetContext updateRulesetContext)
        {
            rulesetContext = oContext;
            this.updateRulesetContext = updateRulesetContext;
            if (form == null || form.IsDisposed) CreateForm();
            form.Text = "AgiliProve Ruleset Editor " + updateRulesetContext.Title;
            cboEntity.Items.Clear();
            foreach (string name in new string[] { "Req", "Component", "Resource", "Test", "TestSet", "Run", "Defect" })
                if (oContext.IsRulesetEntity(name)) cboEntity.Items.Add(name);
            ShowViews();
            form.Show();
            form.Activate();
            txtXml.Select(0, 0);
        }

        public void hideEditor()
        {
            if (form != null) form.Hide();
        }

        private void CreateForm()
        {
            form = new Form { Width = 1000, Height = 760, StartPosition = FormStartPosition.CenterScreen };
            txtXml = new TextBox { Name = "txtXml", Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };
            txtXml.ReadOnly = !RulesetEditorConstants.IsEditable;
            TabControl tabs = new TabControl { Dock = DockStyle.Fill };
            tabs.TabPages.Add("XML");
            tabs.TabPages[0].Controls.Add(txtXml);
            tabQcActions = new TabPage("QC Actions");
            tabApproverViews = new TabPage("Approver Views");
            tabs.TabPages.Add(tabQcActions);
            tabs.TabPages.Add(tabApproverViews);
            // The XML shows the panels' edits unless it has edits of its own.
            tabs.SelectedIndexChanged += (s, e) => { if (txtXml.Text == shownXml) txtXml.Text = shownXml = GetXml(rulesetContext); };
            MenuStrip menu = new MenuStrip();
            ToolStripMenuItem mnuProject = new ToolStripMenuItem("Project");
            AddProjectCommand(mnuProject, "Save to Project...", "SaveRulesetToProject");
            AddProjectCommand(mnuProject, "Save to Projects...", "SaveRulesetToMultipleProjects");
            AddProjectCommand(mnuProject, "Load from Project...", "LoadRulesetFromProject");
            AddProjectCommand(mnuProject, "Upload Files...", "UploadFilesToProject");
            AddProjectCommand(mnuProject, "Upload Files to Projects...", "UploadFilesToMultipleProjects");
            menu.Items.Add(mnuProject);
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button btnClose = new Button { Text = "Close", AutoSize = true };
            btnClose.Click += (s, e) => form.Close();
            Button btnApply = new Button { Text = "Apply", AutoSize = true, Enabled = RulesetEditorConstants.IsEditable };
            btnApply.Click += (s, e) => Apply();
            cboEntity = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 120 };
            cboEntity.SelectedIndexChanged += (s, e) => ShowEntityPanels();
            lblStatus = new Label { AutoSize = true, Margin = new Padding(3, 8, 3, 3) };
            bar.Controls.Add(btnClose);
            bar.Controls.Add(btnApply);
            bar.Controls.Add(cboEntity);
            bar.Controls.Add(new Label { Text = "Entity", AutoSize = true, Margin = new Padding(3, 8, 3, 3) });
            bar.Controls.Add(lblStatus);
            form.Controls.Add(tabs);
            form.Controls.Add(bar);
            form.Controls.Add(menu);
        }

        private void AddProjectCommand(ToolStripMenuItem menu, string text, string method)
        {
            menu.DropDownItems.Add(text, null, (s, e) =>
            {
                try
                {
                    object result = Type.GetType("Telsatra.AgiliProve.ALM.API.RulesetEditorSupport.EditorHelper, Telsatra.AgiliProve.ALM", true).GetMethod(method).Invoke(null, new object[] { rulesetContext });
                    lblStatus.Text = text.TrimEnd('.') + ": " + result;
                    ShowViews();
                }
                catch (TargetInvocationException ex)
                {
                    MessageBox.Show(form, ex.InnerException.Message, text.TrimEnd('.'));
                }
            });
        }

        private void ShowViews()
        {
            txtXml.Text = shownXml = GetXml(rulesetContext);
            ShowEntityPanels();
        }

        /// <summary>
        /// 001's panels for the entity picked, from the assembly of the entity's own type.
        /// </summary>
        private void ShowEntityPanels()
        {
            tabQcActions.Controls.Clear();
            tabApproverViews.Controls.Clear();
            if (cboEntity.SelectedItem == null) return;
            string name = (string)cboEntity.SelectedItem;
            IRulesetEntity entity = rulesetContext.GetRulesetEntity(name);
            Assembly alm = entity.GetType().Assembly;
            Type actionNames = alm.GetType("Telsatra.AgiliProve.ALM.API.QcActionNamesConstants");
            actionNames.GetMethod("LoadQcActionNames").Invoke(null, new object[] { rulesetContext });
            dynamic ctlQcActions = Activator.CreateInstance(alm.GetType("Telsatra.AgiliProve.ALM.API.Ruleset.UI.CtlQCActionsEditor"));
            ctlQcActions.reset(((dynamic)entity).QcActions, (dynamic)actionNames.GetField("QCAN_" + (name == "Req" ? "Requirements" : name)).GetValue(null), RulesetEditorConstants.IsDiffEnabled);
            dynamic ctlApproverViews = Activator.CreateInstance(alm.GetType("Telsatra.AgiliProve.ALM.API.Ruleset.UI.CtlApproverViewsEditor"));
            ctlApproverViews.setup(entity, RulesetEditorConstants.IsDiffEnabled);
            ctlQcActions.Dock = ctlApproverViews.Dock = DockStyle.Fill;
            tabQcActions.Controls.Add((Control)ctlQcActions);
            tabApproverViews.Controls.Add((Control)ctlApproverViews);
        }

        private static string GetXml(IRulesetContext ctx)
        {
            StringBuilder sb = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(sb, new XmlWriterSettings { Indent = true, NewLineChars = "\r\n", OmitXmlDeclaration = true }))
            {
                ctx.SaveXML(writer, false);
            }
            return sb.ToString();
        }

        private void Apply()
        {
            try
            {
                if (txtXml.Text != shownXml) rulesetContext.LoadXMLDoc(true, XDocument.Parse(txtXml.Text, LoadOptions.SetLineInfo));
                updateRulesetContext.UpdateRulesetContext(rulesetContext);
                ShowViews();
            }
            catch (Exception ex)
            {
                MessageBox.Show(form, ex.Message, "Couldn't apply the ruleset");
            }
        }
    }

    /// <summary>
    /// Run on its own from the engine folder, the editor opens a ruleset file and writes applied
    /// changes back to it.
    /// </summary>
    internal class Program : IUpdateRulesetContext
    {
        private string path;

        public string Title
        {
            get { return "[ " + Path.GetFileName(path) + " ]"; }
        }

        public void UpdateRulesetContext(IRulesetContext rulesetContext)
        {
            using (XmlWriter writer = XmlWriter.Create(path, new XmlWriterSettings { Indent = true }))
            {
                rulesetContext.SaveXML(writer, false);
            }
        }

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.WriteLine("Usage: AgiliProve.Ruleset.Editor <ruleset.xml>");
                return;
            }
            XDocument doc = XDocument.Load(args[0], LoadOptions.SetLineInfo);
            // As the engine does (TestMessageFilter, OtaHelper.GetRulesetContext): the ALM system,
            // whose ruleset entities are 001's, and 001's and 003's conditions, consequences and
            // verifications.
            List<Assembly> assemblies = new List<Assembly> { Assembly.Load("Telsatra.AgiliProve.ALM.API"), Assembly.Load("Telsatra.AgiliProve.ALM") };
            SystemListService.AddSystem("ALM", "Telsatra.AgiliProve.ALM.API", "Telsatra.AgiliProve.ALM.Web.ALMSystem", "");
            RulesetContext ctx = new RulesetContext(doc.Root.Attribute("systemName").Value, assemblies);
            ctx.LoadXMLDoc(true, doc);
            StartEditor editor = new StartEditor();
            editor.startEditor(ctx);
            editor.showEditor(ctx, new Program { path = args[0] });
            Application.Run(editor.form);
        }
    }
}

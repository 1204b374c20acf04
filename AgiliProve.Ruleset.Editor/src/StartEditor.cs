using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor
{
    /// <summary>
    /// The editor as the engine starts it (Ctrl+Shift+Z): a window over the ruleset's XML. Apply
    /// loads the edited XML into the context and hands the context back through the update
    /// callback.
    /// </summary>
    public class StartEditor : IEditor
    {
        private IRulesetContext rulesetContext;
        private IUpdateRulesetContext updateRulesetContext;
        internal Form form;
        private TextBox txtXml;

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
            txtXml.Text = GetXml(oContext);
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
            txtXml = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9f) };
            txtXml.ReadOnly = !RulesetEditorConstants.IsEditable;
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 36, FlowDirection = FlowDirection.RightToLeft };
            Button btnClose = new Button { Text = "Close", AutoSize = true };
            btnClose.Click += (s, e) => form.Close();
            Button btnApply = new Button { Text = "Apply", AutoSize = true, Enabled = RulesetEditorConstants.IsEditable };
            btnApply.Click += (s, e) => Apply();
            bar.Controls.Add(btnClose);
            bar.Controls.Add(btnApply);
            form.Controls.Add(txtXml);
            form.Controls.Add(bar);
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
                rulesetContext.LoadXMLDoc(true, XDocument.Parse(txtXml.Text, LoadOptions.SetLineInfo));
                updateRulesetContext.UpdateRulesetContext(rulesetContext);
                txtXml.Text = GetXml(rulesetContext);
            }
            catch (Exception ex)
            {
                MessageBox.Show(form, ex.Message, "Couldn't apply the ruleset");
            }
        }
    }

    /// <summary>
    /// Run on its own, the editor opens a ruleset file and writes applied changes back to it.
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
            RulesetContext ctx = new RulesetContext(doc.Root.Attribute("systemName").Value);
            ctx.LoadXMLDoc(true, doc);
            StartEditor editor = new StartEditor();
            editor.startEditor(ctx);
            editor.showEditor(ctx, new Program { path = args[0] });
            Application.Run(editor.form);
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml.Linq;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Ruleset.Editor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RulesetEditor.Tests
{
    /// <summary>
    /// The engine starts the editor over its ruleset context (as TestMessageFilter does on
    /// Ctrl+Shift+Z); an edit applied in the window comes back through the update callback.
    /// </summary>
    public class RulesetEditorTests : IUpdateRulesetContext
    {
        IRulesetContext updated;
        string IUpdateRulesetContext.Title => "[ DOM / PROJ ]";
        void IUpdateRulesetContext.UpdateRulesetContext(IRulesetContext rulesetContext) => updated = rulesetContext;

        const string Ruleset =
            "<system name=\"R\" version=\"1\" systemName=\"ALM\">" +
            "<rulesetEntity name=\"CONTEXT_RULESET_ENTITY\" impl=\"Telsatra.AgiliProve.Core.Ruleset.ContextRulesetEntity\">" +
            "<executableSupport name=\"ContextCanLogin\" userLabel=\"Can Login\"><rules>" +
            "<rule name=\"Admins may log in\" value=\"True\" />" +
            "</rules><verifications /><consequences /></executableSupport></rulesetEntity></system>";

        [Fact]
        public void EditAppliedInTheEditorReturnsThroughTheCallback()
        {
            var ctx = new RulesetContext("ALM");
            ctx.LoadXMLDoc(true, XDocument.Parse(Ruleset));
            IEditor editor = new StartEditor();
            Assert.True(editor.startEditor(ctx));
            editor.showEditor(ctx, this);

            Form form = Application.OpenForms.Cast<Form>().Single(f => f.Text == "AgiliProve Ruleset Editor [ DOM / PROJ ]");
            TextBox xml = (TextBox)form.Controls.Find("txtXml", true).Single();
            Assert.Contains("Admins may log in", xml.Text);
            xml.Text = xml.Text.Replace("Admins may log in", "Testers may log in");
            form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Apply").PerformClick();

            Assert.Same(ctx, updated);
            Assert.Equal("Testers may log in", ctx.ContextEntity.GetExecutableSupport("ContextCanLogin").Rules.Single().Name);
            editor.hideEditor();
            Assert.False(form.Visible);
            form.Close();
        }

        /// <summary>
        /// The ALM entity picked in the editor gets 001's QC action and approver view panels over
        /// the engine's context (built as OtaHelper.GetRulesetContext builds it); a QC action and
        /// an approver view added there come back through Apply, and the XML view shows them.
        /// </summary>
        [Fact]
        public void QcActionAndApproverViewAddedInThePanelsReturnThroughApply()
        {
            var ctx = new RulesetContext("ALM", new List<Assembly> { typeof(RequirementRulesetEntity).Assembly, typeof(ALMConstants).Assembly });
            foreach (IRulesetEntity entity in new IRulesetEntity[] { new RequirementRulesetEntity(ctx), new ComponentRulesetEntity(ctx), new ResourceRulesetEntity(ctx),
                new TestRulesetEntity(ctx), new TestSetRulesetEntity(ctx), new RunRulesetEntity(ctx), new DefectRulesetEntity(ctx) })
                ctx.AddRulesetEntity(entity);
            ctx.LoadXMLDoc(true, XDocument.Parse("<system name=\"R\" version=\"1\" systemName=\"ALM\"><rulesetEntity name=\"Req\" /></system>"));
            new StartEditor().showEditor(ctx, this);
            using (Form form = Application.OpenForms.Cast<Form>().Single(f => f.Text == "AgiliProve Ruleset Editor [ DOM / PROJ ]"))
            {
                FlowLayoutPanel bar = form.Controls.OfType<FlowLayoutPanel>().Single();
                bar.Controls.OfType<ComboBox>().Single().SelectedItem = "Req";

                Click(form, "QC Actions", "btnAddAction");
                Click(form, "Approver Views", "btnAdd");
                bar.Controls.OfType<Button>().Single(b => b.Text == "Apply").PerformClick();

                Assert.Same(ctx, updated);
                var req = (RequirementRulesetEntity)ctx.GetRulesetEntity("Req");
                Assert.Equal("[REPLACE]", req.QcActions.ActionList.Single().Name);
                Assert.Equal("[ApprovalSelection]", req.approverViews.Single().ApprovalSelection);
                string xml = form.Controls.Find("txtXml", true).Single().Text;
                Assert.Contains("qcActionList name=\"[REPLACE]\"", xml);
                Assert.Contains("approvalSelection=\"[ApprovalSelection]\"", xml);
            }
        }

        /// <summary>Clicks a button of a panel, on its tab as a user would.</summary>
        static void Click(Form form, string tab, string button)
        {
            TabControl tabs = form.Controls.OfType<TabControl>().Single();
            tabs.SelectedTab = tabs.TabPages.Cast<TabPage>().Single(p => p.Text == tab);
            ((Button)tabs.SelectedTab.Controls.Find(button, true).Single()).PerformClick();
        }
    }
}

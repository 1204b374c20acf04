using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Ruleset.Editor;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RulesetEditor.Tests
{
    /// <summary>
    /// Job 13: the engine starts the editor over its ruleset context (as TestMessageFilter does on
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
            TextBox xml = form.Controls.OfType<TextBox>().Single();
            Assert.Contains("Admins may log in", xml.Text);
            xml.Text = xml.Text.Replace("Admins may log in", "Testers may log in");
            form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().Single(b => b.Text == "Apply").PerformClick();

            Assert.Same(ctx, updated);
            Assert.Equal("Testers may log in", ctx.ContextEntity.GetExecutableSupport("ContextCanLogin").Rules.Single().Name);
            editor.hideEditor();
            Assert.False(form.Visible);
            form.Close();
        }
    }
}

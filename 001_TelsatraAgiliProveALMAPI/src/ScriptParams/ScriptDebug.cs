/*
 * A form that hosts a script editor control created in code, fills the client area with it and
 * hands it the ruleset context. When the form closes, it asks the editor to save its state.
 */
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;


namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public partial class ScriptDebug : Form
    {
        CtlScriptEditor ucScriptEditor;
        public ScriptDebug(IRulesetContext rulesetContext)
        {
            this.InitializeComponent();
            ucScriptEditor = new CtlScriptEditor();
            ucScriptEditor.Anchor = (AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right);
            ucScriptEditor.Location = new System.Drawing.Point(0, 1);
            ucScriptEditor.Name = "ucScriptEditor";
            // Dock Fill takes over the layout, so the anchor and location set above have no
            // visible effect.
            ucScriptEditor.Dock = DockStyle.Fill;
            ucScriptEditor.TabIndex = 0;
            this.Controls.Add(ucScriptEditor);
            ucScriptEditor.SetObjects(rulesetContext);
        }


        private void ScriptDebug_FormClosing(object sender, FormClosingEventArgs e)
        {
            ucScriptEditor.SaveState();
        }
    }
}

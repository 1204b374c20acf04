using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Lists the design steps of the run's test ("variableName" holds them as JSON DesStepInfo, as
    /// the re-execution check left them). A step can start the re-execution when every step before
    /// it may be skipped; OK writes it as JSON to "SelectedStep", which the create consequence reads.
    /// </summary>
    public class DlgRunRexecutionSelectStart : DlgOkCancel
    {
        private ListView lvSteps = new ListView { View = View.Details, FullRowSelect = true, MultiSelect = false, HideSelection = false };
        private List<DesStepInfo> _steps = new List<DesStepInfo>();

        public DlgRunRexecutionSelectStart() : base("Select Re-Execution Start Step")
        {
            lvSteps.Columns.Add("Order", 60);
            lvSteps.Columns.Add("Step", 250);
            lvSteps.Columns.Add("Type", 80);
            lvSteps.Columns.Add("Can Skip", 70);
            AddContent(lvSteps);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            _steps = JsonConvert.DeserializeObject<List<DesStepInfo>>(parameters["variableName"]) ?? new List<DesStepInfo>();
            foreach (DesStepInfo step in _steps)
            {
                ListViewItem item = lvSteps.Items.Add(step.Order.ToString());
                item.SubItems.Add(step.Name);
                item.SubItems.Add(step.StepType.ToString());
                item.SubItems.Add(step.AllowSkip.ToString());
            }
        }

        protected override bool Accept()
        {
            if (lvSteps.SelectedIndices.Count == 0) return false;
            int index = lvSteps.SelectedIndices[0];
            if (_steps.Take(index).Any(s => !s.AllowSkip))
            {
                MessageBox.Show(this, "The steps before this one can't be skipped.", Text);
                return false;
            }
            _rulesetContext.SetVariable("SelectedStep", JsonConvert.SerializeObject(_steps[index]), RulesetVarType.Local);
            return true;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// The highest risk of the requirements the test covers: each requirement's
    /// "reqTotalRiskField" value ranked by its place in the risk configuration's Calc2Values
    /// (first is highest). OK, or at once when "showUi" is not True, writes it to the variable
    /// named by "highestRiskVariable"; "N/A" when no requirement is covered.
    /// </summary>
    public class DlgTestPlanRiskFromReqs : DlgOkCancel
    {
        private ListView lvReqs = new ListView { View = View.Details, FullRowSelect = true };
        private string _highestRisk = "";

        public DlgTestPlanRiskFromReqs() : base("Test Risk from Covered Requirements")
        {
            lvReqs.Columns.Add("Req Id", 80);
            lvReqs.Columns.Add("Risk", 150);
            AddContent(lvReqs);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            List<string> riskValues = JsonConvert.DeserializeObject<RiskConfig>(parameters["riskConfiguration"]).Calc2Values;
            string riskField = parameters["reqTotalRiskField"];
            ITestSystemEntitySupport testSupport = (ITestSystemEntitySupport)_rulesetContext.GetRulesetEntity("Test").SystemEntitySupport;
            Dictionary<string, Dictionary<string, string>> reqs = testSupport.GetCoveredRequirementFields(new List<string> { riskField });
            int highest = riskValues.Count;
            foreach (KeyValuePair<string, Dictionary<string, string>> req in reqs)
            {
                lvReqs.Items.Add(req.Key).SubItems.Add(req.Value[riskField]);
                int rank = riskValues.IndexOf(req.Value[riskField]);
                if (rank >= 0 && rank < highest) highest = rank;
            }
            _highestRisk = reqs.Count == 0 ? "N/A" : highest < riskValues.Count ? riskValues[highest] : "";
            Text += " : " + _highestRisk;
        }

        protected override bool Accept()
        {
            _rulesetContext.SetVariable(_parameters["highestRiskVariable"], _highestRisk, RulesetVarType.Local);
            return true;
        }

        protected override CustomDialogResult ShowCustomUI()
        {
            if (bool.TryParse(_parameters["showUi"], out bool showUi) && showUi) return base.ShowCustomUI();
            Accept();
            return CustomDialogResult.Success;
        }
    }
}

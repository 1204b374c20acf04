using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Newtonsoft.Json;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// Shows the tests that call the selected test ("callingTests", JSON CallingTest list), with
    /// the requirements each lacks when "showMissingReqCoverage" is True. With
    /// "allowCopyReqCoverage" True the calling tests can be checked, and OK copies the selected
    /// test's requirement coverage to them.
    /// </summary>
    public class DlgShowCallingTests : DlgOkCancel
    {
        private Label lblTest = new Label { Dock = DockStyle.Top, Height = 40 };
        private ListView lvTests = new ListView { View = View.Details, FullRowSelect = true };
        private List<CallingTest> _callingTests = null;

        public DlgShowCallingTests() : base("Calling Tests")
        {
            lvTests.Columns.Add("Test Id", 70);
            lvTests.Columns.Add("Test Name", 200);
            lvTests.Columns.Add("Approval Status", 100);
            Panel pnl = new Panel();
            pnl.Controls.Add(lvTests);
            pnl.Controls.Add(lblTest);
            lvTests.Dock = DockStyle.Fill;
            lvTests.BringToFront();
            AddContent(pnl);
        }

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            lblTest.Text = $"Test {parameters["testId"]} : {parameters["testName"]}\r\nCovers: {parameters["coveringReqs"]}";
            bool showMissing = bool.Parse(parameters["showMissingReqCoverage"]);
            if (showMissing) lvTests.Columns.Add("Missing Req Coverage", 250);
            lvTests.CheckBoxes = bool.Parse(parameters["allowCopyReqCoverage"]);
            _callingTests = JsonConvert.DeserializeObject<List<CallingTest>>(parameters["callingTests"]);
            foreach (CallingTest test in _callingTests)
            {
                ListViewItem item = lvTests.Items.Add(test.TestId);
                item.SubItems.Add(test.TestName);
                item.SubItems.Add(test.ApprovalStatus);
                if (showMissing) item.SubItems.Add(string.Join(", ", test.NeededReqCoverage.Select(r => r.Key + " : " + r.Value)));
                item.Tag = test;
            }
        }

        protected override bool Accept()
        {
            ITestSystemEntitySupport testSupport = (ITestSystemEntitySupport)_rulesetContext.GetRulesetEntity("Test").SystemEntitySupport;
            foreach (ListViewItem item in lvTests.Items)
            {
                CallingTest test = (CallingTest)item.Tag;
                if (item.Checked && test.NeededReqCoverage.Count > 0)
                    testSupport.CopyReqCoverage(_parameters["testId"], test.TestId, true);
            }
            return true;
        }
    }
}

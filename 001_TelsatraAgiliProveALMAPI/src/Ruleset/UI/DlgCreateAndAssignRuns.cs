/*
 * Builds a dialog that lists the manual test instances of the selected test set, or of every test
 * set under the selected test lab folder, lets the user assign a user to each row and reorder
 * rows, then creates one run per assigned row. Setup must run first: it reads the field names from
 * the parameters and binds the test set and run data objects that the other methods share.
 * ShowDialog stashes the state of both data objects before collecting and restores it after the
 * dialog closes. Creating runs follows the current row order, can chain runs as prerequisites and
 * mails each assignee one summary.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;
using Telsatra.AgiliProve.ALM.Data;
using System.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    public partial class DlgCreateAndAssignRuns : Form, ICustomUI
    {
        private TestSetSystemEntitySupport  _testSetSystemEntitySupport =  null;
        private RunSystemEntitySupport      _runSystemEntitySupport     = null;
        private IAlmHelper _almHelper = null;
        private IAlmTestSetData _tsData = null;
        private IAlmRunData _runData = null;
        /// <summary>
        /// Rebuilt on every ShowDialog call; each list row's Tag holds one of these objects, so
        /// assignments made in the list change them directly.
        /// </summary>
        private List<TSTestInfo> _tsTests = null;
        private List<AlmUserInfo> _users = null;
        private Dictionary<string, string> _parameters = null;
        private string _testApprStatusFld;
        private string _runApprStatusFld;
        private string _runPreReqIdFld;
        private bool _bSupportPreReqId = true;

        public DlgCreateAndAssignRuns() {
            InitializeComponent();
        }

        /// <summary>
        /// Each of the four keys must be present, or the dictionary indexer throws
        /// KeyNotFoundException.
        /// </summary>
        public void Setup(object otaTDConn,
                    IRulesetContext rulesetContext,
                    string almModule,  Dictionary<string, string> parameters) {
            _parameters = parameters;
            _testApprStatusFld = _parameters["testApprovalStatusFields"];
            _runApprStatusFld = _parameters["runApprovalStatusFields"];
            _runPreReqIdFld = _parameters["runPreReqIdFields"];
            string supportPreReqId = _parameters["supportPreReqId"];
            // Only an exact, case-sensitive "Y" enables prerequisite support; "y" or "Yes" turns
            // it off.
            if (supportPreReqId.Equals("Y"))
                _bSupportPreReqId = true;
            else
                _bSupportPreReqId = false;

            // The casts throw InvalidCastException if the returned entity support is of another
            // type.
            _testSetSystemEntitySupport = (TestSetSystemEntitySupport)rulesetContext.SystemSupport.GetSystemEntitySupport("TestSet");
            _almHelper = _testSetSystemEntitySupport.ALMSystemSupport.AlmHelper;
            _tsData = _almHelper.AlmTestSetData;
            _runData = _almHelper.AlmRunData;
            _runSystemEntitySupport = (RunSystemEntitySupport)rulesetContext.SystemSupport.GetSystemEntitySupport("Run");
        }

        CustomDialogResult ICustomUI.ShowDialog()    {

            // Collecting calls AlmSetup on the test set data and creating runs calls it on the run
            // data, so the earlier state is stashed here and restored once the dialog closes.
            _tsData.StashState();
            _runData.StashState();

            bool bFolder = _tsData.IsFolder();
            bool bEntitySelected = _tsData.IsEntitySelected();
            bool bTestSetSelected = _tsData.IsTestSetSelected();
            _tsTests = new List<TSTestInfo>();
            // A selected test set takes precedence over a folder; if neither holds, the list stays
            // empty.
            if (bTestSetSelected)
            {
                CollectTestSet(_tsData.Id); 
            }
            else if (bFolder)
            {
                string s = _tsData.GetEntityId("TestLabFolder");
                CollectTestSetFolder(s);
            }

            _users = _almHelper.GetProjectUsers();
            foreach (AlmUserInfo user in _users)
            {
                cboUserList.Items.Add(user.UserId);
            }

            foreach (TSTestInfo test in _tsTests)
            {
                ListViewItem newItem = new ListViewItem(test.AssignNewRun);
                newItem.SubItems.Add(test.TestSetName);
                newItem.SubItems.Add(test.Name);
                newItem.SubItems.Add(test.Type);
                newItem.SubItems.Add(test.Test_ApprStatus);
                newItem.SubItems.Add(test.ExecStatus);
                newItem.Tag = test;
                lvTsTests.Items.Add(newItem);
            }

            // With prerequisites off, the list grows down to the bottom of the hidden Up button:
            // 396 + 23 - 12 = 407 pixels with the designer layout, instead of 382.
            if (!_bSupportPreReqId)
            {
                this.btnUp.Visible = false;
                this.btnDown.Visible = false;
                this.chkNewRunsSequential.Visible = false;
                lvTsTests.Height = btnUp.Top + btnUp.Height - lvTsTests.Top;

            }

            // Stays Cancel if ShowDialog throws, so the caller then gets Failure after the stash
            // is restored.
            DialogResult dlgRes = DialogResult.Cancel;
            try
            {
                dlgRes = this.ShowDialog();
            }
            catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

            _tsData.RecoverStash();
            _runData.RecoverStash();

            // Only the Create Runs button sets OK, so Cancel or closing the window yields Failure.
            if (dlgRes == DialogResult.OK)
            {
                return CustomDialogResult.Success;
            }

            return CustomDialogResult.Failure;
        }

        /// <summary>
        /// Collects the folder's own test sets first, ordered by name, then walks each subfolder in
        /// name order, depth first. With sets B and A and subfolder F holding set C, the order is
        /// A, B, C.
        /// </summary>
        private void CollectTestSetFolder(string testSetFolderId)
        {
            ITestSetTreeItems tstreenItms = _tsData.GetTestLabChildren(Int64.Parse(testSetFolderId));
            foreach (ITestSetItem tsi in tstreenItms.TestSetItems.OrderBy(o => o.Name).ToList())
            {
                CollectTestSet(tsi.Id.ToString());
            }
            foreach (ITestLabFolderItem tlfi in tstreenItms.TestLabFolderItems.OrderBy(o => o.Name).ToList())
            {
                CollectTestLabFolderItem(tlfi);
            }
        }

        private void CollectTestLabFolderItem(ITestLabFolderItem testLabFolderParent)
        {
            // Applies the same order as the top folder: sets first, then subfolders recursively;
            // Int64.Parse throws if the id text is not numeric.
            ITestSetTreeItems tstreenItms = _tsData.GetTestLabChildren(Int64.Parse(testLabFolderParent.Id.ToString()));
            foreach (ITestSetItem tsi in tstreenItms.TestSetItems.OrderBy(o => o.Name).ToList())
            {
                CollectTestSet(tsi.Id.ToString());
            }
            foreach (ITestLabFolderItem tlfi in tstreenItms.TestLabFolderItems.OrderBy(o => o.Name).ToList())
            {
                CollectTestLabFolderItem(tlfi);
            }
        }

        private void CollectTestSet(string testSetId)
        {
            // Points the shared test set data at this set, so GetTSTestFields reads its test
            // instances.
            _tsData.AlmSetup(testSetId);

            List<String> fields = new List<String>
                {
                   "CY_CYCLE",
                   "TC_TESTCYCL_ID",
                   "TC_TEST_INSTANCE",
                   "TS_NAME" ,
                   "TC_SUBTYPE_ID",
                    _testApprStatusFld,
                    "TC_STATUS",
                    "TC_TESTER_NAME"
                };

            // The result is keyed by test instance id; reading a field that the result lacks
            // throws KeyNotFoundException.
            Dictionary<string, Dictionary<string, string>> tsTestFields = _tsData.GetTSTestFields(fields);

 
            foreach (KeyValuePair<string, Dictionary<string, string>> tsTest in tsTestFields)
            {
                string subTypeId = Core.API.Extensions.StringExtensions.GetTextAfterLast(tsTest.Value["TC_SUBTYPE_ID"], ".");
                // Keeps only instances whose subtype, after the last ".", is "Manual" in any
                // letter case; all others are skipped.
                if (subTypeId.Equals("Manual", StringComparison.OrdinalIgnoreCase))
                {
                    // AssignNewRun stays null here, so each row first shows an empty Assigned To
                    // column; Name "[1] Login" comes from instance 1 of test "Login".
                    TSTestInfo tsTestInfo = new TSTestInfo
                    {
                        Id = tsTest.Key,
                        TestSetName = tsTest.Value["CY_CYCLE"],
                        Name = "[" + tsTest.Value["TC_TEST_INSTANCE"] + "] " + tsTest.Value["TS_NAME"],
                        Type = subTypeId,
                        Test_ApprStatus = tsTest.Value[_testApprStatusFld],
                        ExecStatus = tsTest.Value["TC_STATUS"],
                        Tester = tsTest.Value["TC_TESTER_NAME"],
                    };
                    _tsTests.Add(tsTestInfo);
                }
            }

        }

        private void btnUpdateAssignedTo_Click(object sender, EventArgs e)
        {
            // Writes the combo box text into both the row's first column and its Tag object, which
            // is what btnCreateRuns_Click reads.
            foreach(ListViewItem item in lvTsTests.SelectedItems)
            {
                TSTestInfo tsi = item.Tag as TSTestInfo;
                tsi.AssignNewRun = cboUserList.Text;
                item.Text = cboUserList.Text;
            }
        }

        private void cboUserList_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }
        /// <summary>
        /// The combo box and list events all call this; the button is enabled only with a user
        /// selected and at least one row selected.
        /// </summary>
        private void UpdateButtons()
        {
            if ((cboUserList.SelectedIndex >= 0) && (lvTsTests.SelectedItems.Count > 0) )
            {
                btnUpdateAssignedTo.Enabled = true;
            }
            else
            {
                btnUpdateAssignedTo.Enabled = false;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        private void btnCreateRuns_Click(Object sender, EventArgs e)
        {

            string prereqId = null;
            lblStatus.Visible = true;
            Dictionary<string, List<string> > mails = new Dictionary<string, List<string>>();
            bool sendMail = chkSendEmail.Checked;
            string message = "";
            if (sendMail)
            {
                // Placeholders: {0} is the assignee, {1} the new run id, used twice, and {2} the
                // run name; the link is built from the URL text after "//", the domain and the
                // project.
                message = "You were assigned: " +
                    "<a href=\"testdirector:" + _almHelper.AlmUrl.GetTextAfter("//") + "," + _almHelper.DomainName + "," + _almHelper.ProjectName + ",{0};" +
                    "run:{1}\">Run ID : {1}</a>  {2}<br />";
            }

            // Walks rows in their current list order, so Up and Down decide the creation order and
            // the prerequisite chain.
            foreach (ListViewItem item in lvTsTests.Items)
            {
                TSTestInfo tsi = item.Tag as TSTestInfo;
                if (!string.IsNullOrWhiteSpace(tsi.AssignNewRun))
                {
                    // Creates the run, points the shared run data at it and calls New on the run
                    // support before the assignee and status fields are set and posted.
                    string runId = _tsData.CreateRunForTSTest(tsi.Id);
                    _runData.AlmSetup(runId);
                    _runData.RulesetContext.SetVariable("IsDraftRun", "N", RulesetVarType.Local);
                    _runSystemEntitySupport.New("Run");
                    _runData.SetFieldValue("RN_TESTER_NAME", tsi.AssignNewRun);
                    _runData.SetFieldValue(_runApprStatusFld, "Assigned");
                    _runData.SetFieldValue("RN_STATUS", "Not Completed");
                    _runData.RulesetContext.GetVariable("RUN_CREATE_ASSIGN_RUN");
                    _runData.Post("Run", true);
                    lblStatus.Text = tsi.TestSetName + " : " + tsi.Name;
                    if (sendMail)
                    {
                         if (!mails.ContainsKey(tsi.AssignNewRun))
                        {
                            mails.Add(tsi.AssignNewRun, new List<string>());
                        }
                         mails[tsi.AssignNewRun].Add(string.Format(message, tsi.AssignNewRun, _runData.Id, _runData.Name));
                    }
                    // Each created run after the first gets the previous created run's id as
                    // prerequisite and is posted again: with runs A, B, C, B points to A and C to
                    // B. Rows without an assignee are skipped and do not break the chain.
                    if (chkNewRunsSequential.Checked)
                    {
                        if (!string.IsNullOrEmpty(prereqId))
                        {
                            _runData.SetFieldValue(_runPreReqIdFld, prereqId);
                            _runData.Post("Run", true);
                        }
                        prereqId = _runData.Id;
                    }
                    // Forces the label to repaint while this loop runs on the UI thread without
                    // handling other messages.
                    lblStatus.Refresh();
                }
            }
            if (sendMail)
            {
                // Sends one mail per assignee, joining that user's lines with CRLF; the sender is
                // the current user.
                foreach (string user in mails.Keys)
                {
                    _almHelper.SendFramedMail(user, _almHelper.UserId, "Runs Assigned", string.Join("\r\n",mails[user]));
                }
            }
            this.DialogResult = DialogResult.OK;
            this.Close();
        }

        private void lvTsTests_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void cboUserList_Leave(object sender, EventArgs e)
        {
            UpdateButtons();
        }

        private void btnUp_Click(object sender, EventArgs e)
        {
            // MoveUp will not pass a selected neighbour, so selected rows keep their relative
            // order and a selected block at the top stays put.
            foreach (int index in lvTsTests.SelectedIndices)
            {
                ListViewItem item = lvTsTests.Items[index];
                MoveUp(item);
            }
        }

        private void btnDown_Click(object sender, EventArgs e)
        {
            // Goes from the last selected row upwards so that lower rows move first and make room
            // for those above them.
            for (int i = lvTsTests.SelectedItems.Count - 1; i >= 0; i--)
            {
                ListViewItem item = lvTsTests.SelectedItems[i];
                MoveDown(item);
            }
       }

        /// <summary>
        /// Does nothing at the first row or when the row above is selected; otherwise it removes
        /// the item and reinserts it one place higher.
        /// </summary>
        private void MoveUp(ListViewItem lvi)
        {
            var index = lvi.Index;
            if (index > 0)
                if (!lvTsTests.Items[index - 1].Selected)
                {
                    lvTsTests.Items.RemoveAt(index);
                    lvTsTests.Items.Insert(index - 1, lvi);
                }
        }

        /// <summary>
        /// Mirrors MoveUp: does nothing at the last row or when the row below is selected.
        /// </summary>
        private void MoveDown(ListViewItem lvi)
        {
            var index = lvi.Index;
            if (index < lvTsTests.Items.Count - 1)
                if (!lvTsTests.Items[index + 1].Selected)
                {
                    lvTsTests.Items.RemoveAt(index);
                    lvTsTests.Items.Insert(index + 1, lvi);
                }
        }

    }

    /// <summary>
    /// Holds one manual test instance as one list row; AssignNewRun is null or blank until a user
    /// is assigned, and only such assigned rows get a run.
    /// </summary>
    class TSTestInfo
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string TestSetName { get; set; }
        public string Type { get; set; }
        public string ExecStatus { get; set; }
        public string Test_ApprStatus{ get; set; }
        public string Tester { get; set; }
        public string AssignNewRun { get; set; } = null;
    }
}

/*
 * Shows a modal, read-only view of one test's fields. Show passes the connection, ruleset context
 * and helper to the field panel, stashes the helper's test data, and loads the given test. It then
 * adds each requested field found in the schema and blocks in ShowDialog. After the dialog closes,
 * it recovers the stash and disposes the form.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    public partial class DlgTestInfo : Form
    {
        IAlmHelper _almHelper;

        public DlgTestInfo()
        {
            InitializeComponent();
        }

        public void Show(TDConnection otaTDConn, IRulesetContext rulesetContext, List<string> testFields,
                            string testId, List<IALMSchemaField> testSchema)
        {
            pnlFields._otaTDConn = otaTDConn;
            pnlFields._rulesetContext = rulesetContext;
            pnlFields._entityType = "Test";
            _almHelper = ((IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;
            pnlFields._almHelper = _almHelper;

            // setup test
            _almHelper.AlmTestData.StashState();
            // The test is loaded only after StashState, so the test data held before this call can
            // be brought back by RecoverStash once the dialog closes.
            _almHelper.AlmTestData.AlmSetup(testId, false);
            pnlFields._systemEntitySupport = rulesetContext.SystemSupport.GetSystemEntitySupport("Test");
            pnlFields._abstractALMRulesetEntity = (IAlmRulesetEntity)rulesetContext.GetRulesetEntity("Test");
            pnlFields._readOnly = true;

            foreach (string runField in testFields)
            {
                // Matching on ALMFldName is exact and case-sensitive. Names with no schema entry
                // are skipped without error, and a repeated name in testFields calls AddField
                // again.
                IALMSchemaField testField = testSchema.FirstOrDefault(o => o.ALMFldName.Equals(runField));
                if (testField != null)
                {
                    pnlFields.AddField(testField);
                }
            }
            pnlFields.AutoUpdateSplitter();
            ShowDialog(null);

            // restore
            _almHelper.AlmTestData.RecoverStash();
            // The form disposes itself here, so each Show call needs a new DlgTestInfo.
            Dispose(true);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}

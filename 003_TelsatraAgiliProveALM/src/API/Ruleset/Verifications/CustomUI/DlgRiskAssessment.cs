/*
 * Drives a modal risk-assessment form. Setup reads a JSON RiskConfig and a parameter dictionary,
 * fills three drop-downs and the labels, and preloads the current values. Every change to a
 * drop-down or the comment box reruns CalcValues, which derives two calculated values from lookup
 * tables and decides whether a comment is required. When asked to, it also enables Save only for a
 * complete assessment. Save writes the chosen and derived values to the entity fields named in the
 * parameters, with check-out and check-in when version control is on. Setup must run before the
 * form is shown, since every handler depends on the state it sets.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;



namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    public partial class DlgRiskAssessment : Form, Core.API.Interfaces.UI.ICustomUI
    {
        private IRulesetContext _rulesetContext = null;
        private Mercury.TD.Client.Ota.QC9.TDConnection _otaTDConn = null;

        private string _almModule = null;
        private ALM.Data.Interfaces.IAlmRulesetEntity _rulesetEntity = null;

        private Core.API.Models.Ruleset.RiskConfig _riskConfig = null;

        private Dictionary<string, string> _parameters = null;
        private ALM.Data.IAlmHelper _almHelper = null;
        bool _requireValidAssessment = false;
        /// <summary>
        /// Recomputed on every CalcValues call from the RiskCommentsReqd table and used there for
        /// validity and the label colour.
        /// </summary>
        bool _commentsReqd = false;

        public DlgRiskAssessment()
        {
            InitializeComponent();
        }


        /// <summary>
        /// Each parameter key read here must be present, since the dictionary indexer throws on a
        /// missing key; the field-name keys are read only later, in Save.
        /// </summary>
        public void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            _otaTDConn = (Mercury.TD.Client.Ota.QC9.TDConnection)otaTDConn;
            _rulesetContext = rulesetContext;
            _almHelper = ((ALM.API.Interfaces.IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;


            _almModule = almModule;
            _rulesetEntity = (ALM.Data.Interfaces.IAlmRulesetEntity)_rulesetContext.GetRulesetEntity(_almModule);
            _parameters = parameters;


            // Text that doesn't parse as a boolean leaves the flag false, which turns validation
            // off.
            bool.TryParse(parameters["RequireValidAssessment"], out _requireValidAssessment);

            string riskConfigStr = parameters["RiskConfig"];
            // The config must be loaded before any drop-down Text is set, because those
            // assignments fire handlers that call CalcValues, which reads _riskConfig.
            _riskConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<Core.API.Models.Ruleset.RiskConfig>(riskConfigStr);


            lblUser1.Text = _riskConfig.Labels["User1"];
            lblUser2.Text = _riskConfig.Labels["User2"];
            lblUser3.Text = _riskConfig.Labels["User3"];

            lblCalc1.Text = _riskConfig.Labels["Calc1"];
            lblCalc2.Text = _riskConfig.Labels["Calc2"];

            // A help button stays visible only when the config gives comment text for that value
            // list.
            if (string.IsNullOrWhiteSpace(_riskConfig.User1ValueComments))
                btnUser1Comments.Visible = false;

            if (string.IsNullOrWhiteSpace(_riskConfig.User2ValueComments))
                btnUser2Comments.Visible = false;

            if (string.IsNullOrWhiteSpace(_riskConfig.User3ValueComments))
                btnUser3Comments.Visible = false;

            // An empty item is appended to each list so a choice can be cleared; an empty choice
            // blanks the calculated values in CalcValues.
            cboUser1.Items.AddRange(_riskConfig.User1Values.ToArray());
            cboUser1.Items.Add("");
            cboUser2.Items.AddRange(_riskConfig.User2Values.ToArray());
            cboUser2.Items.Add("");
            cboUser3.Items.AddRange(_riskConfig.User3Values.ToArray());
            cboUser3.Items.Add("");


            // When the text matches an item, it is selected and SelectedIndexChanged fires, so
            // CalcValues already runs here with partly loaded inputs.
            cboUser1.Text = parameters["User1Value"];
            cboUser2.Text = parameters["User2Value"];
            cboUser3.Text = parameters["User3Value"];

            // A blank third label makes this a two-input assessment, hiding the third input and
            // the second calculated value.
            if (string.IsNullOrWhiteSpace(_riskConfig.Labels["User3"]))
            {
                lblUser3.Visible = false;
                cboUser3.Visible = false;
                btnUser3Comments.Visible = false;


                lblCalc2.Visible = false;
                calc2.Visible = false;


            }

            // Runs again once all three inputs are loaded, so the calculated labels and Save state
            // match the stored values even if no assignment changed a selection.
            CalcValues();



            if (!string.IsNullOrWhiteSpace(_riskConfig.RiskCommentsFld))
            {
                // Assigning the stored comment also fires TextChanged; the call below recomputes
                // with the comment in place.
                txtRiskComments.Text = _rulesetEntity.GetFieldValue(_riskConfig.RiskCommentsFld);
                CalcValues();
            }
            else
            {
                this.lblRiskComment.Visible = false;
                this.txtRiskComments.Visible = false;
                // Without a comment field, the comment box is hidden and the form shrinks to its
                // minimum size.
                this.Size = this.MinimumSize;
            }
        }


        /// <summary>
        /// Derives calc1 from the first two inputs, and calc2 from calc1 plus the third, by looking
        /// up comma-joined keys; a blank part or an unknown key gives an empty result. For example,
        /// inputs 3 and 2 form the key "3,2". If Calc1Calcs maps that key to B and the third input
        /// is 1, calc2 is read from the key "B,1".
        /// </summary>
        private void CalcValues()
        {

            string user1Val = cboUser1.Text;
            string user2Val = cboUser2.Text;
            string user3Val = cboUser3.Text;



            var key = $"{user1Val},{user2Val}";
            if (string.IsNullOrEmpty(user1Val) || string.IsNullOrEmpty(user2Val))
            {
                calc1.Text = "";
            }
            else if (!_riskConfig.Calc1Calcs.ContainsKey(key))
            {
                calc1.Text = "";
            }
            else
            {
                calc1.Text = _riskConfig.Calc1Calcs[key];
            }


            var key2 = $"{calc1.Text},{user3Val}";
            // An empty calc1 carries through, so calc2 is blank whenever either of the first two
            // inputs is.
            if (string.IsNullOrWhiteSpace(calc1.Text) || string.IsNullOrWhiteSpace(user3Val))
            {
                calc2.Text = "";
            }
            else if (!_riskConfig.Calc2Calcs.ContainsKey(key2))
            {

                calc2.Text = "";
            }
            else
            {
                calc2.Text = _riskConfig.Calc2Calcs[key2];
            }



            // Reset on each call so that a requirement from an earlier combination doesn't linger.
            _commentsReqd = false;
            if (!string.IsNullOrWhiteSpace(_riskConfig.RiskCommentsFld))
            {

                // Uses the same calc1-and-third-input key as Calc2Calcs; a key missing from the
                // table means no comment is required.
                var key3 = $"{calc1.Text},{cboUser3.Text}";
                if (_riskConfig.RiskCommentsReqd.ContainsKey(key3))
                {
                    _commentsReqd = _riskConfig.RiskCommentsReqd[key3];
                }

            }


            // Valid means calc2 has a value and, if a comment is required, the comment box isn't
            // empty. Only Length is checked, so whitespace counts as a comment. When the flag is
            // off, Save's enabled state is never changed here.
            if (_requireValidAssessment)
            {
                bool isValid = false;

                if (!string.IsNullOrWhiteSpace(calc2.Text))
                {
                    if (!_commentsReqd
                        || txtRiskComments.Text.Length > 0)

                        isValid = true;
                }
                else
                    isValid = false;


                btnSave.Enabled = isValid;
            }


            if (_commentsReqd)
            {
                this.lblRiskComment.ForeColor = Color.Red;
            }
            else
            {
                this.lblRiskComment.ForeColor = SystemColors.ControlText;
            }

        }

        /// <summary>
        /// Only OK, which Save sets, maps to Success; Cancel or closing the window any other way
        /// gives Failure.
        /// </summary>
        Core.API.Enums.CustomDialogResult Core.API.Interfaces.UI.ICustomUI.ShowDialog()
        {

            switch (ShowDialog())
            {
                case DialogResult.OK:
                    return CustomDialogResult.Success;


            }



            return CustomDialogResult.Failure;
        }

        /// <summary>
        /// Check-out happens only when version control is on and the entity isn't already checked
        /// out; CheckOut's out flag decides whether this method checks the entity back in after
        /// posting.
        /// </summary>
        private void btnSave_Click(object sender, EventArgs e)
        {

            bool checkinCI = false;
            if (_almHelper.IsVersionControlEnabled())
            {
                if (!((ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable)_rulesetEntity.SystemEntitySupport).IsCheckedOut())
                {
                    ((ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable)_rulesetEntity.SystemEntitySupport).CheckOut("Updating Risk", true, out checkinCI);
                }
            }


            // Both calculated values are written even when empty, which clears those fields on the
            // entity.
            _rulesetEntity.SetFieldValue(_parameters["User1Field"], cboUser1.Text);
            _rulesetEntity.SetFieldValue(_parameters["User2Field"], cboUser2.Text);
            _rulesetEntity.SetFieldValue(_parameters["User3Field"], cboUser3.Text);

            _rulesetEntity.SetFieldValue(_parameters["Calc1Field"], calc1.Text);
            _rulesetEntity.SetFieldValue(_parameters["Calc2Field"], calc2.Text);

            if (!string.IsNullOrEmpty(_riskConfig.RiskCommentsFld))
            {
                _rulesetEntity.SetFieldValue(_riskConfig.RiskCommentsFld, txtRiskComments.Text);
            }


            // With no Id, the field values are set but Post isn't called.
            if (!string.IsNullOrEmpty(_rulesetEntity.SystemEntitySupport.Id))
            {
                _rulesetEntity.SystemEntitySupport.Post(null, false);
            }

            if (checkinCI)
            {
                ((ALM.API.Interfaces.Ruleset.ISystemEntitySupportLockable)_rulesetEntity.SystemEntitySupport).CheckIn("Updating Risk", true);
            }

            // This OK is what makes the ICustomUI ShowDialog return Success.
            this.DialogResult = DialogResult.OK;
            this.Close();
        }


        private void btnCancel_Click(object sender, EventArgs e)
        {
            this.DialogResult = DialogResult.Cancel;
            this.Close();
        }

        /// <summary>
        /// Every input change, including those fired during Setup, recomputes the derived values.
        /// </summary>
        private void cboUser1_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalcValues();
        }

        private void cboUser2_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalcValues();
        }

        private void cboUser3_SelectedIndexChanged(object sender, EventArgs e)
        {
            CalcValues();
        }



        /// <summary>
        /// The button is hidden in Setup when this list has no help text.
        /// </summary>
        private void btnUser1Comments_Click(object sender, EventArgs e)
        {
            DlgRiskComments.ShowComments(_riskConfig.User1ValueComments);
        }

        private void btnUser2Comments_Click(object sender, EventArgs e)
        {
            DlgRiskComments.ShowComments(_riskConfig.User2ValueComments);
        }

        private void btnUser3Comments_Click(object sender, EventArgs e)
        {
            DlgRiskComments.ShowComments(_riskConfig.User3ValueComments);
        }

        /// <summary>
        /// Comment edits rerun CalcValues, so Save becomes enabled once a required comment is
        /// typed.
        /// </summary>
        private void txtRiskComments_TextChanged(object sender, EventArgs e)
        {
            CalcValues();
        }
    }
}

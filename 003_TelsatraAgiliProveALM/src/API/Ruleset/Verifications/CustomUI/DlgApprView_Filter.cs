using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// The approver view filter: one filter expression per offered field, in the module's filter
    /// syntax, starting from the current filter.
    /// </summary>
    public class DlgApprView_Filter : DlgOkCancel
    {
        private DataGridView dgvFilter = new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public DlgApprView_Filter() : base("Filter")
        {
            dgvFilter.Columns.Add("Field", "Field");
            dgvFilter.Columns.Add("Filter", "Filter");
            dgvFilter.Columns[0].ReadOnly = true;
            AddContent(dgvFilter);
        }

        /// <summary>
        /// Returns the fields given a filter (field name to expression), or null when cancelled.
        /// </summary>
        public static Dictionary<string, string> ShowDialog(TDConnection otaTDConn, AbstractRulesetEntity rulesetEntity, string almModule, List<string> fldNames, Dictionary<string, string> filter)
        {
            using (DlgApprView_Filter dlg = new DlgApprView_Filter())
            {
                dlg.Text = almModule + " Filter";
                foreach (string fld in fldNames)
                    dlg.dgvFilter.Rows.Add(fld, filter.TryGetValue(fld, out string value) ? value : "");
                if (dlg.ShowDialog() != DialogResult.OK) return null;
                dlg.dgvFilter.EndEdit();
                return dlg.dgvFilter.Rows.Cast<DataGridViewRow>().Where(r => !string.IsNullOrWhiteSpace(r.Cells[1].Value?.ToString()))
                    .ToDictionary(r => r.Cells[0].Value.ToString(), r => r.Cells[1].Value.ToString());
            }
        }
    }
}

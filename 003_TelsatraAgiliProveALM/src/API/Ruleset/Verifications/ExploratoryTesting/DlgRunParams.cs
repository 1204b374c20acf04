using System.Windows.Forms;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    /// <summary>
    /// Asks the actual values of a new run's parameters, starting from each default; OK posts them.
    /// </summary>
    public class DlgRunParams : DlgOkCancel
    {
        private DataGridView dgvParams = new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public DlgRunParams() : base("Run Parameters")
        {
            dgvParams.Columns.Add("Name", "Parameter");
            dgvParams.Columns.Add("Default", "Default Value");
            dgvParams.Columns.Add("Actual", "Actual Value");
            dgvParams.Columns[0].ReadOnly = true;
            dgvParams.Columns[1].ReadOnly = true;
            AddContent(dgvParams);
        }

        public static void DoRunParameters(List paramList)
        {
            using (DlgRunParams dlg = new DlgRunParams())
            {
                for (int i = 1; i <= paramList.Count; i++)
                {
                    ParameterValue param = (ParameterValue)paramList[i];
                    string actual = string.IsNullOrEmpty(param.ActualValue) ? param.DefaultValue : param.ActualValue;
                    dlg.dgvParams.Rows[dlg.dgvParams.Rows.Add(param.Name, param.DefaultValue, actual)].Tag = param;
                }
                if (dlg.ShowDialog() != DialogResult.OK) return;
                dlg.dgvParams.EndEdit();
                foreach (DataGridViewRow row in dlg.dgvParams.Rows)
                {
                    ParameterValue param = (ParameterValue)row.Tag;
                    param.ActualValue = row.Cells[2].Value?.ToString() ?? "";
                    param.Post();
                }
            }
        }
    }
}

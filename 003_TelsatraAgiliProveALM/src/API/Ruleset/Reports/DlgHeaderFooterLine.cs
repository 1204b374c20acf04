using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Edits report header or footer lines, one row per line with its left, center and right
    /// text. getList gives the edited lines; the list passed in stays as it was.
    /// </summary>
    public class DlgHeaderFooterLine : DlgOkCancel
    {
        private DataGridView dgvLines = new DataGridView { RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public DlgHeaderFooterLine(string title, List<CHeaderFooterLine> lines) : base(title)
        {
            dgvLines.Columns.Add("Left", "Left");
            dgvLines.Columns.Add("Center", "Center");
            dgvLines.Columns.Add("Right", "Right");
            foreach (CHeaderFooterLine line in lines) dgvLines.Rows.Add(line._sLeft, line._sCenter, line._sRight);
            AddContent(dgvLines);
        }

        public List<CHeaderFooterLine> getList()
        {
            dgvLines.EndEdit();
            return dgvLines.Rows.Cast<DataGridViewRow>().Where(r => !r.IsNewRow).Select(r => new CHeaderFooterLine
            {
                _sLeft = r.Cells[0].Value?.ToString() ?? "",
                _sCenter = r.Cells[1].Value?.ToString() ?? "",
                _sRight = r.Cells[2].Value?.ToString() ?? ""
            }).ToList();
        }
    }
}

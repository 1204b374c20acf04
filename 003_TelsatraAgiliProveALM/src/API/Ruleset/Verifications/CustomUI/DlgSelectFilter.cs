using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI
{
    /// <summary>
    /// A requirement filter ("Entity" is Req): one condition per field, as in the ALM filter
    /// dialog. OK writes it to the local variable named by "Variable", as the TDFilter text when
    /// "Format" is TDFilter, else as XML (Filter/Field with Name and Value).
    /// </summary>
    public class DlgSelectFilter : DlgOkCancel
    {
        private DataGridView dgvFilter = new DataGridView { AllowUserToAddRows = false, RowHeadersVisible = false, AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill };

        public DlgSelectFilter() : base("Select Filter")
        {
            dgvFilter.Columns.Add("Field", "Field");
            dgvFilter.Columns.Add("Filter", "Filter");
            dgvFilter.Columns[0].ReadOnly = true;
            AddContent(dgvFilter);
        }

        private TDFilter Filter => (TDFilter)((ReqFactory)_otaTDConn.ReqFactory).Filter;

        public override void Setup(object otaTDConn, IRulesetContext rulesetContext, string almModule, Dictionary<string, string> parameters)
        {
            base.Setup(otaTDConn, rulesetContext, almModule, parameters);
            TDFilter filter = Filter;
            if (parameters["Format"] == "TDFilter") filter.Text = rulesetContext.GetVariable(parameters["Variable"]);
            foreach (IALMSchemaField field in AlmHelper.GetSortedSchema("REQ", new ModelFactory<ALMSchemaField>(), null))
            {
                int row = dgvFilter.Rows.Add(field.ALMUserLabel, filter[field.ALMFldName]);
                dgvFilter.Rows[row].Tag = field.ALMFldName;
            }
        }

        protected override bool Accept()
        {
            dgvFilter.EndEdit();
            List<DataGridViewRow> rows = dgvFilter.Rows.Cast<DataGridViewRow>().Where(r => !string.IsNullOrWhiteSpace(r.Cells[1].Value?.ToString())).ToList();
            string value;
            if (_parameters["Format"] == "TDFilter")
            {
                TDFilter filter = Filter;
                filter.Clear();
                foreach (DataGridViewRow row in rows) filter[(string)row.Tag] = row.Cells[1].Value.ToString();
                value = filter.Text;
            }
            else
                value = new XElement("Filter", rows.Select(r => new XElement("Field", new XAttribute("Name", r.Tag), new XAttribute("Value", r.Cells[1].Value)))).ToString();
            _rulesetContext.SetVariable(_parameters["Variable"], value, RulesetVarType.Local);
            return true;
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Picks the additional fields of a report: the mapped field names whose ALM field starts with
    /// the prefix (e.g. "RN_"), checked when in the list. The list passed in is changed as boxes
    /// are ticked.
    /// </summary>
    public class DlgAddlFields : DlgOkCancel
    {
        private CheckedListBox clbFields = new CheckedListBox { CheckOnClick = true };

        public DlgAddlFields(IFieldMapping fieldMapping, List<string> fields, string prefix) : base("Additional Fields")
        {
            foreach (KeyValuePair<string, string> mapping in fieldMapping.Mappings.Where(m => m.Value.StartsWith(prefix)))
                clbFields.Items.Add(mapping.Key, fields.Contains(mapping.Key));
            clbFields.ItemCheck += (s, e) =>
            {
                string field = (string)clbFields.Items[e.Index];
                fields.Remove(field);
                if (e.NewValue == CheckState.Checked) fields.Add(field);
            };
            AddContent(clbFields);
        }
    }
}

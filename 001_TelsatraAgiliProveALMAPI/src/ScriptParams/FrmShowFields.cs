/*
 * Lets the user pick an ALM entity type, lists its field column names and user labels, and copies
 * a field's name or current value to the clipboard. Choosing a type runs
 * cboEntityType_SelectedIndexChanged, which reads the sorted schema through the ALM helper, adds a
 * few fixed fields for some types, sorts everything by user label into lvFields and saves the
 * choice in settings. Value lookups map the chosen type through GetEntityType to an entity from
 * the ruleset context, then read the selected column name from that entity.
 */
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Properties;
using Telsatra.AgiliProve.Core.API.Interfaces.Factories;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.Data;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    public partial class FrmShowFields : Form
    {
        public FrmShowFields(IRulesetContext rulesetContext)
        {
            InitializeComponent();
            // The context is stored before the saved type is applied below, because selecting a
            // type runs the handler that reads it.
            _rulesetContext = rulesetContext;

            // These strings are also keys: the field switch, GetEntityType and
            // GetAlmEntityTypeTableName all receive this same text, so renaming an item means
            // renaming it in each of them.
            cboEntityType.Items.Add("Req");
            cboEntityType.Items.Add("ResourceFolder");
            cboEntityType.Items.Add("Resource");
            cboEntityType.Items.Add("ComponentFolder");
            cboEntityType.Items.Add("Component");
            cboEntityType.Items.Add("ComponentStep");
            cboEntityType.Items.Add("TestFolder");
            cboEntityType.Items.Add("Test");
            cboEntityType.Items.Add("DesginStep");
            cboEntityType.Items.Add("TestLabFolder");
            cboEntityType.Items.Add("TestSet");
            cboEntityType.Items.Add("TSTest");
            cboEntityType.Items.Add("Run");
            cboEntityType.Items.Add("Step");
            cboEntityType.Items.Add("Defect");
            // In a drop-down list, setting Text to a string that matches an item selects it and
            // raises SelectedIndexChanged, so the saved type fills the list on open; a name
            // matching no item leaves nothing selected and the list empty.
            cboEntityType.Text = Settings.Default.FrmShowFieldsType;
            lvFields.MouseWheel += lvFields_MouseWheel;
        }
        /// <summary>
        /// Ctrl+wheel changes the list font by one point per event, whatever the Delta size.
        /// Shrinking stops once the size is under 5: from 5.25 one more step gives 4.25, after
        /// which further shrink steps return early.
        /// </summary>
        private void lvFields_MouseWheel(object sender, MouseEventArgs e)
        {
            bool modifier_pressed = (ModifierKeys & Keys.Control) == Keys.Control;
            if (modifier_pressed)
            {
                var direction = e.Delta > 0 ? 1 : -1;
                if (direction < 0)
                {
                    if (lvFields.Font.Size < 5)
                        return;
                }
                lvFields.Font = new Font(lvFields.Font.Name,
                    lvFields.Font.SizeInPoints + (direction),
                    lvFields.Font.Style, GraphicsUnit.Point);
            }
        }
        private IRulesetContext _rulesetContext = null;

        private void cboEntityType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A context whose SystemSupport is not the ALM interface throws InvalidCastException
            // here, before the list is touched.
            IAlmHelper helper = ((IALMSystemSupport)_rulesetContext.SystemSupport).AlmHelper;
            IModelFactory<IALMSchemaField> factory = new ModelFactory<ALMSchemaField>();
            List<IALMSchemaField> fields = null;
            // The schema is fetched first, so if this call throws, the old list and the saved
            // setting stay as they were.
            fields = helper.GetSortedSchema(helper.GetAlmEntityTypeTableName(cboEntityType.Text), factory, null);

            // _lstFields is reused across selections and must be emptied, or fields of the
            // previous type would remain.
            _lstFields.Clear();
            // Some types get fixed extra fields ahead of the schema fields; types with an empty
            // case add none. Schema fields are appended later without checking for a column name
            // already added here.
            switch (cboEntityType.Text)
            {
                case "Req":
                    _lstFields.Add(new AlmFieldClass("RQ_FATHER_ID", "Req Parent ID"));
                    _lstFields.Add(new AlmFieldClass("RQ_NO_OF_SONS", "No of Children"));
                    _lstFields.Add(new AlmFieldClass("RQ_HAS_RICH_CONTENT", "Has Rich Content"));
                    break;
                case "ResourceFolder":
                    break;
                case "Resource":
                    break;
                case "ComponentFolder":
                    break;
                case "Component":
                    break;
                case "ComponentStep":
                    break;
                case "TestFolder":
                    _lstFields.Add(new AlmFieldClass("AL_ITEM_ID", "Folder Id"));
                    break;
                case "Test":
                    break;
                case "DesginStep":
                    _lstFields.Add(new AlmFieldClass("DS_ID", "Step Id"));
                    _lstFields.Add(new AlmFieldClass("DS_TEST_ID", "Test Id"));
                    _lstFields.Add(new AlmFieldClass("DS_STEP_ORDER", "Step Order"));
                    break;
                case "TestLabFolder":
                    break;
                case "TestSet":
                    break;
                case "TSTest":
                    _lstFields.Add(new AlmFieldClass("TC_TEST_ID", "Test Id"));
                    _lstFields.Add(new AlmFieldClass("TC_TESTCYCL_ID", "Test Instance Id"));
                    _lstFields.Add(new AlmFieldClass("TC_CYCLE_ID", "Test Set Id"));
                    break;
                case "Run":
                    _lstFields.Add(new AlmFieldClass("RN_TEST_ID", "Test Id"));
                    _lstFields.Add(new AlmFieldClass("RN_TEST_INSTANCE", "Test Instance Id"));
                    break;
                case "Step":
                    _lstFields.Add(new AlmFieldClass("ST_ID", "Step Id"));
                    _lstFields.Add(new AlmFieldClass("ST_RUN_ID", "Run Id"));
                    _lstFields.Add(new AlmFieldClass("ST_STEP_ORDER", "Step Order"));
                    break;
                case "Defect":
                    break;
            }
            Settings.Default.FrmShowFieldsType = cboEntityType.Text;
            Settings.Default.Save();

            foreach (IALMSchemaField f in fields)
            {
                _lstFields.Add(new AlmFieldClass(f.ALMFldName, f.ALMUserLabel));
            }

            // Rows are ordered by user label only, so extras and schema fields interleave; for
            // Req, "Has Rich Content" comes before "No of Children", then "Req Parent ID".
            var sortedLst = _lstFields.OrderBy(m => m.UserLabel);

            lvFields.Items.Clear();
            foreach (var f in sortedLst)
            {
                // The column name goes in the first column, which the copy and value handlers read
                // back as SelectedItems[0].Text.
                var item = lvFields.Items.Add(f.ColumnName);
                item.SubItems.Add(f.UserLabel);
            }

        }
        private List<AlmFieldClass> _lstFields = new List<AlmFieldClass>();
        private class AlmFieldClass
        {
            public string ColumnName = "";
            public string UserLabel = "";

            public AlmFieldClass(string columnName,string userLabel)
            {
                ColumnName = columnName;
                UserLabel = userLabel;
            }
        }

        private void lvFields_DoubleClick(object sender, EventArgs e)
        {

            Clipboard.SetText( lvFields.SelectedItems[0].Text);
            this.Close();
        }

        private void copyFieldNameToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvFields.SelectedItems.Count == 0)
                return;
            Clipboard.SetText(lvFields.SelectedItems[0].Text);
        }

        /// <summary>
        /// Reads the selected field from the entity that GetEntityType maps the chosen type to; any
        /// exception during lookup or copy is shown in a message box instead of reaching the
        /// caller.
        /// </summary>
        private void copyFieldValueToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvFields.SelectedItems.Count == 0)
                return;
            var fieldName = lvFields.SelectedItems[0].Text;
            try
            {
                IRulesetEntity entity = _rulesetContext.GetRulesetEntity(GetEntityType(cboEntityType.Text));
                string value = entity.GetFieldValue(fieldName);
                Clipboard.SetText(value);
            }
            catch (Exception)
            {
                MessageBox.Show("Couldn't value for [" + fieldName + "] on " + cboEntityType.Text + " entity");
            }
            
        }

        /// <summary>
        /// Same lookup, then turns the value into a C# literal: each CRLF pair becomes the escape
        /// text \r\n and each quote gains a backslash. For example a "b", CRLF, c becomes "a
        /// \"b\"\r\nc" with outer quotes added; lone CR or LF characters are kept.
        /// </summary>
        private void copyFieldValueAsCStringToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvFields.SelectedItems.Count == 0)
                return;
            var fieldName = lvFields.SelectedItems[0].Text;
            try
            {
                IRulesetEntity entity = _rulesetContext.GetRulesetEntity(GetEntityType(cboEntityType.Text));
                string value = entity.GetFieldValue(fieldName);
                value = value.Replace("\r\n", "\\r\\n");
                value = value.Replace("\"", "\\\"");
                Clipboard.SetText("\"" + value + "\"");
            }
            catch (Exception)
            {
                MessageBox.Show("Couldn't value for [" + fieldName + "] on " + cboEntityType.Text + " entity");
            }
        }
        /// <summary>
        /// Maps list types to the entity the ruleset context is asked for: "TSTest" and
        /// "TestLabFolder" give "TestSet", "Step" gives "Run". Any other text, such as "Req" or
        /// "Defect", is returned unchanged.
        /// </summary>
        private string GetEntityType(string typ)
        {
            switch (typ)
            {
                case "ResourceFolder":
                    return "Resource";
                case "ComponentFolder":
                    return "Component";
                case "ComponentStep":
                    return "Component";
                case "TestFolder":
                    return "Test";
                case "DesginStep":
                    return "Test";
                case "TestLabFolder":
                    return "TestSet";
                case "TSTest":
                    return "TestSet";
                case "Step":
                    return "Run";
            }
            return typ;
        }
        /// <summary>
        /// VBScript form: CRLF pairs are removed rather than escaped and each quote is doubled, so
        /// a"b becomes "a""b".
        /// </summary>
        private void copyFieldValueAsVBScriptStringToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lvFields.SelectedItems.Count == 0)
                return;
            var fieldName = lvFields.SelectedItems[0].Text;
            try
            {
                IRulesetEntity entity = _rulesetContext.GetRulesetEntity(GetEntityType(cboEntityType.Text));
                string value = entity.GetFieldValue(fieldName);
                value = value.Replace("\r\n", "");
                value = value.Replace("\"", "\"\"");
                Clipboard.SetText("\"" + value + "\"");
            }
            catch (Exception)
            {
                MessageBox.Show("Couldn't value for [" + fieldName + "] on " + cboEntityType.Text + " entity");
            }
        }

        /// <summary>
        /// When the selection is cleared, SelectedItems[0] throws and the catch blanks the label,
        /// as it does for any failed lookup.
        /// </summary>
        private void lvFields_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                var field = lvFields.SelectedItems[0].Text;
                IRulesetEntity entity = _rulesetContext.GetRulesetEntity(GetEntityType(cboEntityType.Text));
                string value = entity.GetFieldValue(field);
                lblValue.Text = value;
            }
            catch (Exception )
            {
                lblValue.Text = "";
            }

        }
    }
}

using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Ruleset.Editor.UIControl;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    /// <summary>
    /// Edits one QC action list: its name, what runs before the actions, and the ALM action names
    /// it handles (added through DlgAddAction). Each edit raises TextChanged.
    /// </summary>
    public class CtlQCActionEditor : CtlEditorBase
    {
        public void setup(IQcActionList actionList, QcActionNames actionNames, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            Clear("QC Action");
            TextBox txtName = AddRow("Name", new TextBox { Text = actionList.Name });
            txtName.TextChanged += (s, e) => { actionList.Name = txtName.Text; Changed(); };
            ComboBox cboPre = AddRow("Before Actions", new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList });
            cboPre.Items.AddRange(Array.ConvertAll((PreExecuteActionType[])Enum.GetValues(typeof(PreExecuteActionType)), v => (object)v));
            cboPre.SelectedItem = actionList.PreExecuteAction;
            cboPre.SelectedIndexChanged += (s, e) => { actionList.PreExecuteAction = (PreExecuteActionType)cboPre.SelectedItem; Changed(); };
            ListBox lstNames = AddRow("Actions", new ListBox { Height = 200, IntegralHeight = false });
            Action refill = () =>
            {
                lstNames.Items.Clear();
                foreach (string name in actionList.QCActionNames) lstNames.Items.Add(name + "  " + actionNames.GetDescription(name));
            };
            refill();
            FlowLayoutPanel bar = AddRow("", new FlowLayoutPanel { Height = 32 });
            Button btnAdd = new Button { Text = "Add Actions", AutoSize = true };
            btnAdd.Click += (s, e) =>
            {
                DlgAddAction dlg = new DlgAddAction();
                dlg.setup(actionNames, actionList.QCActionNames);
                dlg.ShowDialog();
                refill();
                Changed();
            };
            Button btnRemove = new Button { Text = "Remove", AutoSize = true };
            btnRemove.Click += (s, e) =>
            {
                if (lstNames.SelectedIndex < 0) return;
                actionList.QCActionNames.RemoveAt(lstNames.SelectedIndex);
                refill();
                Changed();
            };
            bar.Controls.Add(btnAdd);
            bar.Controls.Add(btnRemove);
        }
    }
}

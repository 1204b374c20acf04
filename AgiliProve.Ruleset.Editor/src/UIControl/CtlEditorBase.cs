using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Ruleset.Editor.UIControl
{
    /// <summary>
    /// A panel of labelled rows. Every edit is written to the model at once and then raised as
    /// this control's TextChanged, which the panels listen to.
    /// </summary>
    public class CtlEditorBase : UserControl
    {
        private TableLayoutPanel table = new TableLayoutPanel();
        protected bool diffEnabled = false;

        public CtlEditorBase()
        {
            table.Dock = DockStyle.Fill;
            table.AutoScroll = true;
            table.ColumnCount = 2;
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 140));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            Controls.Add(table);
        }

        protected void Clear(string title)
        {
            table.Controls.Clear();
            table.RowCount = 0;
            table.RowStyles.Clear();
            table.Enabled = RulesetEditorConstants.IsEditable;
            AddRow<Control>(title, null);
        }

        protected T AddRow<T>(string label, T ctrl) where T : Control
        {
            table.RowCount++;
            table.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            table.Controls.Add(new Label { Text = label, AutoSize = true, Margin = new Padding(3, 6, 3, 3) }, 0, table.RowCount - 1);
            if (ctrl != null)
            {
                ctrl.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top;
                table.Controls.Add(ctrl, 1, table.RowCount - 1);
            }
            return ctrl;
        }

        protected void Changed()
        {
            OnTextChanged(EventArgs.Empty);
        }

        /// <summary>
        /// One row per parameter of a condition, consequence or verification (parameters count
        /// from 1), with the control that the item's PopulateControlValue expects for its type.
        /// </summary>
        protected void AddParams(int count, Func<int, string> label, Func<int, ParamEditorType> type, Action<int, Control> populate, Action<int, Control> save)
        {
            for (int i = 1; i <= count; i++)
            {
                int index = i;
                Control ctrl = CreateParamControl(type(index));
                populate(index, ctrl);
                AddRow(label(index), ctrl);
                EventHandler handler = (s, e) => { save(index, ctrl); Changed(); };
                if (ctrl is CheckBox) ((CheckBox)ctrl).CheckedChanged += handler;
                else ctrl.TextChanged += handler;
            }
        }

        private Control CreateParamControl(ParamEditorType type)
        {
            switch (type)
            {
                case ParamEditorType.TEXTBOX: return new TextBox();
                case ParamEditorType.CHECKBOX: return new CheckBox();
                case ParamEditorType.CONDITIONLIST: return new CtlConditionListEditor(diffEnabled) { Height = 120 };
                case ParamEditorType.CONSEQUENCELIST: return new CtlConsequenceListEditor { Height = 120 };
                case ParamEditorType.VERIFICATIONLIST: return new CtlVerificationListEditor { Height = 120 };
                case ParamEditorType.RULELIST: return new CtlRuleListEditor { Height = 120 };
                case ParamEditorType.DIALOG: return new CtlDialogParam();
                case ParamEditorType.DELEGATE: return new CtlDelegateParam();
                default: return new ComboBox();
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.Ruleset.Editor.UIControl
{
    /// <summary>
    /// Edits a model list in place: add an item of the type chosen in the combo, remove, move up
    /// or down; a double click edits the item in its own editor. Each change raises TextChanged.
    /// </summary>
    public abstract class CtlListEditor<T> : UserControl where T : class, IDiff
    {
        protected List<T> list;
        protected IRulesetEntity rulesetEntity;
        protected bool diffEnabled = false;
        private ListBox lstItems = new ListBox();
        protected ComboBox cboType = new ComboBox();

        protected CtlListEditor()
        {
            FlowLayoutPanel bar = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            cboType.DropDownStyle = ComboBoxStyle.DropDownList;
            cboType.Width = 260;
            bar.Controls.Add(cboType);
            AddButton(bar, "Add", () => { if (cboType.SelectedItem != null || !cboType.Enabled) list.Add(CreateItem(cboType.SelectedItem)); });
            AddButton(bar, "Remove", () => { if (Selected != null) list.Remove(Selected); });
            AddButton(bar, "Up", () => Move(-1));
            AddButton(bar, "Down", () => Move(1));
            lstItems.Dock = DockStyle.Fill;
            lstItems.IntegralHeight = false;
            lstItems.DoubleClick += (s, e) => EditSelected();
            Controls.Add(lstItems);
            Controls.Add(bar);
        }

        private void AddButton(FlowLayoutPanel bar, string text, Action action)
        {
            Button btn = new Button { Text = text, AutoSize = true };
            btn.Click += (s, e) =>
            {
                action();
                Refill();
                OnTextChanged(EventArgs.Empty);
            };
            btn.Enabled = RulesetEditorConstants.IsEditable;
            bar.Controls.Add(btn);
        }

        private T Selected
        {
            get { return lstItems.SelectedIndex >= 0 ? list[lstItems.SelectedIndex] : null; }
        }

        protected void SetList(List<T> list, IRulesetEntity rulesetEntity, IEnumerable<object> types)
        {
            this.list = list;
            this.rulesetEntity = rulesetEntity;
            cboType.Items.Clear();
            cboType.Items.AddRange(types.ToArray());
            Refill();
        }

        private void Move(int step)
        {
            int index = lstItems.SelectedIndex;
            if (index < 0 || index + step < 0 || index + step >= list.Count) return;
            T item = list[index];
            list.RemoveAt(index);
            list.Insert(index + step, item);
            lstItems.SelectedIndex = -1;
            Refill();
            lstItems.SelectedIndex = index + step;
        }

        private void Refill()
        {
            int index = lstItems.SelectedIndex;
            lstItems.Items.Clear();
            foreach (T item in list) lstItems.Items.Add(item.ToString());
            if (index < lstItems.Items.Count) lstItems.SelectedIndex = index;
        }

        private void EditSelected()
        {
            T item = Selected;
            if (item == null) return;
            bool changed = false;
            Control editor = CreateItemEditor(item);
            editor.Dock = DockStyle.Fill;
            editor.TextChanged += (s, e) => changed = true;
            using (Form dlg = new Form { Text = item.ToString(), Width = 640, Height = 480, StartPosition = FormStartPosition.CenterParent })
            {
                dlg.Controls.Add(editor);
                dlg.ShowDialog(this);
            }
            if (changed)
            {
                Refill();
                OnTextChanged(EventArgs.Empty);
            }
        }

        protected abstract T CreateItem(object type);

        protected abstract Control CreateItemEditor(T item);
    }

    public class CtlConditionListEditor : CtlListEditor<ICondition>, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl.ICtlConditionListParamEditor
    {
        public CtlConditionListEditor(bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
        }

        public void Setup(List<ICondition> conditions, IRulesetEntity rulesetEntity)
        {
            IRulesetContext ctx = rulesetEntity.RulesetContext;
            SetList(conditions, rulesetEntity, ctx.ConditionUtil.GetListOfConditions(ctx.SystemName, rulesetEntity.RulesetEntityType));
        }

        public void SetConditionList(List<ICondition> lst, IRulesetEntity rulesetEntity, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            Setup(lst, rulesetEntity);
        }

        protected override ICondition CreateItem(object type)
        {
            ICondition condition = rulesetEntity.RulesetContext.ConditionUtil.GetConditionByName((Telsatra.AgiliProve.Core.API.Models.Ruleset.CShortDescLongDescObject)type);
            condition.RulesetEntity = rulesetEntity;
            return condition;
        }

        protected override Control CreateItemEditor(ICondition item)
        {
            CtlConditionEditor ed = new CtlConditionEditor();
            ed.Setup(item, diffEnabled);
            return ed;
        }
    }

    public class CtlConsequenceListEditor : CtlListEditor<IConsequence>, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl.ICtlConsequenceListEditor
    {
        public void Setup(List<IConsequence> consequences, IRulesetEntity rulesetEntity, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            IRulesetContext ctx = rulesetEntity.RulesetContext;
            SetList(consequences, rulesetEntity, ctx.ConsequenceUtil.GetListOfConsequences(ctx.SystemName, rulesetEntity.RulesetEntityType));
        }

        public void setConsequenceList(List<IConsequence> lst, IRulesetEntity oSupport)
        {
            Setup(lst, oSupport, RulesetEditorConstants.IsDiffEnabled);
        }

        protected override IConsequence CreateItem(object type)
        {
            IConsequence consequence = rulesetEntity.RulesetContext.ConsequenceUtil.GetConsequenceByName((Telsatra.AgiliProve.Core.API.Models.Ruleset.CShortDescLongDescObject)type);
            consequence.RulesetEntity = rulesetEntity;
            return consequence;
        }

        protected override Control CreateItemEditor(IConsequence item)
        {
            CtlConsequenceEditor ed = new CtlConsequenceEditor();
            ed.Setup(item, rulesetEntity);
            return ed;
        }
    }

    public class CtlVerificationListEditor : CtlListEditor<IVerification>, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl.ICtlVerificationListParamEditor
    {
        public void Setup(List<IVerification> verifications, IRulesetEntity rulesetEntity, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            IRulesetContext ctx = rulesetEntity.RulesetContext;
            SetList(verifications, rulesetEntity, ctx.VerificationUtil.GetListOfVerifications(ctx.SystemName, rulesetEntity.RulesetEntityType));
        }

        public void SetVerificationList(List<IVerification> lst, IRulesetEntity rulesetEntity)
        {
            Setup(lst, rulesetEntity, RulesetEditorConstants.IsDiffEnabled);
        }

        protected override IVerification CreateItem(object type)
        {
            IVerification verification = rulesetEntity.RulesetContext.VerificationUtil.GetVerificationByName((Telsatra.AgiliProve.Core.API.Models.Ruleset.CShortDescLongDescObject)type);
            verification.RulesetEntity = rulesetEntity;
            return verification;
        }

        protected override Control CreateItemEditor(IVerification item)
        {
            CtlVerificationEditor ed = new CtlVerificationEditor();
            ed.Setup(item, rulesetEntity, diffEnabled);
            return ed;
        }
    }

    /// <summary>
    /// Rule lists that consequences and verifications carry as a parameter.
    /// </summary>
    public class CtlRuleListEditor : CtlListEditor<IRule>, Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl.ICtlRuleListEditor
    {
        public CtlRuleListEditor()
        {
            cboType.Enabled = false;
        }

        public void SetRuleList(List<IRule> rules, IRulesetEntity rulesetEntity)
        {
            SetList(rules, rulesetEntity, new object[0]);
        }

        protected override IRule CreateItem(object type)
        {
            return new Telsatra.AgiliProve.Core.Ruleset.Rule(rulesetEntity) { Name = "[NEW RULE]" };
        }

        protected override Control CreateItemEditor(IRule item)
        {
            CtlRuleEditor ed = new CtlRuleEditor();
            ed.Setup(item, rulesetEntity, RulesetEditorConstants.IsDiffEnabled);
            return ed;
        }
    }
}

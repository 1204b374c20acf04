using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;

namespace Telsatra.AgiliProve.Ruleset.Editor.UIControl
{
    public class CtlConditionEditor : CtlEditorBase
    {
        public void Setup(ICondition condition, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            Clear(condition.GetType().Name);
            AddParams(condition.GetParamCount(), condition.GetParamLabel, condition.GetParameterType,
                (i, ctrl) => condition.PopulateControlValue(i, ctrl, diffEnabled), condition.SaveControlValue);
        }
    }

    public class CtlConsequenceEditor : CtlEditorBase
    {
        public void Setup(IConsequence consequence, IRulesetEntity rulesetEntity)
        {
            Clear(consequence.GetType().Name);
            AddParams(consequence.GetParamCount(), consequence.GetParamLabel, consequence.GetParameterType,
                consequence.PopulateControlValue, consequence.SaveControlValue);
        }
    }

    public class CtlVerificationEditor : CtlEditorBase
    {
        public void Setup(IVerification verification, IRulesetEntity rulesetEntity, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            Clear(verification.GetType().Name);
            AddParams(verification.GetParamCount(), verification.GetParamLabel, verification.GetParameterType,
                verification.PopulateControlValue, verification.SaveControlValue);
        }
    }

    /// <summary>
    /// A rule's name, ALLOW/DENY, comments and its conditions.
    /// </summary>
    public class CtlRuleEditor : CtlEditorBase
    {
        public void Setup(IRule rule, IRulesetEntity rulesetEntity, bool diffEnabled)
        {
            this.diffEnabled = diffEnabled;
            Clear("Rule");
            TextBox txtName = AddRow("Name", new TextBox { Text = rule.Name });
            txtName.TextChanged += (s, e) => { rule.Name = txtName.Text; Changed(); };
            CheckBox chkAllow = AddRow("Allow", new CheckBox { Checked = rule.Allow });
            chkAllow.CheckedChanged += (s, e) => { rule.Allow = chkAllow.Checked; Changed(); };
            TextBox txtComments = AddRow("Comments", new TextBox { Text = rule.Comments });
            txtComments.TextChanged += (s, e) => { rule.Comments = txtComments.Text; Changed(); };
            CtlConditionListEditor conditions = AddRow("Conditions", new CtlConditionListEditor(diffEnabled) { Height = 200 });
            conditions.Setup(rule.Conditions, rulesetEntity);
            conditions.TextChanged += (s, e) => Changed();
        }
    }

    /// <summary>
    /// Dialog parameters are JSON, edited as text.
    /// </summary>
    public class CtlDialogParam : TextBox, ICtlDialogParamControl
    {
        public CtlDialogParam()
        {
            Multiline = true;
            Height = 80;
            ScrollBars = ScrollBars.Vertical;
        }

        public void SetDialogJSON(string JSON)
        {
            Text = JSON;
        }

        public string GetDialogJSON()
        {
            return Text;
        }
    }

    /// <summary>
    /// A button showing the parameter's value; a click runs the item's own editor function and
    /// shows the value it returns.
    /// </summary>
    public class CtlDelegateParam : Button, ICtlDelegateEditor
    {
        private ICtlDelegateEditorDelegate editorDelegate;
        private string tag = "";

        string ICtlDelegateEditor.Tag
        {
            get { return tag; }
        }

        public void setDelegate(ICtlDelegateEditorDelegate objDelegate, string sText, string sTag)
        {
            editorDelegate = objDelegate;
            Text = sText;
            tag = sTag;
        }

        protected override void OnClick(EventArgs e)
        {
            base.OnClick(e);
            Text = editorDelegate(this);
        }
    }
}

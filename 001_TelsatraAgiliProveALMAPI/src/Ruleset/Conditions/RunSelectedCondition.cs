/*
 * A ruleset condition for ALM Run rulesets that passes when the Run entity is selected. If the Not
 * check box is set, it passes when the Run entity is not selected.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RunSelectedCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Run Selected";
        public const string LONG_DESC = "Run Selected";

        public const string PARAM_Not = "notSelected";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Run"))
                {
                    return true;
                }
            }
            return false;
        }

        public RunSelectedCondition()
        {
            RegisterParam(PARAM_Not, false.ToString(), "Not:", ParamEditorType.CHECKBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            // The display text follows the Not flag, so an inverted rule reads as Run Not Selected
            // in the rule list.
            return GetParamValueBool(PARAM_Not) ? "Run Not Selected" : "Run Selected";
        }

        public override bool CheckCondition()
        {
            IRunSystemEntitySupport support = ((IRunSystemEntitySupport)RulesetEntity.SystemEntitySupport);

            bool flag = support.IsEntitySelected("Run");
            // Not flips the answer: with Not set, a selected run gives false and an unselected run
            // gives true.
            return GetParamValueBool(PARAM_Not) ? !flag : flag;
        }
    }
}

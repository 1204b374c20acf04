/*
 * A ruleset condition for ALM Run rulesets that passes when the current run step has at least one
 * linked defect; the Not check box inverts the result.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RunStepHasDefectCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Run Step Has Defect";
        public const string LONG_DESC = "Will fire if there are linked Defects\r\nIf Not is selected, will fire with no attachments or step not selected";

        public const string PARAM_Not = "not";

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

        public RunStepHasDefectCondition()
        {
            RegisterParam(PARAM_Not, false.ToString(), "Not:", ParamEditorType.CHECKBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            // The text follows the Not flag, so the rule's description matches what it actually
            // tests.
            return GetParamValueBool(PARAM_Not) ? "Step does not have any Linked Defect(s)" : "Step has linked Defect(s)";
        }

        public override bool CheckCondition()
        {
            IRunSystemEntitySupport support = ((IRunSystemEntitySupport)RulesetEntity.SystemEntitySupport);

            // Only a positive defect count counts as linked, so zero fails unless Not is set.
            int count = support.GetDefectCount("Step");
            bool rc = count > 0 ? true : false;
            // Example: with Not set, a step with 1 linked defect gives false and a step with none
            // gives true.
            return GetParamValueBool(PARAM_Not) ? !rc : rc;
        }
    }
}

/*
 * A ruleset condition for ALM Run rulesets that passes when the current run step has at least one
 * attachment; the Not check box inverts the result.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RunStepHasAttachmentCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Run Step Has Attachment";
        public const string LONG_DESC = "Will fire if there are Attachmens\r\nIf Not is selected, will fire with no attachments or step not selected";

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

        public RunStepHasAttachmentCondition()
        {
            RegisterParam(PARAM_Not, false.ToString(), "Not:", ParamEditorType.CHECKBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            // The description follows the Not flag, so the rule reads correctly in either mode.
            return GetParamValueBool(PARAM_Not) ? "Step does not have any Attachment(s)" : "Step has Attachment(s)";
        }

        public override bool CheckCondition()
        {
            IRunSystemEntitySupport support = ((IRunSystemEntitySupport)RulesetEntity.SystemEntitySupport);

            // Only the count matters: any positive count means the step has attachments, and zero
            // fails unless Not is set.
            int attachmentCount = support.GetAttachmentCount("Step");
            bool rc = attachmentCount > 0 ? true : false;
            // Example: with Not set, a count of 2 gives false and a count of 0 gives true.
            return GetParamValueBool(PARAM_Not) ? !rc : rc;
        }
    }
}

/*
 * Ruleset condition for ALM test sets that reports whether a "TSTest" entity is selected. It asks
 * the test-set system support for the selection and, when the "notSelected" parameter is true,
 * inverts the answer. ToString changes its label to match that parameter.
 */
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class TSTestSelectedCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Test Instance Selected";
        public const string LONG_DESC = "Test Instance Selected";

        public const string PARAM_Not = "notSelected";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("TestSet"))
                {
                    return true;
                }
            }

            return false;
        }

        public TSTestSelectedCondition() : base()
        {
            // define params
            this.RegisterParam(PARAM_Not, false.ToString(), "Not:", ParamEditorType.CHECKBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            // The label follows the parameter, for example "Test Instance Not Selected" when the
            // condition is inverted, so the label stays in step with the check.
            return (GetParamValueBool(PARAM_Not)) ? "Test Instance Not Selected" : SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            // This asks about "TSTest", the test instance itself, while IsModuleEnabled limits the
            // condition to TestSet rulesets.
            bool selected = ((ITestSetSystemEntitySupport)RulesetEntity.SystemEntitySupport).IsEntitySelected("TSTest");

            return GetParamValueBool(PARAM_Not) ? !selected : selected;
        }
    }
}

/*
 * A parameterless condition for Component entities under ALM that passes when the component system
 * support reports that the component is used by at least one test.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class ComponentUsedByTestCondition : AbstractCondition
    {
        /// <summary>
        /// Both checks are exact, case-sensitive string comparisons against "ALM" and "Component".
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Component"))
                {
                    return true;
                }
            }
            return false;
        }

        public ComponentUsedByTestCondition()
        {
            // No parameters
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            // The cast holds because the condition is only offered for Component entities, and the
            // result comes straight from ComponentUsedByTest.
            IComponentSystemEntitySupport ss = (IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            return ss.ComponentUsedByTest();
        }

        public const String SHORT_DESC = "Component is used by a Test";
        public const String LONG_DESC = "Will fire if the Component is used by atleast 1 test";

    }

}

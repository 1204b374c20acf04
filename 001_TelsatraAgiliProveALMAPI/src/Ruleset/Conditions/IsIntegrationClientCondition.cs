/*
 * A parameterless condition, offered for every entity type under ALM, that passes when the ALM
 * system support reports the HPINTEGRATION client type.
 */
using System;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class IsIntegrationClientCondition : AbstractCondition
    {
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        public const String SHORT_DESC = "Is Integration Client";
        public const String LONG_DESC = "Checks that the current client is the Integration Client";

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// Reads the client type from the context's system support, not from the entity's support,
        /// so every entity sharing that context gets the same answer.
        /// </summary>
        public override bool CheckCondition()
        {
			if (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType == ALMClientType.HPINTEGRATION)
            {
                return true;
            }
            else
                return false;
        }
    }
}

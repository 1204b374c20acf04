using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    /// <summary>
    /// Checks the AgiliProve connection; offered on every ALM ruleset whatever its entity type.
    /// </summary>
    public class VerifyAgiliProveConnectionCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Verify AgiliProve Connection";
        public const string LONG_DESC = "Checks that AgiliProve is connected.";
        /// <summary>
        /// Flag to indicate if module is enabled
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // run on all Rulesets
            if (system.Equals("ALM"))
            {
                return true;
            }

            return false;
        }
        public override string Name => SHORT_DESC;

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            // Only HPINTEGRATION clients are checked; any other client type passes without a connection
            // test.
            if ((RulesetEntity.RulesetContext.SystemSupport as IALMAgiliProveSupport).ClientType == ALMClientType.HPINTEGRATION)
            {
                // will throw exception if cannot connect
                try
                {
                    (RulesetEntity.RulesetContext.SystemSupport as IALMAgiliProveSupport).VerifyAgiliProveConnection(true);
                }
                catch (Exception)
                {
                    // Any exception from the verification is treated as a failed connection rather
                    // than passed on.
                    return false;
                }
            }

            return true;
        }
    }
}

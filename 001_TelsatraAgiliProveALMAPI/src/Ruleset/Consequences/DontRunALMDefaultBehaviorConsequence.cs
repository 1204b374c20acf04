/*
 * During Commit, sets the DontRunALMDefaultBehavior flag on the entity's system support and does
 * nothing in PreCommit. The flag stays on that shared support object, so later readers of it see
 * the change. The consequence is offered only when the system is "ALM".
 */
using System;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class DontRunALMDefaultBehaviorConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Don't Run ALM Default Bavior";
        public const string LONG_DESC = "For ALM UI, ActionCanExecute will always get a false if this consequence is run.";

        #region "Static section"
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return system.Equals("ALM");
        }
        #endregion

        public DontRunALMDefaultBehaviorConsequence()
        {
        }
        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void PreCommit()
        {
        }
        public override void Commit()
        {
            // The cast requires IALMSystemEntitySupport; any other support type throws
            // InvalidCastException.
            IALMSystemEntitySupport systemEntity = (IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            systemEntity.DontRunALMDefaultBehavior = true;
        }
    }
}

/*
 * Locks or unlocks the current user, identified by SystemSupport.UserId, during Commit according
 * to the Unlock checkbox. PreCommit does nothing, and ToString reports which of the two actions is
 * configured.
 */
using System;
using System.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    public class LockUserConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Lock/Unlock User";
        public const String LONG_DESC = "Locks or unlocks the current user from the system.";

        public const String PARAM_Unlock = "unlock";


        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }


        public LockUserConsequence()
            : base()
        {
            // Unlock defaults to false, so a new instance locks the user.
            RegisterParam(PARAM_Unlock, false.ToString(), "Unlock",
                Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.CHECKBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
        }

        public override string ToString()
        {
            if (!GetParamValueBool(PARAM_Unlock))
                return "Lock User";
            else
                return "Unlock User";

        }

        public override void PreCommit()
        {

        }

        public override void Commit()
        {
            // Both branches act on the current session's own UserId.
            if (GetParamValueBool(PARAM_Unlock))
            {
                RulesetEntity.RulesetContext.SystemSupport.UnlockUser(RulesetEntity.RulesetContext.SystemSupport.UserId);
            }
            else
            {
                RulesetEntity.RulesetContext.SystemSupport.LockUser(RulesetEntity.RulesetContext.SystemSupport.UserId);
            }
        }
    }
}

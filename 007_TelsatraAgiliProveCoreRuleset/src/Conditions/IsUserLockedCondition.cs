/*
 * Condition that passes when the context's system support reports the user identified by its
 * UserId as locked.
 */
using System;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;


namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Condition to check if user is locked.
    /// 
    /// Will pass if user is locked.
    /// </summary>
    public class IsUserLockedCondition : AbstractCondition
    {
        public const String SHORT_DESC = "Is User Locked";
        public const String LONG_DESC = "Will pass if user is locked.";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every system and entity type.
            return true;
        }
        #endregion

        /**********************************************************/
        //    Required Methods
        /**********************************************************/

        #region AbstractCondition Members

        public override string Name
        {
            get
            {
                return SHORT_DESC;
            }
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override Boolean CheckCondition()
        {
            // Both the user id and the lock check come from the context's SystemSupport, not from
            // the entity's SystemEntitySupport that the group and permission conditions use.
            return RulesetEntity.RulesetContext.SystemSupport.IsUserLocked(RulesetEntity.RulesetContext.SystemSupport.UserId) ? true : false;
        }
        #endregion
    }
}

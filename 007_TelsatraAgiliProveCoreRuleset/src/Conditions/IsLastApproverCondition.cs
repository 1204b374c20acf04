/*
 * Condition that passes when the parallel pending field holds at most one comma-separated entry.
 * The state machine is found through the @StateMachineName@ context variable, and its
 * ParallelPendingField names the entity field to read.
 */
using System;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class IsLastApproverCondition : AbstractCondition
    {
        public const String SHORT_DESC = "Is Last Approver";
        public const String LONG_DESC = "Condition is true if the Pending field only contains one or less groups";
        #region Condition Specific Code
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every entity type except CONTEXT_RULESET_ENTITY.
            if(!(rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY")))
            {
                return true;
            }
            return false;
        }

        public IsLastApproverCondition()
            : base()
        {
            // All parameters MUST be registered in the constructor.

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
            String pendingField = RulesetEntity.GetStateMachine(this.RulesetEntity.RulesetContext.GetVariable("@StateMachineName@")).ParallelPendingField;
            // Empty pieces are kept, so an empty field gives one element and passes, 'A,B' gives
            // two and fails, and a trailing comma as in 'A,' also gives two and fails.
            String[] parallelGroupCount = RulesetEntity.GetFieldValue(pendingField).Split(new Char[] { ',' });
            return (parallelGroupCount.Length <= 1) ? true : false;
        }
        #endregion
    }
}

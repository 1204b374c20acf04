/*
 * Removes an ALM hard lock during PreCommit and puts it back if the transaction rolls back.
 * PreCommit records in a local ruleset variable whether a hard lock was present ("True" or
 * "False"), then removes the lock if it was there. Commit does nothing. Rollback reads the same
 * variable and restores the lock only when it parses as true, so it depends on PreCommit having
 * run first in the same context.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class RemoveHardLockConsequence : AbstractConsequence
    {
        public const string SHORT_DESC = "Remove Hard Lock";
        public const string LONG_DESC = "Will remove a hard lock if it exists\nIf it exists, the Hard Lock Variable will be set to true\nIf it doesn't exist, the Hard Lock Varialbe will be set to false";

        public const string PARAM_HardLockVariable = "hardLockVariable";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Any entity type except the context entity, provided the system is "ALM".
            return (system.Equals("ALM") && !rulesetEntityType.Equals("CONTEXT_RULESET_ENTITY"));
        }

        public RemoveHardLockConsequence()
            : base()
        {
            // The variable that holds the lock status defaults to "HardLockStatus".
            this.RegisterParam(PARAM_HardLockVariable, "HardLockStatus", "Hard Lock Variable",
                 ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString()
        {
            return "Remove Hard Lock <<" + GetParamValue(PARAM_HardLockVariable) + ">>";
        }

        public override void PreCommit()
        {
            // An entity that cannot be locked is recorded as unlocked, which means Rollback will
            // not try the lockable cast later.
            if(!(this.RulesetEntity.SystemEntitySupport is ISystemEntitySupportLockable))
            {
                this.RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_HardLockVariable), false.ToString(), RulesetVarType.Local);
                return;
            }

            bool hardLocked = ((ISystemEntitySupportLockable)RulesetEntity.SystemEntitySupport).IsHardLocked();
            if (hardLocked)
            {
                // The variable is set before RemoveHardLock runs. So if the removal throws,
                // Rollback still sees "True" and adds the lock again.
                this.RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_HardLockVariable), true.ToString(), RulesetVarType.Local);
                ((ISystemEntitySupportLockable)RulesetEntity.SystemEntitySupport).RemoveHardLock();
            }
            else
            {
                this.RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_HardLockVariable), false.ToString(), RulesetVarType.Local);
            }
        }

        public override void Commit()
        {
           
        }

        public override void Rollback()
        {
            string varval = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_HardLockVariable), RulesetVarType.Local);
            bool valAsBool = false;
            // If TryParse fails, for example on a missing or non-boolean value, valAsBool stays
            // false and no lock is added.
            bool.TryParse(varval, out valAsBool);

            if (valAsBool)
            {
                ((ISystemEntitySupportLockable)RulesetEntity.SystemEntitySupport).AddHardLock();
            }
        }
    }


}

/*
 * Condition that negates a nested list of conditions: it runs them through
 * ConditionUtil.CheckConditions and returns the opposite. The display parameter only feeds
 * ToString and has no effect on the result.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;


namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    public class NotCondition : AbstractCondition
    {
        public const String SHORT_DESC = "Not";
        public const String LONG_DESC = "Will return the opposite of running all conditions";

        // ParamNames
        public const String PARAM_Display = "display";
        public const String PARAM_ConditionList = "conditionList";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every system and entity type.
            return true;
        }

        public NotCondition()
            : base()
        {
			// All parameters MUST be registered in the constructor.

            RegisterParam(PARAM_Display, "", "", ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            // The nested conditions are read back as this parameter's extension data, not as its
            // text value.
            RegisterParam(PARAM_ConditionList, "", "Conditions", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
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
            // With display 'Locked' this shows 'Not <<Locked>>'.
            return ("Not <<" + GetParamValue(PARAM_Display) + ">>");
        }

        public override Boolean CheckCondition()
        {
            List<ICondition> lst = (List<ICondition>)this.GetParamExtData(PARAM_ConditionList);
            // An empty nested list makes CheckConditions return true, so this returns false; if
            // any child fails, the later children are skipped and this returns true.
            if (ConditionUtil.CheckConditions(lst))
            {
                return false;
            }
            return true;
        }
        #endregion
    }
}

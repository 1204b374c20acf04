/*
 * Condition that always passes without running anything; its condition list parameter can hold
 * child conditions that are never evaluated here.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    [ExcludeFromCodeCoverage]
    class NoOpCondition : AbstractCondition
    {
        public const String SHORT_DESC = "NoOp";
        public const String LONG_DESC = "Will not perform the child Condittion, used for debugging or temp storage\r\nWill return true";

        // ParamNames
        const String PARAM_Conditions = "conditions";

        #region Condition
        /**********************************************************/
        //    Condition Specific Code
        /**********************************************************/

        public static Boolean IsModuleEnabled(String system, String rulesetEntityType)
        {
            // Offered for every system and entity type.
            return true;
        }

        /// <summary>
        /// Registering the condition list parameter lets child conditions be kept and edited on
        /// this node; CheckCondition does not read it.
        /// </summary>
        public NoOpCondition()
            : base()
        {
			// All parameters MUST be registered in the constructor.

			RegisterParam(PARAM_Conditions, "", "Conditions", ParamEditorType.CONDITIONLIST, ParamBlankAction.IgnoreBlank);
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
            // Returns true whatever the child list holds, so inside a list checked by
            // ConditionUtil.CheckConditions it never causes that list to fail.
            return true;
        }
        #endregion
    }
}

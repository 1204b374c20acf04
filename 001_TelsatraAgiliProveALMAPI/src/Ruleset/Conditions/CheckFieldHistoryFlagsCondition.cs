/*
 * A ruleset condition that passes when the ALM system support reports that the history flag is
 * enabled for a comma-separated list of table names. The constructor registers the one parameter
 * with a default of three names. CheckCondition reads that value back, splits it into a list and
 * hands the list to the system support, whose answer becomes the result.
 */
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.Data;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class CheckFieldHistoryFlagsCondition : AbstractCondition
    {

        /// <summary>
        /// Only the system name decides this, and rulesetEntityType is ignored. Under "ALM" the
        /// condition is offered for every entity type, and the match is exact and case-sensitive.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        public const String SHORT_DESC = "CheckFieldHistoryFlags";
        public const String LONG_DESC = "Check that the given tableNames have the history flag enabled.";

		public const string PARAM_TableNames = "tableNames";

        public CheckFieldHistoryFlagsCondition()
        {
            RegisterParam(PARAM_TableNames, "STEP,DESSTEPS,COMPONENT_STEP", "Table Names:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override String ToString()
        {
            String tableNames = GetParamValue(PARAM_TableNames);
            return "CheckFieldHistoryFlags [" + tableNames + "]";
        }

        public override bool CheckCondition()
        {
            String tableNamesS = GetParamValue(PARAM_TableNames);
            // Split keeps spaces and empty entries, so "STEP, DESSTEPS" passes " DESSTEPS" with
            // its leading space.
            List<String> tableNames = new List<string>(tableNamesS.Split(','));
            return ((IALMSystemSupport)this.RulesetEntity.RulesetContext.SystemSupport).CheckFieldHistoryFlags(tableNames);
        }

    }
}

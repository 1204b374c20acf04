/*
 * Writes one entry to the ALM audit log as a ruleset consequence, enabled only when the system is
 * "ALM". The action and description parameters are token-parsed when the entry is written. The
 * checkbox parameter picks the phase: PreCommit writes only when it is true, and Commit writes
 * only when it is false. A run through both phases therefore writes the entry once.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Newtonsoft.Json;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
	/// <summary>
	/// This class is a ruleset consequence. Adds an entry to the Audit Log. 
	/// </summary>
	public class AddAlmAuditConsequence : AbstractConsequence
	{
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

		public const string SHORT_DESC = "Add Alm Audit Entry";
		public const string LONG_DESC = "Add a Audit entry to the Audit log\r\n" +
			"The entry's 'action' value is assigned to 'CA_' + Action Name parameter'\r\n" +
			"The entry's 'entity type' = 'COMMON_SETTINGS'";

		public const string PARAM_Action = "action";
		public const string PARAM_Description = "description";
        public const string PARAM_PerformPreCommit = "perfromPreCommit";

		public static bool IsModuleEnabled(string system, string rulesetEntityType)
		{
			return system.Equals("ALM");
		}

		///<summary>
		///Constructor for AddAlmAuditConsequence. Registers the Parameter Descriptors. 
		///</summary>
		public AddAlmAuditConsequence()
		{
			RegisterParam(PARAM_Action, "Action", "Action Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_Description, "Description", "Description", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // The default is "false", so unless the box is checked the audit entry is written
            // during Commit.
            RegisterParam(PARAM_PerformPreCommit, "false", "Perform in Pre Commit", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
		}

		public override string ToString()
		{
			return SHORT_DESC;
		}

		public override void PreCommit()
		{
            if (GetParamValueBool(PARAM_PerformPreCommit))
            {
                AddAudit();
            }
		}

		public override void Commit()
		{
            if (!GetParamValueBool(PARAM_PerformPreCommit))
            {
                AddAudit();
            }
		}

		public void AddAudit()
		{
			// Tokens are resolved at write time, so the values are whatever the ruleset context
			// holds in that phase.
			String sAction = RulesetEntity.ParseTokens(GetParamValue(PARAM_Action));
			String description = RulesetEntity.ParseTokens(GetParamValue(PARAM_Description));

			((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).AddAlmAudit("CA_" + sAction, "0", "COMMON_SETTINGS", description);
		}
	}
}

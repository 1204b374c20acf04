/*
 * Defines a ruleset consequence, offered only for the "ALM" system, that builds three combined
 * lists at commit time: allowed, active and denied unknown actions. For each list it reads a site
 * parameter through IALMSystemSupport and a project-level ruleset variable. It joins the two with
 * a comma and stores the result in a Global ruleset variable. Nine text parameters name those
 * sources and targets, three per list, each with a preset default. PreCommit does nothing, and no
 * editor behavior is overridden, so the base class handles every parameter control.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
	/// <summary>
	/// 
	/// Variable Type: NA
	/// </summary>
	public class SetupUnknownActionsConsequence : AbstractConsequence {
		public const string SHORT_DESC = "Setup Unknown Action Variables";
		public const string LONG_DESC = "Will combine Site and Project-level unknown action variables.";
		public const string PARAM_TargetAllowVarName = "targetAllowVarName";
		public const string PARAM_ProjectAllowVarName = "projectAllowVarName";
		public const string PARAM_SiteConfigAllowParamName = "siteConfigAllowParamName";

		public const string PARAM_TargetActiveVarName = "targetActiveVarName";
		public const string PARAM_ProjectActiveVarName = "projectActiveVarName";
		public const string PARAM_SiteConfigActiveParamName = "siteConfigActiveParamName";

		public const string PARAM_TargetDenyVarName = "targetDenyVarName";
		public const string PARAM_ProjectDenyVarName = "projectDenyVarName";
		public const string PARAM_SiteConfigDenyParamName = "siteConfigDenyParamName";

		public static bool IsModuleEnabled(string system, string rulesetEntityType) {
			return system.Equals("ALM");
		}

		public SetupUnknownActionsConsequence()
			: base() {
			// Each triple of defaults pairs a target variable with a project variable and a site
			// parameter. For example, ALLOW_UNKNOWN_ACTIONS is built from
			// ALM_ALLOW_UNKNOWN_ACTIONS plus PROJECT_ALLOW_UNKNOWN_ACTIONS.
			RegisterParam(PARAM_TargetAllowVarName, "ALLOW_UNKNOWN_ACTIONS", "Target Allow Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ProjectAllowVarName, "PROJECT_ALLOW_UNKNOWN_ACTIONS", "Project Allow Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SiteConfigAllowParamName, "ALM_ALLOW_UNKNOWN_ACTIONS", "Site Allow Config Param Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

			RegisterParam(PARAM_TargetActiveVarName, "ACTIVE_UNKNOWN_ACTIONS", "Target Active Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ProjectActiveVarName, "PROJECT_ACTIVE_UNKNOWN_ACTIONS", "Project Active Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SiteConfigActiveParamName, "ALM_ACTIVE_UNKNOWN_ACTIONS", "Site Active Config Param Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

			RegisterParam(PARAM_TargetDenyVarName, "DENY_UNKNOWN_ACTIONS", "Target Deny Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_ProjectDenyVarName, "PROJECT_DENY_UNKNOWN_ACTIONS", "Project Deny Variable Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
			RegisterParam(PARAM_SiteConfigDenyParamName, "ALM_DENY_UNKNOWN_ACTIONS", "Site Deny Config Param Name", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

		}

		public override string ToString() {
			return SHORT_DESC;
		}

		public override void PreCommit() {
			// NoOp
		}

		public override void Commit() {
			string targetVarName = GetParamValue(PARAM_TargetAllowVarName);
			string projectVarName = GetParamValue(PARAM_ProjectAllowVarName);
			string siteConfigParamName = GetParamValue(PARAM_SiteConfigAllowParamName);
			string siteParamValue = ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).GetSiteParamValue(siteConfigParamName);
			// The site value comes first and the comma is always inserted. Site "A,B" with project
			// "C" gives "A,B,C", an empty project value gives "A,B,", and two empty sources give
			// ",". A null from either source concatenates as empty text.
			string combinedValue = siteParamValue + "," + RulesetEntity.RulesetContext.GetVariable(projectVarName);
			// The target is always set with Global scope, whatever scope the project variable has.
			// Its earlier value is replaced, not appended to.
			RulesetEntity.RulesetContext.SetVariable(targetVarName, combinedValue, RulesetVarType.Global);

			// The active and deny blocks repeat the allow steps exactly, each with its own three
			// parameters, so a change to the join format must be made in all three places.
			targetVarName = GetParamValue(PARAM_TargetActiveVarName);
			projectVarName = GetParamValue(PARAM_ProjectActiveVarName);
			siteConfigParamName = GetParamValue(PARAM_SiteConfigActiveParamName);
			siteParamValue = ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).GetSiteParamValue(siteConfigParamName);
			combinedValue = siteParamValue + "," + RulesetEntity.RulesetContext.GetVariable(projectVarName);
			RulesetEntity.RulesetContext.SetVariable(targetVarName, combinedValue, RulesetVarType.Global);

			targetVarName = GetParamValue(PARAM_TargetDenyVarName);
			projectVarName = GetParamValue(PARAM_ProjectDenyVarName);
			siteConfigParamName = GetParamValue(PARAM_SiteConfigDenyParamName);
			siteParamValue = ((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).GetSiteParamValue(siteConfigParamName);
			combinedValue = siteParamValue + "," + RulesetEntity.RulesetContext.GetVariable(projectVarName);
			RulesetEntity.RulesetContext.SetVariable(targetVarName, combinedValue, RulesetVarType.Global);
		}
	}
}

/*
 * Fills a list variable with groups, either from a value already stored or by asking the client
 * for a group-selection dialog. Verification first resolves its parameters. It then looks for a
 * local variable named after the target with "_VAR" appended, and copies a non-empty value from
 * there into the target without requesting a dialog. Otherwise the settings go out as string
 * parameters in a thrown UIActionResponseException naming DlgManageGroupListAlmVerification. The
 * AGILIPROVE client type gets a failure message instead.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class ManageGroupListAlmVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Manage Group List-ALM";
        public const string LONG_DESC = "Manage a Group List into a Variable";

        public const string PARAM_Title = "title";
        public const string PARAM_CurrentlySelected = "currentlySelected";
        public const string PARAM_TargetListVariable = "targetListVariable";
        public const string PARAM_AllowDuplicates = "allowDuplicates";
        public const string PARAM_AllowEmpty = "allowEmpty";
        public const string PARAM_AllowRemoveCurrent = "allowRemoveCurrent";
        public const string PARAM_ExcludeGroups = "excludeGroups";
        public const string PARAM_IncludeGroups = "includeGroups";

        /// <summary>
        /// True only when system is exactly "ALM"; rulesetEntityType is ignored.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        public ManageGroupListAlmVerification()
            : base()
        {
            // Only the title has a default value; the three checkboxes default to blank and are
            // exempt from blank warnings.
            base.RegisterParam(PARAM_Title, "Select Groups...", "Dialog Title:");
            base.RegisterParam(PARAM_CurrentlySelected, "", "Currently Selected:");
            base.RegisterParam(PARAM_TargetListVariable, "", "Target Variable:");
            base.RegisterParam(PARAM_AllowDuplicates, "", "Allow Duplicates", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_AllowEmpty, "", "Allow Empty", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_AllowRemoveCurrent, "", "Allow Remove Current", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_IncludeGroups, "", "Include Groups:");
            base.RegisterParam(PARAM_ExcludeGroups, "", "Exclude Groups:");
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // The currently selected, include and exclude lists go through ParseTokens so that
            // tokens in them are resolved; the target name and title are used as entered.
            string currentlySelected = RulesetEntity.ParseTokens(GetParamValue(PARAM_CurrentlySelected));
            string targetListVar = GetParamValue(PARAM_TargetListVariable);
            // GetParamValueBool turns each checkbox value into a bool, which is later sent as
            // "True" or "False" through ToString.
            bool allowDuplicates = GetParamValueBool(PARAM_AllowDuplicates);
            bool allowEmpty = GetParamValueBool(PARAM_AllowEmpty);
            bool allowRemoveCurrent = GetParamValueBool(PARAM_AllowRemoveCurrent);
            string includeGroups = RulesetEntity.ParseTokens(GetParamValue(PARAM_IncludeGroups));
            string excludeGroups = RulesetEntity.ParseTokens(GetParamValue(PARAM_ExcludeGroups));

            // Customization Start:

            string sv = RulesetEntity.RulesetContext.GetVariable(targetListVar + "_VAR", RulesetVarType.Local);
            // Null or empty means no stored value, which leads to the dialog request in the else
            // branch.
            if (!string.IsNullOrEmpty(sv))
            {
                // The marker "#EMPTY#" stands for an empty list and sets the target to "", so an
                // empty result is told apart from no result.
                if (sv.Equals("#EMPTY#"))
                {
                    RulesetEntity.RulesetContext.SetVariable(targetListVar, "", RulesetVarType.Local);
                }
                else
                {
                    RulesetEntity.RulesetContext.SetVariable(targetListVar, sv, RulesetVarType.Local);
                }
            }
            else
            {
                string dialogClazz = "";
                // The cast requires the system support to implement IALMAgiliProveSupport.
                switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
                {
                    case ALMClientType.HPINTEGRATION:
                        dialogClazz = typeof(DlgManageGroupListAlmVerification).AssemblyQualifiedName;
                        break;
                    case ALMClientType.AGILIPROVE:
                        throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
                }

                // Customization End

                UIActionResponseException ce = UIActionResponseException.CreateCustomUI(dialogClazz);

                // Keys match the PARAM_ constants, so the dialog sees the same names this
                // verification registered.
                ce.UIActionResponse.Parameters = new Dictionary<string, string>();
                ce.UIActionResponse.Parameters.Add(PARAM_Title, GetParamValue(PARAM_Title));
                ce.UIActionResponse.Parameters.Add(PARAM_CurrentlySelected, currentlySelected);
                ce.UIActionResponse.Parameters.Add(PARAM_TargetListVariable, targetListVar);
                ce.UIActionResponse.Parameters.Add(PARAM_AllowDuplicates, allowDuplicates.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_AllowEmpty, allowEmpty.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_AllowRemoveCurrent, allowRemoveCurrent.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_IncludeGroups, includeGroups);
                ce.UIActionResponse.Parameters.Add(PARAM_ExcludeGroups, excludeGroups);
                // Throwing carries the request to the caller, and nothing after this line runs.
                throw ce;
            }
        }
    }
}

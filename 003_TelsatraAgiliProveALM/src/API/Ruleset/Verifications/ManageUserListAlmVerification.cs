/*
 * Fills a list variable with users, either from a value already stored under the target name plus
 * "_VAR" or by asking the client to show the user-selection dialog. A non-empty stored value is
 * copied into the target, with "#EMPTY#" becoming an empty string, and no dialog is requested.
 * Otherwise the settings are sent as strings in a thrown UIActionResponseException naming
 * DlgManageUserListAlmVerification. The AGILIPROVE client type gets a failure message instead.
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
    public class ManageUserListAlmVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Manage User List-ALM";
        public const string LONG_DESC = "Manage a User List into a Variable";


        public const string PARAM_CurrentlySelected = "currentlySelected";
        public const string PARAM_TargetListVariable = "targetListVariable";
        public const string PARAM_AllowEmpty = "allowEmpty";
        public const string PARAM_AllowRemoveCurrent = "allowRemoveCurrent";
        public const string PARAM_ShowGroupFilter = "showGroupFilter";
        public const string PARAM_ExcludeGroups = "excludeGroups";

        /// <summary>
        /// True only when system is exactly "ALM"; the entity type is not checked.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Every parameter defaults to blank, and the checkboxes are exempt from blank warnings.
        /// </summary>
        public ManageUserListAlmVerification()
            : base()
        {
            base.RegisterParam(PARAM_CurrentlySelected, "", "Currently Selected:");
            base.RegisterParam(PARAM_TargetListVariable, "", "Target Variable:");
            base.RegisterParam(PARAM_AllowEmpty, "", "Allow Empty", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_AllowRemoveCurrent, "", "Allow Remove Current", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ShowGroupFilter, "", "Show Group Filter", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_ExcludeGroups, "", "Exclude Groups:");
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void Verification()
        {
            // Only the currently selected list goes through ParseTokens; excludeGroups and the
            // target name are passed as entered.
            string currentlySelected = RulesetEntity.ParseTokens(GetParamValue(PARAM_CurrentlySelected));
            string targetListVar = GetParamValue(PARAM_TargetListVariable);
            bool allowEmpty = GetParamValueBool(PARAM_AllowEmpty);
            bool allowRemoveCurrent = GetParamValueBool(PARAM_AllowRemoveCurrent);
            bool showGroupFilter = GetParamValueBool(PARAM_ShowGroupFilter);
            string excludeGroups = GetParamValue(PARAM_ExcludeGroups);

            // Customized Section Start
            string sv = RulesetEntity.RulesetContext.GetVariable(targetListVar + "_VAR", RulesetVarType.Local);
            // Null or empty means nothing is stored yet, so the dialog is requested.
            if (!string.IsNullOrEmpty(sv))
            {
                // "#EMPTY#" marks a stored empty list, so the target becomes "".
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
                        dialogClazz = typeof(DlgManageUserListAlmVerification).AssemblyQualifiedName;
                        break;
                    case ALMClientType.AGILIPROVE:
                        throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here");
                }

                // Customization End
                UIActionResponseException ce = UIActionResponseException.CreateCustomUI(dialogClazz);
                // Booleans are sent as "True" or "False", and list values as strings under the
                // PARAM_ keys.
                ce.UIActionResponse.Parameters = new Dictionary<string, string>();
                ce.UIActionResponse.Parameters.Add(PARAM_CurrentlySelected, currentlySelected);
                ce.UIActionResponse.Parameters.Add(PARAM_TargetListVariable, targetListVar);
                ce.UIActionResponse.Parameters.Add(PARAM_AllowEmpty, allowEmpty.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_AllowRemoveCurrent, allowRemoveCurrent.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_ShowGroupFilter, showGroupFilter.ToString());
                ce.UIActionResponse.Parameters.Add(PARAM_ExcludeGroups, excludeGroups);
                // The throw is the only way the dialog request leaves this method.
                throw ce;
            }
        }
    }
}

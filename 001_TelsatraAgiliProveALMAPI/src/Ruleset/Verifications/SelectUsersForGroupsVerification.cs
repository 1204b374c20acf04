/*
 * Collects users for a set of groups and copies the answer into a user-email transaction variable.
 * Verification reads the group value from the variable named by groupVariable and looks up the
 * transaction variable named userEmailVariable + "_" + that value. When that variable holds an
 * answer, it is copied into the variable named by userEmailVariable, and the marker #SKIP# is
 * turned into an empty value. When it is empty, a custom-UI exception is thrown carrying the
 * required text, the group list, the project users as JSON and the display flags, so the dialog
 * can supply the answer for the next run.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    public class SelectUsersForGroupsVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Select Users For Groups";
        public const string LONG_DESC = "";

        public const string PARAM_Required = "required";
        public const string PARAM_GroupVariable = "groupVariable";
        public const string PARAM_UserEmailVariable = "userEmailVariable";
        public const string PARAM_ShowGroup = "showGroup";
        public const string PARAM_AllowUserMultiple = "allowUserMultiple";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Enabled only on ALM for Req entities.
            if(system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req"))
                {
                    return true;
                }
            }
            return false;
        }

        public SelectUsersForGroupsVerification()
        {
            // Required rejects a blank value and is token-expanded before it is sent to the
            // dialog.
            RegisterParam(
                PARAM_Required, "", "Required", ParamEditorType.TEXTBOX,ParamBlankAction.ErrorOnBlank);

            // The defaults are variable names, not values. REQ_SME_PENDING is looked up to find
            // the groups, and EMAIL_USERS names the output variable.
            RegisterParam(
                PARAM_GroupVariable, "REQ_SME_PENDING", "Group Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(
              PARAM_ShowGroup, true.ToString(), "Show Group", ParamEditorType.COMBOBOX, ParamBlankAction.ErrorOnBlank);

            RegisterParam(
                PARAM_UserEmailVariable, "EMAIL_USERS", "User Email Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(
                PARAM_AllowUserMultiple, true.ToString(), "Allow Same User on Multiple Groups", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void Verification()
        {
            string required = RulesetEntity.ParseTokens(GetParamValue(PARAM_Required));
            // The value of the variable named by groupVariable becomes varGroup, and it is also
            // what the dialog receives as groupList.
            string varGroup = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_GroupVariable));
            string varUserEmail = GetParamValue(PARAM_UserEmailVariable);

            // Example: with userEmailVariable EMAIL_USERS and a group value of SME, the answer is
            // read from EMAIL_USERS_SME.
            string varUser = RulesetEntity.RulesetContext.GetVariable(varUserEmail + "_" + varGroup,RulesetVarType.Transaction);

            if(!varUser.Equals(""))
            {
                // #SKIP# records that an answer was given but no users were chosen. The target is
                // cleared so later steps see an empty value rather than the marker.
                if (varUser.Equals("#SKIP#"))
                    RulesetEntity.RulesetContext.SetVariable(varUserEmail, "", RulesetVarType.Transaction);
                else
                    RulesetEntity.RulesetContext.SetVariable(varUserEmail, varUser, RulesetVarType.Transaction);
            }
            else
            {
                string dlgFullname = "";
                switch (
                    ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
                {
                    case ALMClientType.HPINTEGRATION:
                        dlgFullname = typeof(DlgSelectUsersForGroups).AssemblyQualifiedName;
                        break;
                    case ALMClientType.AGILIPROVE:
                        dlgFullname = "select-users-for-groups";
                        break;
                }

                UIActionResponseException exception = UIActionResponseException.CreateCustomUI(dlgFullname);

                IALMSystemEntitySupport almSS = (IALMSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;


                // A fresh dictionary replaces any previous parameters. Add throws on a duplicate
                // key, and each key added here is distinct.
                exception.UIActionResponse.Parameters = new Dictionary<string, string>();
                exception.UIActionResponse.Parameters.Add(PARAM_Required, required);
                exception.UIActionResponse.Parameters.Add("groupList", varGroup);

                // This list is not filtered by group; the whole project user list goes to the
                // dialog.
                List<AlmUserInfo> userList = almSS.ALMSystemSupport.GetProjectUsers();

                exception.UIActionResponse.Parameters.Add("userList", JsonConvert.SerializeObject(userList));
                exception.UIActionResponse.Parameters.Add(PARAM_UserEmailVariable, varUserEmail);
                // Reading the flags with GetParamValueBool and then calling ToString normalises
                // them to "True" or "False" before they reach the dialog.
                exception.UIActionResponse.Parameters.Add(PARAM_ShowGroup, GetParamValueBool(PARAM_ShowGroup).ToString());

                exception.UIActionResponse.Parameters.Add(PARAM_AllowUserMultiple, GetParamValueBool(PARAM_AllowUserMultiple).ToString());

                // The exception is thrown only while no answer exists for this key, so the dialog
                // shows until it writes one.
                throw exception;
            }
        }
    }
}

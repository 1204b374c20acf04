/*
 * On its first run in a local context, this verification asks the client to open a dialog for
 * picking several project users. It gets the project's users and, when a group is configured,
 * keeps only members of that group. It then sends them as JSON, along with the dialog title, the
 * initially selected text and the target variable name. Those last two are resolved through token
 * parsing. As with the other dialog verifications, the request is made by throwing a
 * UIActionResponseException that names the dialog type.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Telsatra.AgiliProve.Core.Ruleset.Verifications.Attributes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications {

    [AgiliProveVersion("7.1.0.0")]
    public class SelectMultipleUsersVerification : AbstractVerification {

        public const String SHORT_DESC = "Select Multiple Users Verification";
        public const String LONG_DESC = "Will ask the user to select users\r\nWill have a transactional variable 'UserList'\r\nWill have a transactional variable 'UserListTitle'\r\nExpects transactional variable 'SelectedUser' to be set";

        public const String PARAM_OnlyGroup = "onlyGroup";
        public const String PARAM_DialogTitle = "dialogTitle";
        public const String PARAM_InitiallySelected = "initiallySelected";
        public const String PARAM_TargetVariable = "targetVariable";

        /// <summary>
        /// This is the parameter key under which the JSON user list is sent.
        /// </summary>
        public const String ITM_UserList = "UserList";

        public static bool IsModuleEnabled(String system, String rulesetEntityType) {
            if (system.Equals("ALM")) {
                // By De Morgan's law, the negated conjunction is true when the entity type equals
                // any of Req, Component, Resource, Test, TestSet or Run, and Defect is added by
                // the final OR. For example, "Test" makes the inner conjunction false, so its
                // negation is true, while "Release" makes every part false.
                if (!(!rulesetEntityType.Equals("Req") && !rulesetEntityType.Equals("Component") && !rulesetEntityType.Equals("Resource") && !rulesetEntityType.Equals("Test") && !rulesetEntityType.Equals("TestSet") && !rulesetEntityType.Equals("Run")) || rulesetEntityType.Equals("Defect")) {
                    return true;
                }
            }
            return false;
        }

        public SelectMultipleUsersVerification() : base() {
            // An empty group applies no filter. The target variable defaults to "SelectedUsers"
            // and the title to "Select Users".
            base.RegisterParam(PARAM_OnlyGroup, "", "Only Group", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_DialogTitle, "Select Users", "Dialog Title", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_InitiallySelected, "", "Initially Selected", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_TargetVariable, "SelectedUsers", "Target Variable", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString() {
            return SHORT_DESC;
        }

        public override void Verification() {
            // Unlike the other dialog verifications, this guard treats any non-empty flag value as
            // shown, and it stores "TRUE" rather than "True".
            if(RulesetEntity.RulesetContext.GetVariable("SelectMultipleUsersVerification", RulesetVarType.Local).Length > 0) return;
            RulesetEntity.RulesetContext.SetVariable("SelectMultipleUsersVerification", "TRUE", RulesetVarType.Local);


            String type = RulesetEntity.RulesetEntityType;

            IALMSystemEntitySupport rse = (IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            String entityId = RulesetEntity.SystemEntitySupport.Id;
            // Users come from the project through the ALM system support reached by casting the
            // entity's support object.
            List<AlmUserInfo> users = rse.ALMSystemSupport.GetProjectUsers();
            String onlyGroup = GetParamValue(PARAM_OnlyGroup);
            if (!String.IsNullOrEmpty(onlyGroup)) {
                // A user is kept only when its Groups collection contains the configured group
                // text; with no match, an empty list is sent.
                users = users.Where(o => o.Groups.Contains(onlyGroup)).ToList();
            }
            // Both values go through ParseTokens, so tokens in them are resolved, while the dialog
            // title is sent as stored.
            String targetVariable = RulesetEntity.ParseTokens(GetParamValue(PARAM_TargetVariable));
            String initiallySelected = RulesetEntity.ParseTokens(GetParamValue(PARAM_InitiallySelected));

            String ctrlTypeName = "";
            // HPINTEGRATION selects DlgSelectMultipleUsers. AGILIPROVE throws a configuration
            // failure message, and any other client type leaves the type name empty.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    ctrlTypeName = typeof(DlgSelectMultipleUsers).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented", "There is an issue with the system Configuration", "Please contact your administration with the details on how you got here", "", null);
                default:
                    break;
            }

            UIActionResponseException ex = UIActionResponseException.CreateCustomUI(ctrlTypeName);
            ex.UIActionResponse.Parameters = new Dictionary<String, String>();
            // The filtered user list is serialized with Json.NET into a single string value,
            // because the parameter map holds only strings.
            ex.UIActionResponse.Parameters.Add(ITM_UserList, JsonConvert.SerializeObject(users));
            ex.UIActionResponse.Parameters.Add(PARAM_DialogTitle, GetParamValue(PARAM_DialogTitle));
            ex.UIActionResponse.Parameters.Add(PARAM_InitiallySelected, initiallySelected);
            ex.UIActionResponse.Parameters.Add(PARAM_TargetVariable, targetVariable);

            throw ex;
        }

    }

}

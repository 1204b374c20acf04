/*
 * Asks the user to pick a user, unless the transaction already holds a selection. Verification
 * returns when the SelectedUser transaction variable is non-empty. Otherwise it loads the project
 * users from ALM system support and, when onlyGroup is set, keeps only users whose Groups contain
 * it. It stores the list as JSON, along with the dialog title and the two UI flags, in transaction
 * variables. It then throws a custom-UI response naming a dialog that fits the client type, and
 * the dialog is expected to fill SelectedUser so the next run passes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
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
    public class SelectUserVerification : AbstractVerification
    {
        public const string SHORT_DESC = "Select User Verification";
        public const string LONG_DESC =
            "Will ask the user to select a user\r\n" +
            "Will have a transactional variable 'UserList'\r\n" +
            "Will have a transactional variable 'UserListTitle'\r\n" +
            "Expects transactional variable 'SelectedUser' to be set";

        public const string PARAM_OnlyGroup = "onlyGroup";
        public const string PARAM_DialogTitle = "dialogTitle";
        public const string PARAM_UIRequireSelection = "uiReuqireSelection";
        public const string PARAM_AllowOptional = "uiAllowOptional";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Enabled only on ALM, for Req, Component, Resource, Test, TestSet, Run and Defect
            // entities.
            if(system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Req") || rulesetEntityType.Equals("Component") 
                    || rulesetEntityType.Equals("Resource") || rulesetEntityType.Equals("Test") 
                    || rulesetEntityType.Equals("TestSet")
                    || rulesetEntityType.Equals("Run")
                    || rulesetEntityType.Equals("Defect"))
                {
                    return true;
                }
            }
            return false;
        }

        public SelectUserVerification()
        {
            RegisterParam(
                PARAM_OnlyGroup, "", "Only Group", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(PARAM_DialogTitle, "", "Dialog Title", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            // The two flags default to the text of bool.ToString ("True" and "False") and are
            // picked from a combo box.
            RegisterParam(
                PARAM_UIRequireSelection, true.ToString(), "UI Require Selection", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(
                PARAM_AllowOptional, false.ToString(), "Allow Optional", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
            
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }
        public override void Verification()
        {
            // A non-empty SelectedUser is what ends the second pass after the dialog without
            // asking again. Length is read straight off the result, so GetVariable must not return
            // null here.
            if (this.RulesetEntity.RulesetContext.GetVariable("SelectedUser",RulesetVarType.Transaction).Length > 0)
                return;

            string entityType = this.RulesetEntity.RulesetEntityType;
            IALMSystemEntitySupport almSS = (IALMSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;
            string id = this.RulesetEntity.SystemEntitySupport.Id;

            List<AlmUserInfo> userList = almSS.ALMSystemSupport.GetProjectUsers();
            string onlyGroup = GetParamValue(PARAM_OnlyGroup);
            // A blank or missing onlyGroup keeps every project user. The filter may leave an empty
            // list, which is still serialized and shown.
            if(!string.IsNullOrEmpty(onlyGroup))
            {
                userList = userList.Where(o => o.Groups.Contains(onlyGroup)).ToList();
            }

            // Newtonsoft serializes the list, so an empty list is stored as "[]". The dialog reads
            // this variable rather than receiving the list directly.
            this.RulesetEntity.RulesetContext.SetVariable(
                "UserList",JsonConvert.SerializeObject(userList), 
                RulesetVarType.Transaction);

            this.RulesetEntity.RulesetContext.SetVariable(
                "UserListTitle", GetParamValue(PARAM_DialogTitle), RulesetVarType.Transaction);

            // Both flags are passed on as the raw parameter text, without parsing them as
            // booleans.
            this.RulesetEntity.RulesetContext.SetVariable(
                "UIRequireSelection", GetParamValue(PARAM_UIRequireSelection), RulesetVarType.Transaction);

            this.RulesetEntity.RulesetContext.SetVariable(
                "AllowOptional", GetParamValue(PARAM_AllowOptional), RulesetVarType.Transaction);
           
            string dlgFullname = "";
            // HPINTEGRATION gets the assembly-qualified name of the WinForms dialog type, and
            // AGILIPROVE gets the key "select-user". Any other client type leaves the name empty,
            // and the exception below is still thrown.
            switch (
                ((IALMAgiliProveSupport)this.RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    dlgFullname = typeof(DlgSelectUser).AssemblyQualifiedName;
                    break;
                case ALMClientType.AGILIPROVE:
                    dlgFullname = "select-user";
                    break;
            }

            // The throw is how control returns to the caller to show the dialog. It happens on
            // every run until SelectedUser has a value.
            throw UIActionResponseException.CreateCustomUI(dlgFullname);
        }
    }
}

/*
 * Checks that a user belongs to no group outside an allowed list, and on failure stores the
 * offending group names in a ruleset variable. The user name and the list are token-resolved. The
 * user's groups come from the ruleset context's system support. The list text is split into
 * trimmed names, and each of the user's groups is looked up in that list by exact, case-sensitive
 * string match. The result is true when nothing is left over. A user with no groups passes. A
 * blank allowed list makes every group invalid.
 */
namespace Telsatra.AgiliProve.Core.Ruleset.Conditions {
    using Telsatra.AgiliProve.Core.API.Enums;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    /// <summary>
    /// Make sure the user only belongs to the defined groups.
    /// </summary>
    public class OnlyMemberOfGroupsCondition : AbstractCondition {
        public const string SHORT_DESC = "Only Member of Groups";
        public const string LONG_DESC = "Make sure user only belongs to defined groups.  Invalid groups will be placed into the Invalid Group variable.";

        public const String PARAM_UserName = "userName";
        public const String PARAM_GroupList = "groupList";
        public const String PARAM_InvalidGroupVariable = "invalidGroupVariable";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return true;
        }

        public OnlyMemberOfGroupsCondition() {
            // The user name defaults to the #UserName# token, so a new condition checks whoever
            // the ruleset is running for unless changed.
            RegisterParam(PARAM_UserName, "#UserName#", "User Name to Check:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_GroupList, "", "Group List:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            RegisterParam(PARAM_InvalidGroupVariable, "", "Invalid Group Variable:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        public override string Name {
            get {
                return SHORT_DESC;
            }
        }

        public override String ToString() {
            return SHORT_DESC + "<<" + GetParamValue(PARAM_UserName) + ">>";
        }

        public override bool CheckCondition() {
            String userName = RulesetEntity.ParseTokens(GetParamValue(PARAM_UserName));
            List<String> userGroups = RulesetEntity.RulesetContext.SystemSupport.GetUserGroups(userName);
            String groupList = RulesetEntity.ParseTokens(GetParamValue(PARAM_GroupList));
            List<String> invalidGroupList = new List<string>();
            // Commas, semicolons and line breaks all separate names, and empty pieces are dropped.
            // For example, "Dev, QA;\r\nOps" yields Dev, QA and Ops. The user's own group names
            // are not trimmed.
            String[] allowedGroups = groupList.Split(new char[] { ',', ';', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Select(g => g.Trim()).ToArray();
            foreach(String groupName in userGroups){
                // Each listed name is matched whole, not as a substring of the list text,
                // so a group named "Dev" does not pass when the list holds "DevOps".
                if(!(allowedGroups.Contains(groupName))) {
                    invalidGroupList.Add(groupName);
                }
            }
            if(invalidGroupList.Count > 0) {
                // The variable parameter is not token-resolved. A value written as "#Bad#" has its
                // # delimiters stripped so the variable Bad is set rather than one named with the
                // hashes.
                String var = GetParamValue(PARAM_InvalidGroupVariable);
                if (var.StartsWith("#") && var.EndsWith("#")) {
                    var = StringExtensions.GetTextBetween(var, "#", "#");
                }
                // Invalid groups are joined with ", " and stored as a local variable. The variable
                // is only written on failure.
                RulesetEntity.RulesetContext.SetVariable(var, String.Join(", ", invalidGroupList), RulesetVarType.Local);
                return false;
            }
            return true;
        }
    }
}

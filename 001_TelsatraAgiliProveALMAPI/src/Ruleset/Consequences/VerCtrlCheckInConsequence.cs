/*
 * Defines a consequence that checks a requirement, component, resource or test into ALM version
 * control after the ruleset has committed. All the work happens in PostCommit. It expands the
 * comment and the perform flag, then calls CheckIn through the entity-support interface that
 * matches the entity type. The default perform value is the token for the variable that
 * VerCtrlCheckOutConsequence sets by default, so used together they check in what was checked out.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System.Diagnostics.CodeAnalysis;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
    public class VerCtrlCheckInConsequence : Core.Ruleset.Consequences.AbstractConsequence {
        public const string SHORT_DESC = "Check In Entity";
        public const string LONG_DESC = "Will attempt to check in the selected entity";

        public const string PARAM_PerformCheckIn     = "performCheckIn";
        public const string PARAM_CheckInComment     = "checkInComment";
        public const string PARAM_AllowAlreadyCheckedIn = "allowAlreadyCheckedIn";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            if (system.Equals("ALM")) {
                if (rulesetEntityType.Equals("Req") || 
                    rulesetEntityType.Equals("Component") || 
                    rulesetEntityType.Equals("Resource") || 
                    rulesetEntityType.Equals("Test")) {
                    return true;
                }
            }
            return false;
        }

        public VerCtrlCheckInConsequence()
            : base() {
            // The default is a token, so whether to check in is decided at run time from the
            // check-out variable.
            RegisterParam(PARAM_PerformCheckIn        , "#IACheckOutPerformed#", "Perform Check In"       , Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_CheckInComment        , "", "Check In Comment"       , Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            // When checked, this flag is passed to CheckIn as its second argument, next to the
            // comment.
            RegisterParam(PARAM_AllowAlreadyCheckedIn , bool.FalseString, "Allow Already Checked In", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }

        public override string ToString() { return $"Check In Entity <<{GetParamValue(PARAM_PerformCheckIn)}>>";}

        public override void PreCommit() { }
        /// <summary>
        /// Check-in is left to PostCommit so that it follows the commit.
        /// </summary>
        public override void Commit() { }

        public override void PostCommit() { 
            string comment = RulesetEntity.ParseTokens(GetParamValue(PARAM_CheckInComment));
            bool   alreadyCheckedInOk = GetParamValueBool(PARAM_AllowAlreadyCheckedIn);
            string perform = RulesetEntity.ParseTokens(GetParamValue(PARAM_PerformCheckIn));
            bool   check = false;
            // bool.TryParse ignores case and surrounding white space; when parsing fails, check
            // stays false but parsed is false.
            bool   parsed = bool.TryParse(perform, out check);
            // Check-in runs when the text is true or is not a bool at all; only a value that
            // parses as false skips it. Example: "False" skips, while "True", "" and "yes" all
            // check in.
            if (check || !parsed) {
                // Other entity types match no case and nothing happens; IsModuleEnabled offers
                // this only for these four ALM types.
                switch (RulesetEntity.RulesetEntityType) {
                    case "Req":       ((IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckIn(comment, alreadyCheckedInOk); break;
                    case "Component": ((IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckIn(comment, alreadyCheckedInOk); break;
                    case "Resource":  ((IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckIn(comment, alreadyCheckedInOk); break;
                    case "Test":      ((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckIn(comment, alreadyCheckedInOk); break;
                }
            }
        }
    }
}

/*
 * Defines a consequence that checks out a requirement, component, resource or test before the
 * ruleset commits, and undoes that check-out on rollback. PreCommit calls CheckOut through the
 * interface matching the entity type. It then stores whether a check-out happened as a local
 * ruleset variable named by a parameter. Rollback reads that variable back, so it relies on
 * PreCommit having run first in the same context. It undoes only a check-out that happened. Commit
 * does nothing.
 */
using System.Diagnostics.CodeAnalysis;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences {
    public class VerCtrlCheckOutConsequence : Core.Ruleset.Consequences.AbstractConsequence {
        public const string SHORT_DESC = "Check Out Entity";
        public const string LONG_DESC = "Will attempt to check out the selected entity\nIf it gets checked out, the Check Out Variable will be set to true\nIf it does not get checked out, the Check Out Variable will be set to false";

        public const string PARAM_CheckOutVariable = "checkOutVariable";
        public const string PARAM_CheckOutComment = "checkOutComment";
        public const string PARAM_AllowAlreadyCheckedOut = "allowAlreadyCheckedOut";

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

        public VerCtrlCheckOutConsequence()
            : base() {
            // The default variable name matches the token used as the default by
            // VerCtrlCheckInConsequence.
            RegisterParam(PARAM_CheckOutVariable, "IACheckOutPerformed", "Check Out Variable", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_CheckOutComment, "", "Check Out Comment", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_AllowAlreadyCheckedOut, false.ToString(), "Allow Already Checked Out", Core.API.Enums.ParamEditorType.CHECKBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
        }

        public override string ToString() { return "Check Out Entity <<" + GetParamValue(PARAM_CheckOutVariable) + ">>"; }

        public override void PreCommit() {
            // Unlike the check-in comment, this comment is used as stored, without token
            // expansion.
            string comment = GetParamValue(PARAM_CheckOutComment);
            bool checkedOk = GetParamValueBool(PARAM_AllowAlreadyCheckedOut);
            // Stays false for an entity type outside the four cases, so the variable is still
            // written and a rollback undoes nothing.
            bool wasCheckedOut = false;
            switch (RulesetEntity.RulesetEntityType) {
                // The out argument reports whether this call really checked the entity out, which
                // can be false when it was already checked out and that is allowed.
                case "Req":       ((IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckOut(comment, checkedOk, out wasCheckedOut); break;
                case "Component": ((IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckOut(comment, checkedOk, out wasCheckedOut); break;
                case "Resource":  ((IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckOut(comment, checkedOk, out wasCheckedOut); break;
                case "Test":      ((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).CheckOut(comment, checkedOk, out wasCheckedOut); break;
            }
            // Written on every PreCommit as "True" or "False" from bool.ToString, which TryParse
            // in Rollback and in the check-in consequence reads back.
            RulesetEntity.RulesetContext.SetVariable(GetParamValue(PARAM_CheckOutVariable), wasCheckedOut.ToString(), Core.API.Enums.RulesetVarType.Local);
        }

        public override void Commit() {
        }

        public override void Rollback() {
            // Read from the same local variable that PreCommit wrote.
            string wasCheckedOut = RulesetEntity.RulesetContext.GetVariable(GetParamValue(PARAM_CheckOutVariable), Core.API.Enums.RulesetVarType.Local);
            bool wasCheckedOutBool = false;
            // A missing or unparsable value leaves the flag false, so nothing is undone.
            bool.TryParse(wasCheckedOut, out wasCheckedOutBool);
            if (wasCheckedOutBool) {
                // Only a check-out recorded as performed is reversed, so an entity that was
                // already checked out beforehand is left checked out.
                switch (RulesetEntity.RulesetEntityType) {
                    case "Req":       ((IRequirementSystemEntitySupport)RulesetEntity.SystemEntitySupport).UndoCheckOut(true); break;
                    case "Component": ((IComponentSystemEntitySupport)RulesetEntity.SystemEntitySupport).UndoCheckOut(true); break;
                    case "Resource":  ((IResourceSystemEntitySupport)RulesetEntity.SystemEntitySupport).UndoCheckOut(true); break;
                    case "Test":      ((ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport).UndoCheckOut(true); break;
                }
            }
        }
    }
}

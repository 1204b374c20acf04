/*
 * Removes the test coverage links from an ALM requirement, and can add a comment about the removed
 * items. PreCommit locks the requirement and turns any lock failure into a UI message exception,
 * which stops the rule before anything is changed. Commit resolves the comment parameter's tokens,
 * derives the two flags and hands them to RemoveTestCoverage on the requirement support object.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Enums;
using log4net;
using System.Reflection;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class RemoveCoverageFromReqConsequence : AbstractConsequence
    {
        private static ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string SHORT_DESC = "Remove Coverage from Requirement";
        public const string LONG_DESC = "Will test coverages from the selected requirement\nCan add comment for items that were removed";

        public const String PARAM_AddComment = "addComment";
        public const String PARAM_Prepend = "prepend";

        /// <summary>
        /// Both checks are exact, case-sensitive matches: system "ALM" and entity type "Req".
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
                if (rulesetEntityType.Equals("Req"))
                    return true;
            return false;
        }

        public RemoveCoverageFromReqConsequence()
            : base()
        {
            // The default is a #…# token that ParseTokens resolves when Commit runs.
            this.RegisterParam(PARAM_AddComment, "#REQ_CANCELLED_REMOVE_COVERAGE_COMMENT#", "Add Comment", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Stored as "True", so GetParamValueBool reads it as true unless someone edits it.
            this.RegisterParam(PARAM_Prepend, true.ToString(), "Prepend to Comment", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            // The cast throws InvalidCastException if the entity is not backed by
            // RequirementSystemEntitySupport.
            RequirementSystemEntitySupport sysSupport = (RequirementSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;
            try
            {
                sysSupport.LockObject();
            }
            catch (Exception e)
            {
                // The message carries the original error text and keeps the exception as its inner
                // exception. It is logged as a warning and then thrown.
                UIActionResponseException uiException = UIActionResponseException.CreateFailedShowMessage("Lock Requirement Failed", "Failed to Lock Requirement", "", e.Message, e);
                _logger.Warn(uiException.Message, uiException);
                throw uiException;
            }
        }

        public override void Commit()
        {
            RequirementSystemEntitySupport sysSupport = (RequirementSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            String paramValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_AddComment));
            bool addComment = false;
            // Only the first letter of the resolved text counts, and case is ignored. "yes" or "Y"
            // gives true, while "No" or an empty result gives false.
            if (paramValue.ToUpper().StartsWith("Y"))
                addComment = true;

            bool prepend = GetParamValueBool(PARAM_Prepend);

            sysSupport.RemoveTestCoverage(addComment, prepend);
        }
    }
}

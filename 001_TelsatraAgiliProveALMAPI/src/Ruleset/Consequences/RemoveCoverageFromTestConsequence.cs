/*
 * Removes the requirement coverage links from an ALM test, and can add a comment about the removed
 * items. PreCommit locks the test and turns any lock failure into a UI message exception, so
 * nothing is changed once the lock fails. Commit resolves the comment parameter's tokens into a
 * yes/no flag, reads the prepend flag and passes both to RemoveReqCoverage on the test support
 * object.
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
    /// <summary>
    /// Module to remove coverage links from Test 
    /// </summary>
    public class RemoveCoverageFromTestConsequence : AbstractConsequence
    {
        private static ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const string SHORT_DESC = "Remove Coverage from Test";
        public const string LONG_DESC = "Will remove requirement coverages from the selected test\nCan add comment for items that were removed";

        public const String PARAM_AddComment = "addComment";
        public const String PARAM_Prepend = "prepend";

        /// <summary>
        /// Both checks are exact, case-sensitive matches: system "ALM" and entity type "Test".
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
                if (rulesetEntityType.Equals("Test"))
                    return true;
            return false;
        }

        public RemoveCoverageFromTestConsequence()
            : base()
        {
            // The default is a #…# token that ParseTokens resolves when Commit runs.
            this.RegisterParam(PARAM_AddComment, "#TEST_CANCELLED_REMOVE_COVERAGE_COMMENT#", "Add Comment", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            // Stored as "True", so prepending is on unless someone edits it.
            this.RegisterParam(PARAM_Prepend, true.ToString(), "Prepend to Comment", ParamEditorType.COMBOBOX, ParamBlankAction.IgnoreBlank);
        }

        public override String ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
            // The cast throws InvalidCastException if the entity is not backed by
            // TestSystemEntitySupport.
            TestSystemEntitySupport sysSupport = (TestSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;
            try
            {
                sysSupport.LockObject();
            }
            catch (Exception e)
            {
                // The first argument gives the message title "Lock Requirement Failed" even for a
                // test, and the detail text says "Failed to Lock Test". The original error text
                // and exception are kept before the exception is logged and thrown.
                UIActionResponseException uiException = UIActionResponseException.CreateFailedShowMessage("Lock Requirement Failed", "Failed to Lock Test", "", e.Message, e);
                _logger.Warn(uiException.Message, uiException);
                throw uiException;
            }
        }

        public override void Commit()
        {
            TestSystemEntitySupport sysSupport = (TestSystemEntitySupport)this.RulesetEntity.SystemEntitySupport;

            String paramValue = RulesetEntity.ParseTokens(GetParamValue(PARAM_AddComment));
            bool addComment = false;
            // Only the first letter of the resolved text counts, and case is ignored. "yes" gives
            // true, while "No" or an empty string gives false.
            if (paramValue.ToUpper().StartsWith("Y"))
                addComment = true;

            bool prepend = GetParamValueBool(PARAM_Prepend);

            sysSupport.RemoveReqCoverage(addComment, prepend);
        }

    }
}

/*
 * Blocks a rule action on a test when the test's currently selected configuration already has
 * runs. Verification casts the entity support to ITestSystemEntitySupport and calls ConfigHasRuns.
 * If runs exist, it throws a failed message built from the two parameters after token expansion.
 * When there are no runs it returns, and the verification passes.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Const;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Utilities.Attributes;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications
{
    /// <summary>
    /// No Run for test Verification class.
    /// Implements the <see cref="AbstractVerification" />
    /// </summary>
    /// <seealso cref="AbstractVerification" />
    public class NoRunForTestConfigVerification : AbstractVerification
    {
        public const string SHORT_DESC = "No Run for Test Configuration";
        public const string LONG_DESC = "Verifys ok if there are no runs for currently selected configuration";

        public const string PARAM_ErrorMessage = "errorMessage";
        public const string PARAM_ErrorDetails = "errorDetails";

        /// <summary>
        /// Offered only for Test entities on the ALM system.
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals(ALMSystemType.ALM.ToString()))
            {
                if (rulesetEntityType.Equals(RulesetEntityType.Test))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// default constructor, registers inputs
        /// </summary>
        public NoRunForTestConfigVerification() : base()
        {
            // The message warns when left blank; the details may be empty.
            base.RegisterParam(PARAM_ErrorMessage, "", "Error Message", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.WarnOnBlank);
            base.RegisterParam(PARAM_ErrorDetails, "", "Error Details", Core.API.Enums.ParamEditorType.TEXTBOX, Core.API.Enums.ParamBlankAction.IgnoreBlank);
        }

        /// <summary>
        /// Appends the configured message without token expansion, so rule lists show the raw text,
        /// tokens included.
        /// </summary>
        public override string ToString()
        {
            return "No Run for Test Configuration - " + GetParamValue(PARAM_ErrorMessage);
        }


        /// <summary>
        /// If criteria not met, throws verification exception.
        /// </summary>
        public override void Verification()
        {
            // The cast relies on IsModuleEnabled restricting this rule to test entities.
            ITestSystemEntitySupport t = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            if (t.ConfigHasRuns())
            {
                // Tokens are expanded at the moment of failure, so the text reflects the entity's
                // current state.
                throw UIActionResponseException.CreateFailedShowMessage("Operation Prevented",
                    RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorMessage)),
                    RulesetEntity.ParseTokens(GetParamValue(PARAM_ErrorDetails)));
            }
        }
    }
}

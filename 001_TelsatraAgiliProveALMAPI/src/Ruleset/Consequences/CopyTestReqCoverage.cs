/*
 * Copies the requirement coverage of one test to another. Both ids come from parameters that may
 * contain tokens, which Commit resolves with ParseTokens before calling CopyReqCoverage on the
 * test entity support. PreCommit does nothing.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.API.Models;



namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CopyTestReqCoverage : AbstractConsequence
    {
        public const string SHORT_DESC = "Copy Test Req Coverage";
        public const string LONG_DESC = "Copy one test's requirement coverage to another test.";

        public const string PARAM_SourceTestId = "sourceTestId";
        public const string PARAM_TargetTestId = "targetTestId";


        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Test";
        }

        public CopyTestReqCoverage()
        {
            // Both parameters default to empty and are allowed to be blank, so no id is required
            // at configuration time.
            RegisterParam(PARAM_SourceTestId, "", "Source Test Id", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
            RegisterParam(PARAM_TargetTestId, "", "Target Test Id", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {
        }

        public override void Commit()
        {
            // Tokens are resolved when the consequence runs, so ids can come from ruleset
            // variables set earlier in the same run.
            string sourceTestId = RulesetEntity.ParseTokens(GetParamValue(PARAM_SourceTestId));
            string targetTestId = RulesetEntity.ParseTokens(GetParamValue(PARAM_TargetTestId));
            ITestSystemEntitySupport tSupport = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;
            tSupport.CopyReqCoverage(sourceTestId, targetTestId, true);
        }
    }
}

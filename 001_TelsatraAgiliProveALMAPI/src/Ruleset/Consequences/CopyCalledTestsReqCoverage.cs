/*
 * Copies requirement coverage from every test that the current test calls into the current test.
 * It reads the called test ids, removes duplicates and calls CopyReqCoverage once per distinct id
 * with the current test id as the target. With no called tests, it does nothing.
 */
using System.Collections.Generic;
using System.Linq;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;



namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences
{
    public class CopyCalledTestsReqCoverage:AbstractConsequence
    {
        public const string SHORT_DESC = "Copy Called Test Req Coverage";
        public const string LONG_DESC = "Copy all of the Called Test's Req Coverage into the current test.";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return rulesetEntityType == "Test";
        }

        public CopyCalledTestsReqCoverage()
        {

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
            ITestSystemEntitySupport testSupport = (ITestSystemEntitySupport)RulesetEntity.SystemEntitySupport;

            string currTestId = testSupport.Id;
            List<int> calledTests = testSupport.GetCalledTests();

            // Distinct keeps first-seen order: for called ids 5, 7, 5, coverage is copied from 5
            // and then from 7, once each.
            if (calledTests.Count > 0)
            {
                //Distinct the tests or we'll be copying the same coverage over and over
                calledTests = calledTests.Distinct().ToList();

                foreach (int testId in calledTests)
                {
                    testSupport.CopyReqCoverage(testId.ToString(), currTestId, true);
                }
            }
        }
    }
}

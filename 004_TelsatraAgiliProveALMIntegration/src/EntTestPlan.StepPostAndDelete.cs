/*
 * Answers whether a design step may be posted or deleted by asking the ALM test entity support.
 * Each check logs its field sets and derives the test, design step, configuration and parameter
 * ids from them. It then primes the entity support with those ids, clears the ruleset's local
 * variables, and gets the verdict. After that it syncs the field collections and runs
 * post-processing. Any exception goes to a helper and yields false.
 */
using System;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.UI.Service;
using Telsatra.AgiliProve.ALM.API.Ruleset;
using Telsatra.AgiliProve.ALM.Integration.Helpers;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.Analyzer.Log;

using log4net;

namespace Telsatra.AgiliProve.ALM.Integration.Service
{
    public partial class EntTestPlan : IEntTestPlan, IVirtualFieldSupport
    {
        #region Public Functions

        #region ::::::DesignStep::::::

        /// <summary>
        /// The attribute names the five field-set parameters in the same order as the method
        /// signature.
        /// </summary>
        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool DesignStep_CanPost(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace(string.Format("DesignStep_CanPost::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields) }));

            try
            {
                // SetupTestFields fills these ids from four of the field sets; the folder fields
                // appear only in the trace line.
                string testId;
                string designStepId;
                string testConfigId;
                string testParamId;
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                // The ids must be loaded before the ruleset runs, so that CanPost evaluates
                // against this step's test, configuration and parameter.
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                // Clearing local variables first keeps values from an earlier rule evaluation out
                // of this check.
                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // The entity key string is passed as written and must match the one given to
                // UpdateTestFieldsCollections below.
                bool retVal = almContext.TestSystemEntitySupport.CanPost("DesginStep");
                // The collections are synced only when the check returned without throwing.
                UpdateTestFieldsCollections("DesginStep");

                // Post-processing runs before the verdict is handed back, and only on the success
                // path.
                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                // UI action responses get their own handler; like any other failure, they answer
                // false, so the post is refused.
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                return false;
            }
            catch (Exception ex)
            {
                // The title and message passed here name this method for the error report.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "DesignStep_CanPost Failed");
                return false;
            }
        }

        [FieldsParameter("TestFolder_Fields,Test_Fields,DesignStep_Fields,TestConfig_Fields,TestParam_Fields")]
        public bool DesignStep_CanDelete(dynamic TestFolder_Fields, dynamic Test_Fields, dynamic DesignStep_Fields, dynamic TestConfig_Fields, dynamic TestParam_Fields)
        {
            _logger.Trace(string.Format("DesignStep_CanDelete::TestFolder_Fields({0})  Test_Fields({1})  DesignStep_Fields({2})  TestConfig_Fields({3})  TestParam_Fields({4})", new object[] { ObjectExtensions.LogFields(TestFolder_Fields), ObjectExtensions.LogFields(Test_Fields), ObjectExtensions.LogFields(DesignStep_Fields), ObjectExtensions.LogFields(TestConfig_Fields), ObjectExtensions.LogFields(TestParam_Fields) }));

            try
            {
                string testId;
                string designStepId;
                string testConfigId;
                string testParamId;
                // This follows the same order as DesignStep_CanPost: ids, then setup, then the
                // ruleset reset.
                SetupTestFields(Test_Fields, DesignStep_Fields, TestConfig_Fields, TestParam_Fields, out testId, out designStepId, out testConfigId, out testParamId);
                almContext.TestSystemEntitySupport.AlmOtaTestSetup(testId, designStepId, testConfigId, testParamId, false);

                TestRulesetEntity.RulesetContext.ResetLocalVariables();
                // Only this call differs from the post check; it asks CanDelete under the same
                // entity key.
                bool retVal = almContext.TestSystemEntitySupport.CanDelete("DesginStep");
                UpdateTestFieldsCollections("DesginStep");

                IntegrationHelper.DoPostProcessing(almContext);
                return retVal;
            }
            catch (UIActionResponseException ex)
            {
                AlmIntegrationHelper.HandleUIActionResponseException(ex);
                // A handled UI response refuses the delete.
                return false;
            }
            catch (Exception ex)
            {
                // Unexpected errors are reported under this method's name, and the delete is
                // refused.
                AlmIntegrationHelper.HandleException(ex, "Unexpected Error", "DesignStep_CanDelete Failed");
                return false;
            }
        }

        #endregion

        #endregion
    }
}

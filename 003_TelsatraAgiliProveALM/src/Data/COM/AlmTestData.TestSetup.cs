/*
 * Resolves and caches the test, design step, test configuration and test parameter objects that
 * this partial class works on, looking each one up by id through factories on the connection. An
 * empty id marks that entity as new and clears its cached object. A non-empty id reuses the cached
 * object when its ID already matches and fetches it otherwise. Child entities are fetched from the
 * current test, so the test is settled first, and switching to another test drops all cached
 * children. The test folder state is reset on every call.
 */
using System;
using System.Timers;
using System.Windows.Forms;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
	public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
	{
        /// <summary>
        /// doRefresh only has an effect when testId is non-empty; it then calls Refresh on the test
        /// even when the cached object was reused.
        /// </summary>
        public void AlmTestSetup(
                string testId,
                string designStepId,
                string testConfigId,
                string testParameterId,
                bool doRefresh = false)
        {
            _logger.Trace("AlmTestSetup::testId(" + testId.LogParam() + ")  designStepId(" +
                    designStepId.LogParam() + ")  testConfigId(" + testConfigId.LogParam() +
                    ")  testParameterId(" + testParameterId.LogParam() + ")  doRefresh(" +
                    doRefresh.LogParam() + ")");
            otaTestFolder = null;
            isNewTestFolder = false;
            if (string.IsNullOrEmpty(testId))
            {
                // With no test id, every child cache is cleared, but the design step, config and
                // parameter isNew flags are left at their previous values.
                isNewTest = true;
                otaTest = null;
                otaDesignStep = null;
                otaTestConfig = null;
                otaTestParameter = null;
            }
            else
            {
                isNewTest = false;
                // Example: with a cached test whose ID is 42, testId "42" keeps the test and its
                // children. testId "43" fetches another test and drops the step, config and
                // parameter so none of them stays tied to the old test.
                if (otaTest == null || !otaTest.ID.ToString().Equals(testId))
                {
                    Mercury.TD.Client.Ota.QC9.TestFactory otaTestFactory = _almHelper.otaTDConn.TestFactory;
                    otaTest = otaTestFactory[testId];
                    otaDesignStep = null;
                    otaTestConfig = null;
                    otaTestParameter = null;
                }
                if (doRefresh) otaTest.Refresh();
                // Children are resolved only when a test object exists.
                if (otaTest != null)
                {
                    if (string.IsNullOrEmpty(designStepId))
                    {
                        otaDesignStep = null;
                        isNewDesignStep = true;
                    }
                    else
                    {
                        isNewDesignStep = false;
                        // A cached step is kept only while its ID string equals designStepId;
                        // otherwise it is fetched from the current test's factory.
                        if (otaDesignStep == null ||
                                !otaDesignStep.ID.ToString().Equals(designStepId))
                        {
                            otaDesignStep = otaTest.DesignStepFactory[designStepId];
                        }
                    }
                    if (string.IsNullOrEmpty(testConfigId))
                    {
                        otaTestConfig = null;
                        isNewTestConfig = true;
                    }
                    else
                    {
                        isNewTestConfig = false;
                        if (otaTestConfig == null ||
                                !otaTestConfig.ID.ToString().Equals(testConfigId))
                        {
                            otaTestConfig = otaTest.TestConfigFactory[testConfigId];
                        }
                    }
                    if (string.IsNullOrEmpty(testParameterId))
                    {
                        otaTestParameter = null;
                        isNewTestParam = true;
                    }
                    else
                    {
                        isNewTestParam = false;
                        if (otaTestParameter == null ||
                                !otaTestParameter.ID.ToString().Equals(testParameterId))
                        {
                            // Unlike steps and configs, the parameter factory is reached by
                            // casting the test to ISupportTestParameters.
                            Mercury.TD.Client.Ota.QC9.TestParameterFactory otaTestParameterFactory =
                                (Mercury.TD.Client.Ota.QC9.TestParameterFactory)((Mercury.TD.Client.Ota.QC9.ISupportTestParameters)otaTest).TestParameterFactory;
                            otaTestParameter = otaTestParameterFactory[testParameterId];
                        }
                    }
                }
            }
        }
	}
}

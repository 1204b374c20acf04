/*
 * Binds this AlmTestData instance to ALM OTA objects and runs clone, coverage-copy and delete
 * operations on them. The setup methods load a test, design step or test folder through the
 * connection's factories into instance fields (otaTest, otaDesignStep, otaTestFolder), and set the
 * isNew flags that record whether no existing entity is loaded. Later calls such as Clone,
 * ConfigHasRuns and DeleteCurrentEntity act on whatever those fields hold at the time.
 * AlmTestStepSetup reads its factory from otaTest, so a test has to be set up before a step.
 */
using Telsatra.Analyzer.Log;
using log4net;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using System;
using System.Diagnostics;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmTestData : IAlmTestData, ISystemEntitySupportLockable
    {
        #region Public Methods

        /// <summary>
        /// Loads a design step of the current test by id, reusing the cached step when it already
        /// matches.
        /// </summary>
        public void AlmTestStepSetup(string designStepId, bool doRefresh = false)
        {
            _logger.Trace("AlmTestStepSetup::designStepId(" + designStepId.LogParam() + ")  doRefresh(" + doRefresh.LogParam() + ")");

            // otaTest must be non-null here even when the step is already cached, because the
            // factory is read before the cached-step check.
            DesignStepFactory designStepFactory = otaTest.DesignStepFactory;
            // IDs are compared as strings, so a cached step with ID 7 matches designStepId "7" and
            // the factory lookup is skipped.
            if (this.otaDesignStep != null && this.otaDesignStep.ID.ToString().Equals(designStepId))
                return;

            this.otaDesignStep = designStepFactory[designStepId];
        }

        public void AlmSetup(string testId, bool doRefresh = false)
        {
            _logger.Trace("AlmSetup::testId(" + testId.LogParam() + ")  doRefresh(" + doRefresh.LogParam() + ")");

            // A null or empty id marks the instance as working on a new test, with no OTA test
            // object held.
            if (string.IsNullOrEmpty(testId))
            {
                this.isNewTest = true;
                this.otaTest = null;
            }
            else
            {
                this.isNewTest = false;
                // The cached test is kept when its ID string matches testId; only when it differs,
                // or none is held, is the test fetched from the factory.
                if (this.otaTest == null || !this.otaTest.ID.ToString().Equals(testId))
                {
                    // Get TestFactory
                    TestFactory otaTestFactory = _almHelper.otaTDConn.TestFactory;

                    // Get Test
                    this.otaTest = otaTestFactory[testId];
                }

                // Call Refresh(); Otherwise, changes in an event do not reflect here.
                if (doRefresh)
                    otaTest.Refresh();
            }
        }

        /// <summary>
        /// Takes an already loaded OTA test directly, with no factory lookup or refresh, and leaves
        /// other cached entities as they were.
        /// </summary>
        public void AlmOtaSetup(Mercury.TD.Client.Ota.QC9.Test otaTest)
        {
            _logger.Trace("AlmOtaSetup::otaTest(" + otaTest.LogParam() + ")");

            this.isNewTest = false;
            this.otaTest = otaTest;
        }

        /// <summary>
        /// Same as AlmOtaSetup but for a design step; the current test is not changed.
        /// </summary>
        public void AlmOtaSetupDesStep(DesignStep otaDesStep)
        {
            _logger.Trace("AlmOtaSetupDesStep::otaDesStep(" + otaDesStep.LogParam() + ")");

            this.isNewDesignStep = false;
            this.otaDesignStep = otaDesStep;
        }

        public void AlmTestFolderSetup(string testFolderId, bool doRefresh = false)
        {
            _logger.Trace("AlmTestFolderSetup::testFolderId(" + testFolderId.LogParam() + ")  doRefresh(" + doRefresh.LogParam() + ")");

            try
            {
                // Dropping the test, step, configuration and parameter objects and their flags
                // first means nothing from an earlier setup is still held while a folder is the
                // current entity.
                this.otaTest = null;
                this.otaDesignStep = null;
                this.otaTestConfig = null;
                this.otaTestParameter = null;

                this.isNewTest = false;
                this.isNewDesignStep = false;
                this.isNewTestConfig = false;
                this.isNewTestParam = false;

                // An empty id marks a new folder with no OTA folder object.
                if (string.IsNullOrEmpty(testFolderId))
                {
                    this.isNewTestFolder = true;
                    this.otaTestFolder = null;
                }
                else
                {
                    this.isNewTestFolder = false;

                    // Get TestFolderFactory
                    TestFolderFactory otaTestFolderFactory = _almHelper.otaTDConn.TestFolderFactory;

                    // Get Test Folder
                    this.otaTestFolder = otaTestFolderFactory[testFolderId];

                    // Call Refresh(); Otherwise, changes in an event do not reflect here
                    if (doRefresh)
                        otaTestFolder.Refresh();
                }
            }
            catch (UIActionResponseException ex)
            {
                // Only UIActionResponseException is logged here; it is rethrown with its stack
                // kept, and other exceptions pass through unlogged.
                _logger.Error("AlmOtaTestFolderSetup", ex);
                throw;
            }
        }

        public string Clone(string entType)
        {
            _logger.Trace("Clone::entType(" + entType.LogParam() + ")");

            // Matching is exact and case-sensitive; any other value, null included, goes to
            // default and is logged and thrown as ArgumentException.
            switch (entType)
            {
                case "Test":
                    return CloneTest();

                case "TestFolder":
                    return CloneTestFolder();

                default:
                    var responseEx = new ArgumentException($"Invalid entity type for clone in Test: {entType}.", nameof(entType));
                    _logger.Error(responseEx.Message, responseEx);
                    throw responseEx;
            }
        }

        public bool ConfigHasRuns()
        {
            _logger.Trace("ConfigHasRuns::");

            // With no test configuration loaded the answer is false without querying runs.
            if (otaTestConfig == null)
                return false;

            // Create RunFactory
            RunFactory otaRunFac = _almHelper.otaTDConn.RunFactory;

            // Create filter object
            TDFilter otaRunFilter = otaRunFac.Filter;

            // Refine filter settings
            otaRunFilter["RN_TEST_CONFIG_ID"] = GetFieldValue("TSC_ID");

            // Get view list
            List otaList = otaRunFilter.NewList();
            // The result is true when at least one run has RN_TEST_CONFIG_ID equal to the
            // configuration's TSC_ID field value.
            if (otaList.Count > 0)
                return true;
            else
                return false;
        }

        public void CopyReqCoverage(string sourceTestId, string targetTestId, bool doPost)
        {
            _logger.Trace("CopyReqCoverage::sourceTestId(" + sourceTestId.LogParam() + ")  targetTestId(" + targetTestId.LogParam() + ")  doPost(" + doPost.LogParam() + ")");

            // Get Test Factory instance
            TestFactory testFactory = _almHelper.otaTDConn.TestFactory;

            // Get Source Test instance
            Mercury.TD.Client.Ota.QC9.Test sourceTest = testFactory[sourceTestId];

            // Get Target Test instance
            Mercury.TD.Client.Ota.QC9.Test targetTest = testFactory[targetTestId];

            // Get list of covered reqs from Source Test
            List list = sourceTest.GetCoverList();

            // Loop thru reqs
            for (int i = 1; i <= list.Count; i++)
            {
                // Each requirement is covered in its own try, so a failure on one is logged and
                // the loop goes on to the next; any exception is caught, not only duplicates.
                try
                {
                    Req req = list[i];
                    targetTest.CoverRequirement(req, -4, false);
                }
                catch
                {
                    _logger.Info("Ignoring Duplicate Coverage : CopyReqCoverage::sourceTestId(" + sourceTestId.LogParam() + ")  targetTestId(" + targetTestId.LogParam() + ")  doPost(" + doPost.LogParam() + ")");
                }
            }

            // Without doPost the new coverage stays unposted on targetTest, leaving the post to
            // the caller.
            if (doPost)
            {
                targetTest.Post();
            }
        }

        public void DeleteCurrentEntity(String subEntityType = null)
        {
            _logger.Trace("DeleteCurrentEntity::subEntityType(" + subEntityType.LogParam() + ")");

            // Only "Test" deletes anything, removing the item with this entity's Id through the
            // test factory; the other named types throw NotImplementedException, and any other
            // value, including the default null, throws ArgumentException.
            switch (subEntityType)
            {
                case "Test":
                    TestFactory otaTestFac = _almHelper.otaTDConn.TestFactory;
                    otaTestFac.RemoveItem(Id);
                    break;

                case "DesginStep":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");

                case "TestConfiguration":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");

                case "TestParam":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");

                case "TestFolder":
                    throw new NotImplementedException("DeleteCurrentEntity not implemented for subEntityType <" + subEntityType + ">");

                default:
                    throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for DeleteCurrentEntity in TestSystemEntitySupport");
            }
        }

        #endregion Public Methods
    }
}

/*
 * Builds the Word document for a test-plan folder through the OTA API, run by name from the folder
 * report consequence. RunMethod checks its single argument and the client type, then resolves the
 * current test's OTA folder. It picks a writable .docx path under the personal folder and creates
 * the report. It copies the consequence's lists and watermark flag into TestReportOptions and
 * hands them to TestPlanReportHelper. The helper must exist in _trh before DoTestFolderInfo runs,
 * because the recursive walk calls it for every test. The method returns the file path, which the
 * consequence then opens.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Mercury.TD.Client.Ota.QC9;
using RS = Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.OpenXmlReporting;
using System.IO;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class TestPlanFolderReportOtaExtension : IDataExtension
    {
        public const String SHORT_DESC = "!PlugIn: Core: TestPlanFolderReportOtaExtension";

        public const String LONG_DESC = "Report from Test Plan Folder";



        private TDConnection otaTDConn;



        private IALMSystemEntitySupport almSystemEntitySupport;



        private TestPlanFolderReportConsequence _ReportConsequence = null;

        private TestPlanReportHelper _trh = null;

        public TestPlanFolderReportOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        /// <summary>
        /// Expects exactly one argument, the calling TestPlanFolderReportConsequence; any other
        /// count throws an ArgumentException.
        /// </summary>
        public Object RunMethod(object[] parameters)
        {
            if (parameters.Length != 1)
            {
                throw new System.ArgumentException("Incorrect number of parameters");
            }

            // Only the integration client has an OTA connection to report from, so any other
            // client type throws.
            if (almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
            {
                throw new System.InvalidOperationException("TestPlanReport is current not supported for non Integration Client");
            }

            this._ReportConsequence = (TestPlanFolderReportConsequence) parameters[0];

            ITestSystemEntitySupport test = (ITestSystemEntitySupport)almSystemEntitySupport;

            TestFolder testFolder = ((AlmTestData)test.AlmTestData).GetOtaTestFolder();

            RS.AbstractRulesetEntity rse = (RS.AbstractRulesetEntity)test.RulesetContext.GetRulesetEntity("Test");

            // A folder with no description gives an empty name part rather than failing.
            string sTestFolder = testFolder["AL_DESCRIPTION"]?.ToString() ?? "";

            // The root path is the personal folder plus "Test_", domain, "-", project, "__" and
            // folder description, each passed through CleanFileName. Domain "D", project "P" and
            // folder "F" give ...\Test_D-P__F.
            string fileRoot = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + @"\Test_"
                                + otaTDConn.DomainName.CleanFileName() + "-" + otaTDConn.ProjectName.CleanFileName() + "__" + sTestFolder.CleanFileName();

            String filePath = fileRoot + ".docx";

            // Deleting first clears any earlier report. If the delete fails with an IOException,
            // for example because the file is open, the loop tries _1, _2 and so on until a delete
            // succeeds. File.Delete does not throw for a file that does not exist.
            int ind = 0;    
            while(true)
            {
                try
                {
                    System.IO.File.Delete(filePath);
                }
                catch (System.IO.PathTooLongException)
                {
                    throw;
                }
                catch (System.IO.IOException)
                {
                    ind++;

                    filePath = fileRoot + "_" + ind.ToString() + ".docx";

                    continue;
                }

                break;

            }

            IReport wordReport = Telsatra.OpenXmlReporting.WordReportFactory.CreateWordReport();
            wordReport.InitNewFile(filePath, true);

            // The options share the consequence's list instances, so the helper sees exactly what
            // the user configured.
            TestReportOptions testRptOptions = new TestReportOptions
            {
                otaTDConn = otaTDConn,
                almTestSystemEntitySupport = test,
                rulesetEntity = rse,
                lstHeaderLines = _ReportConsequence._lstHeaderLines,
                lstFooterLines = _ReportConsequence._lstFooterLines,
                lstAddlTestFields = _ReportConsequence._lstAddlTestFields,
                lstAddlStepFields = _ReportConsequence._lstAddlStepFields,
                watermark = _ReportConsequence.GetParamValueBool(TestPlanFolderReportConsequence.PARAM_Watermark),
                attachmentHelper = new AttachmentHelper(almSystemEntitySupport),
            };

            _trh = new TestPlanReportHelper(testRptOptions, wordReport);

            // Header and footer are set up before any folder content is written.
            _trh.DoHeaderFooter(wordReport);

            DoTestFolderInfo(wordReport, testFolder, 1);

            wordReport.Close(false, "Password");

            return filePath;
        }



        /// <summary>
        /// Writes the folder heading at the given level, then recurses into child folders one level
        /// deeper. Only after that does it write the folder's own tests at that deeper level. A
        /// root folder gives Heading1, its subfolders and tests Heading2, and so on, with no cap on
        /// depth.
        /// </summary>
        private void DoTestFolderInfo(IReport wordReport, TestFolder otaTestFolder, int headingLevel)
        {
            wordReport.AddParagraphWithStyle($"Folder : {otaTestFolder["AL_DESCRIPTION"]?.ToString() ?? ""}", $"Heading{headingLevel}");

            TestFolderFactory testFolderFactory = otaTestFolder.TestFolderFactory;
            List childFolders = testFolderFactory.NewList("");
            // OTA lists are 1-based, so the index runs from 1 to Count inclusive.
            for (int i = 1; i <= childFolders.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.TestFolder otaChildTestFolder = childFolders[i];
                DoTestFolderInfo(wordReport, otaChildTestFolder, headingLevel+1);
            }

            TestFactory testFactory = otaTestFolder.TestFactory;
            List tests = testFactory.NewList("");
            for (int i = 1; i <= tests.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Test test = tests[i];

                // Each test's information is written before its steps, both through the shared
                // helper.
                _trh.DoTestInfo(wordReport, test, headingLevel + 1);
                _trh.AddSteps(wordReport, test);
            }

        }

    }
}

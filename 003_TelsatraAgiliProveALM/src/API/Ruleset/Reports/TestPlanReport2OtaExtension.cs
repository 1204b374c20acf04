/*
 * Produces a report file for the current ALM test and returns its path. RunMethod takes the report
 * consequence as its only parameter and works only for the integration client. It settles the
 * format as pdf or docx, defaulting to pdf, and finds a writable file name in the user's Personal
 * folder. It bundles the connection, entity support, watermark flag and JSON report config into
 * TestReport2Options for TestPlanReport2Helper, then writes the fixed sections. It adds run,
 * requirement and defect sections as global ruleset variables request, then closes the file. Each
 * call overwrites the two private fields.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.CoreSpirePdfReporting;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.CoreReporting;
using Telsatra.AgiliProve.ALM.Data.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal class TestPlanReport2OtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: TestPlanReport2OtaExtension";
        public const string LONG_DESC = "Test Plan Reporting Ota Extension";

        private TDConnection otaTDConn;
        private IALMSystemEntitySupport almSystemEntitySupport;

        /// <summary>
        /// Each RunMethod call sets both of these, so they hold the last consequence and helper
        /// used rather than state carried from one call to the next.
        /// </summary>
        private TestPlanReport2Consequence _ReportConsequence = null;
        private TestPlanReport2Helper _trh = null;

        public TestPlanReport2OtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        public object RunMethod(object[] parameters)
        {

            // The single parameter must be a TestPlanReport2Consequence; it is cast below, so any
            // other type throws InvalidCastException.
            if (parameters.Length != 1) {
                throw new ArgumentException("Incorrect number of parameters");
            }

            if (almSystemEntitySupport.ALMSystemSupport.ClientType != ALMClientType.HPINTEGRATION)
            {
                throw new InvalidOperationException(
                    "TestPlanReport is current not supported for non Integration Client");
            }


            _ReportConsequence = (TestPlanReport2Consequence)parameters[0];

            // Tokens in the parameter are resolved before the check, and the match ignores case.
            // So "DOCX" is kept as written, while "xls" or an empty value becomes "pdf".
            string reportFormat = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("reportFormat"));

            if (string.IsNullOrEmpty(reportFormat) ||
                !(reportFormat.Equals("pdf", StringComparison.OrdinalIgnoreCase) ||
                  reportFormat.Equals("docx", StringComparison.OrdinalIgnoreCase))) {

                reportFormat = "pdf";
            }

            // The entity support passed to the constructor must also implement
            // ITestSystemEntitySupport, or this cast throws.
            ITestSystemEntitySupport almTestSystemEntitySupport = (ITestSystemEntitySupport)almSystemEntitySupport;

            Test passTest = ((AlmTestData)almTestSystemEntitySupport.AlmTestData).GetOtaTest();

            AbstractRulesetEntity rulesetEntity = (AbstractRulesetEntity)almTestSystemEntitySupport.RulesetContext.GetRulesetEntity("Test");
            IStateMachine stateMachine = rulesetEntity.GetStateMachine(rulesetEntity.GetStateMachineNames()[0]);

            // The base path has no extension: the Personal folder, then "Test_", the domain and
            // project names, the test Id and the test name, with each name passed through
            // CleanFileName with '-'.
            string sFileName = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) +
                @"\Test_" + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-') +
                @"__" + almTestSystemEntitySupport.Id + @"_" + almTestSystemEntitySupport.Name.CleanFileName('-');


            var sFilePath = sFileName + "." + reportFormat;
            var iCount = 0;
            // Deleting a missing file does not throw, so the loop stops at the first name that is
            // absent or can be deleted. If the file is held open, an IOException moves on to a
            // numbered name: a locked "..._Login.pdf" gives "..._Login_1.pdf", then "_2" and so
            // on. PathTooLongException derives from IOException, so it is caught and rethrown
            // first; otherwise each longer name would loop forever.
            while (true) {
                try {
                    File.Delete(sFilePath);
                    break;
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    iCount++;
                    sFilePath = sFileName + "_" + iCount.ToString() + "." + reportFormat;
                }
            }

            IReport pdfReport = SpireReportingFactory.CreateReport();
            // The report is opened at the path just cleared, before any section is written.
            pdfReport.InitNewFile(sFilePath, true);

            // exp: <!UserEnteredData_ReportConfig!>
            var stReportConfig = _ReportConsequence.GetParamValue("reportConfig");
            if (stReportConfig.StartsWith("#") & stReportConfig.EndsWith("#"))
            {
                // this is a token so grab it without the hash
                stReportConfig = stReportConfig.GetTextBetween("#", "#");
            }

            // The named ruleset variable holds the JSON text that is deserialized into
            // TestReportConfig below.
            var sConfigContents = almSystemEntitySupport.RulesetContext.GetVariable(stReportConfig);

            var testReportOptions = new TestReport2Options()
            {
                otaTDConn = this.otaTDConn,
                almTestSystemEntitySupport = almTestSystemEntitySupport,
                rulesetEntity = rulesetEntity,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),
                testReportConfig = JsonConvert.DeserializeObject<TestReportConfig>(sConfigContents),
                attachmentHelper = new AttachmentHelper(almSystemEntitySupport)
            };

            // The helper gets the options and the same report object, and the calls below all
            // write into that report in this order.
            _trh = new TestPlanReport2Helper(testReportOptions, pdfReport);

            // every report has these items
            _trh.DoHeaderFooter(pdfReport);
            _trh.DoTestInfo(pdfReport, passTest, 1);

            _trh.AddDesSteps(pdfReport, passTest);


            // exp: <!UserEnteredData_IncludeRun!>
            var stIncludeRun = _ReportConsequence.GetParamValue("includeMostRecentRunVariable");
            // Only the exact, case-sensitive global value "Y" adds this section; "y" or "Yes" do
            // not.
            if (rulesetEntity.RulesetContext.GetVariable(stIncludeRun, varType: RulesetVarType.Global).Equals("Y")) {
                // run requested
                _trh.DoLastRun(pdfReport, passTest);
            }

            // exp: <!UserEnteredData_IncludeRequirements!>
            var stIncludeReq = _ReportConsequence.GetParamValue("includeRequirementsVariable");
            if (rulesetEntity.RulesetContext.GetVariable(stIncludeReq, varType: RulesetVarType.Global).Equals("Y"))
            {
                // requirements requested
                _trh.DoCoveredReqs(pdfReport, passTest);
            }

            // exp: <!UserEnteredData_IncludeDefects!>
            var stIncludeDefects = _ReportConsequence.GetParamValue("includeDefectsVariable");
            var sDefectLevel = rulesetEntity.RulesetContext.GetVariable(stIncludeDefects, varType: RulesetVarType.Global);
            // The defect level must match one of these two strings exactly. The boolean tells the
            // helper whether to follow all links or only direct ones, and any other value, empty
            // included, adds no defect section.
            switch (sDefectLevel)
            {
                case "Direct Links":
                    _trh.DoLinkedDefects(pdfReport, passTest, false);
                    break;
                case "All Links":
                    _trh.DoLinkedDefects(pdfReport, passTest, true);
                    break;
            }

            pdfReport.Close(false, "Password");

            return (sFilePath);
        }
    }
}

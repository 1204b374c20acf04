/*
 * Builds a PDF or DOCX report of the runs in the current ALM test set and returns the path of the
 * file it wrote. RunMethod reads the format, watermark, last-run and report-config settings from a
 * single consequence, then picks a writable file name in the user's Personal folder. It bundles
 * the OTA connection, run support, Run ruleset entity and deserialized config into a
 * RunReport2Options for a RunReport2Helper. The helper writes the header and footer, then for each
 * test instance either its last run or every run, each optionally followed by covered requirements
 * and linked defects. The report is closed before its path is returned.
 */
using System;
using System.IO;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.CoreSpirePdfReporting;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Loads QC and generates Report of the Test Set
    /// </summary>
    class RunReport2FromTestSetOtaExtension : Interfaces.IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRunReport2";
        public const string LONG_DESC = "Run Report Ota functionality";

        /// <summary>
        /// OTA connection sent to DataExtension
        /// </summary>
        private TDConnection otaTDConn;

        /// <summary>
        /// Single interface class for ALM interface
        /// </summary>
        private IALMSystemEntitySupport almSystemEntitySupport;

        /// <summary>
        /// Consequence holding the report parameters
        /// </summary>
        private RunReport2FromTestSetConsequence _ReportConsequence = null;

        /// <summary>
        /// Constructor for Data Extension
        /// </summary>
        /// <param name="otaTDConn">TheTDConnection</param>
        /// <param name="almSystemEntitySupport">IALMSystemEntitySupport</param>
        public RunReport2FromTestSetOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        /// <summary>
        /// Run the Ota Extension
        /// </summary>
        /// <param name="parameters">RunReport2FromTestSetConsequence</param>
        /// <returns>string to File path for report created</returns>
        public object RunMethod(object[] parameters)
        {
            // The one expected parameter is the RunReport2FromTestSetConsequence that supplies
            // every report setting below.
            if (parameters.Length != 1) throw new ArgumentException("Incorrect number of parameters");

            // Only the HPINTEGRATION client type is supported. Any other client throws before any
            // file is touched.
            if (almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION) throw new InvalidOperationException("RunReportFromTest is current not supported for non Integration Client");

            //Get consequence parameters and TestSet info
            _ReportConsequence = (RunReport2FromTestSetConsequence)parameters[0];

            // The format is token-parsed, so it can come from a ruleset variable as well as a
            // literal value.
            string format = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("reportFormat"));
            // Only pdf or docx, in any case, is kept as given; anything else falls back to pdf.
            // For example, "DOCX" stays "DOCX" and the file gets a .DOCX extension, while "html"
            // or a blank value becomes "pdf".
            if (string.IsNullOrEmpty(format) || (!format.Equals("pdf", StringComparison.OrdinalIgnoreCase) && !format.Equals("docx", StringComparison.OrdinalIgnoreCase))) format = "pdf";

            bool watermark = _ReportConsequence.GetParamValueBool("watermark");

            // The comparison is exact and case-sensitive, so only "True" selects last-run-only;
            // "true" or "Y" reports every run.
            bool lastRunOnly = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("lastRunOnly")).Equals("True");

            // The same support object must also implement ITestSetSystemEntitySupport, or this
            // cast throws InvalidCastException.
            ITestSetSystemEntitySupport almTestSetSystemEntitySupport = (ITestSetSystemEntitySupport)almSystemEntitySupport;
            IRunSystemEntitySupport almRunSystemEntitySupport = almTestSetSystemEntitySupport.ALMSystemSupport.RunSystemEntitySupport;
            // The OTA TestSet is taken from the concrete AlmTestSetData; it is the source of the
            // test instances iterated below.
            TestSet otaTestSet = ((AlmTestSetData)almTestSetSystemEntitySupport.AlmTestSetData).GetOtaTestSet();
            var rulesetEntity = (AbstractRulesetEntity)almRunSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");

            //Get file path for report
            String outputPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TestSet_"
                + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-') + "__"
                + almTestSetSystemEntitySupport.Id + "_" + almTestSetSystemEntitySupport.Name.CleanFileName('-');
            // The first candidate has no counter, giving
            // Personal\TestSet_<domain>-<project>__<id>_<name>.<format>, with the domain, project
            // and name passed through CleanFileName('-').
            var outputFilename = outputPath + "." + format;
            var counter = 0;
            while (true)
            {
                try
                {
                    // File.Delete does not fail when the file is absent. An IOException, such as
                    // the file being open elsewhere, moves on to the next numbered name, e.g.
                    // _1.pdf, then _2.pdf. A path that is too long ends the call, since a longer
                    // name would fail again.
                    File.Delete(outputFilename);
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    counter += 1;
                    outputFilename = outputPath + "_" + counter.ToString() + "." + format;
                    continue;
                }
                // The loop is left only after a Delete that did not throw, so outputFilename is
                // free for the new report.
                break;
            }

            IReport report = SpireReportingFactory.CreateReport();
            report.InitNewFile(outputFilename, true);

            TestSetFactory otaTestSetFactory = (TestSetFactory)otaTDConn.TestSetFactory;
            TestFactory otaTestFactory = (TestFactory)otaTDConn.TestFactory;

            var reportConfigVariable = _ReportConsequence.GetParamValue("reportConfig");
            // A name written in token form, with '#' at both ends, is reduced to the text between
            // the marks before it is looked up as a variable.
            if (reportConfigVariable.StartsWith("#") && reportConfigVariable.EndsWith("#")) reportConfigVariable = reportConfigVariable.GetTextBetween("#", "#");
            // The variable holds the JSON text that is deserialized into RunReportConfig for the
            // helper.
            var runReportConfigString = almSystemEntitySupport.RulesetContext.GetVariable(reportConfigVariable);

            var runRulesetEntity = (AbstractRulesetEntity)almRunSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");
            // The watermark is read again here rather than taken from the earlier local.
            // rulesetEntity is the Run entity fetched above.
            RunReport2Options runReport2Options = new RunReport2Options
            {
                otaTDConn = otaTDConn,
                almRunSystemEntitySupport = almTestSetSystemEntitySupport.ALMSystemSupport.RunSystemEntitySupport,
                rulesetEntity = rulesetEntity,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),
                runReportConfig = JsonConvert.DeserializeObject<RunReportConfig>(runReportConfigString),
                attachmentHelper = new AttachmentHelper(almSystemEntitySupport)
            };

            // The helper keeps the options, while the report is passed again to each Do call.
            RunReport2Helper runReport2Helper = new RunReport2Helper(runReport2Options, report);
            
            // The header and footer are set before any run content is added.
            runReport2Helper.DoHeaderFooter(report);

            TSTestFactory otaTSTestFactory = otaTestSet.TSTestFactory;
            var otaTSTestList = otaTSTestFactory.NewList("[force_refresh]");
            // The OTA list is indexed from 1 through Count inclusive.
            for (int i = 1; i <= otaTSTestList.Count; i++)
            {
                var otaTSTest = (TSTest)otaTSTestList[i];

                if (lastRunOnly)
                {
                    Run otaRun = (Run)otaTSTest.LastRun;
                    Test otaTest;
                    // A null LastRun, a run without a test, or a failed setup lands in the catch
                    // and skips this test instance, leaving no entry for it in the report.
                    try
                    {
                        int id = otaRun.TestId; // Test member throws exception on access if Run does not have Test
                        ((AlmRunData)almRunSystemEntitySupport.AlmRunData).AlmOtaSetup(otaRun);
                    }
                    catch { continue; }
                    // The Test is resolved through the test factory by the run's TestId and is
                    // used for the run details and for covered requirements.
                    otaTest = (Test)otaTestFactory[otaRun.TestId];

                    runReport2Helper.DoRunInfoWSteps(report, otaRun, otaTestSet, otaTest, 2);

                    var includeRequirementsVariable = _ReportConsequence.GetParamValue("includeRequirementsVariable");
                    // The consequence names the variable; only the exact value "Y" in the Run
                    // entity's transaction scope, as left there by
                    // RunReport2FromTestSetVerification, adds covered requirements.
                    if (runRulesetEntity.RulesetContext.GetVariable(includeRequirementsVariable, RulesetVarType.Transaction).Equals("Y"))
                    {
                        runReport2Helper.DoCoveredReqs(report, otaTest);
                    }

                    var includeDefectsVariable = _ReportConsequence.GetParamValue("includeDefectsVariable");
                    // Linked defects follow the same rule, keyed on the variable named by
                    // includeDefectsVariable.
                    if (runRulesetEntity.RulesetContext.GetVariable(includeDefectsVariable, RulesetVarType.Transaction).Equals("Y"))
                    {
                        runReport2Helper.DoLinkedDefects(report, otaRun);
                    }
                }
                else
                {
                    // In the every-run branch nothing is caught, so a failing setup or test lookup
                    // for any run ends the whole call.
                    RunFactory otaRunFactory = (RunFactory)otaTSTest.RunFactory;
                    var otaRunList = otaRunFactory.NewList("[force_refresh]");
                    for (int j = 1; j <= otaRunList.Count; j++)
                    {
                        var otaRun = (Run)otaRunList[j];

                        ((AlmRunData)almRunSystemEntitySupport.AlmRunData).AlmOtaSetup(otaRun);
                        var otaRunTest = (Test)otaTestFactory[otaRun.TestId];
                        runReport2Helper.DoRunInfoWSteps(report, otaRun, otaTestSet, otaRunTest, 2);

                        var includeRequirementsVariable = _ReportConsequence.GetParamValue("includeRequirementsVariable");
                        if (runRulesetEntity.RulesetContext.GetVariable(includeRequirementsVariable, RulesetVarType.Transaction).Equals("Y"))
                        {
                            runReport2Helper.DoCoveredReqs(report, otaRunTest);
                        }

                        var includeDefectsVariable = _ReportConsequence.GetParamValue("includeDefectsVariable");
                        if (runRulesetEntity.RulesetContext.GetVariable(includeDefectsVariable, RulesetVarType.Transaction).Equals("Y"))
                        {
                            runReport2Helper.DoLinkedDefects(report, otaRun);
                        }
                    }
                }
            }

            // The report is closed only after every test instance has been written.
            report.Close(false, "Password");

            // The returned path includes any numbered suffix chosen in the delete loop.
            return outputFilename;
        }
        
    }
}

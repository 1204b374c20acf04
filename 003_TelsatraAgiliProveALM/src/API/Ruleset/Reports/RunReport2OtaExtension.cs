/*
 * Builds a PDF or DOCX report for the current ALM run and returns the path of the file it wrote.
 * RunMethod takes a single RunReport2Consequence and checks that the ALM client is the integration
 * client. It then picks the output format, frees or chooses a file name in the user's personal
 * folder, and loads the run's test set and test over the OTA connection. Next it reads a JSON
 * report configuration from a ruleset variable and passes everything to RunReport2Helper. The
 * helper writes the header and footer, then the run details with steps, then covered requirements
 * and linked defects only when their switch variables say so, before the report is closed.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.IO;
using Newtonsoft.Json;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class RunReport2OtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRunReport2";
        public const string LONG_DESC = "Run Report2 Ota functionality";

        private TDConnection otaTDConn;

        private API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport;

        /// <summary>
        /// Set from parameters[0] on every RunMethod call and read for all later parameter lookups
        /// in that call.
        /// </summary>
        private RunReport2Consequence _ReportConsequence = null;
        public RunReport2OtaExtension(TDConnection otaTDConn, API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        public object RunMethod(object[] parameters)
        {

            // Exactly one parameter is accepted, and it must be a RunReport2Consequence, or the
            // cast below throws InvalidCastException.
            if (parameters.Length != 1)
            {
                throw new ArgumentException("Incorrect number of parameters");
            }

            // Only the HPINTEGRATION client type gets past this point; any other client type ends
            // the call before any file is touched.
            if (((IALMAgiliProveSupport)almSystemEntitySupport.ALMSystemSupport).ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
            {
                throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");
            }

            _ReportConsequence = (RunReport2Consequence)parameters[0];

            var includeWatermark = _ReportConsequence.GetParamValueBool("watermark");

            String reportOutputFormat = this.almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("reportFormat"));

            // The token-parsed value is kept only when it matches "pdf" or "docx" ignoring case,
            // and its original casing goes into the extension. For example, "DOCX" stays "DOCX",
            // while "xlsx" or an empty value becomes "pdf".
            if (String.IsNullOrEmpty(reportOutputFormat) ||
                    (!reportOutputFormat.Equals("pdf", StringComparison.OrdinalIgnoreCase) &&
                    !reportOutputFormat.Equals("docx", StringComparison.OrdinalIgnoreCase)))
            {
                reportOutputFormat = "pdf";
            }

            var runEntitySupport = (IRunSystemEntitySupport)almSystemEntitySupport;

            Run run = ((AlmRunData)runEntitySupport.AlmRunData).GetOtaRun();
            AbstractRulesetEntity rulesetRun = (AbstractRulesetEntity)runEntitySupport.RulesetContext.GetRulesetEntity("Run");

            // The base is built without an extension so that the numbered suffixes added in the
            // loop land before the extension.
            string filenameBase = Environment.GetFolderPath(Environment.SpecialFolder.Personal) +
                @"\Run_" +
                otaTDConn.DomainName.CleanFileName('-') +
                "-" +
                otaTDConn.ProjectName.CleanFileName('-') +
                "__" +
                runEntitySupport.Id +
                "_" +
                runEntitySupport.Name.CleanFileName('-');


            string filename = filenameBase + "." + reportOutputFormat;

            int i = 0;

            // File.Delete does not throw when the file is missing, so the loop stops at the first
            // name that is free or could be removed. An IOException other than a path that is too
            // long, such as the file being open elsewhere, moves on to a numbered name:
            // Run_d-p__42_x.pdf, then Run_d-p__42_x_1.pdf, _2 and so on. Other exceptions end the call.
            while (true)
            {
                try
                {
                    File.Delete(filename);
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    i++;
                    filename = filenameBase + "_" + i + "." + reportOutputFormat;
                    continue;

                }
                break;
            }

            IReport testReport = Telsatra.CoreSpirePdfReporting.SpireReportingFactory.CreateReport();

            testReport.InitNewFile(filename, true);

            // The test set and the test are looked up by the IDs stored on the run and are handed
            // to DoRunInfoWSteps.
            TestSetFactory testSetFactory = otaTDConn.TestSetFactory;
            TestSet testSet = testSetFactory[run.TestSetID];


            TestFactory testFactory = otaTDConn.TestFactory;
            Test test = testFactory[run.TestId];

            string reportConfigString = _ReportConsequence.GetParamValue("reportConfig");
            // A value written as a token, such as "#cfg#", is reduced to "cfg" so it can be used
            // as a variable name. A plain name is used as it stands.
            if (reportConfigString.StartsWith("#") && reportConfigString.EndsWith("#"))
            {
                reportConfigString = reportConfigString.GetTextBetween("#", "#");
            }
           // The variable must hold JSON that matches RunReportConfig. It is deserialized when the
           // options are built below.
           String reportConfigRulesetJson = this.almSystemEntitySupport.RulesetContext.GetVariable(reportConfigString);


            RunReport2Options runReport2Options = new RunReport2Options() {
                otaTDConn = this.otaTDConn,
                almRunSystemEntitySupport = almSystemEntitySupport.ALMSystemSupport.RunSystemEntitySupport,
                rulesetEntity = rulesetRun,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),
                runReportConfig = JsonConvert.DeserializeObject<RunReportConfig>(reportConfigRulesetJson),
                attachmentHelper = new AttachmentHelper(almSystemEntitySupport)
            };

            RunReport2Helper runReport2Helper = new RunReport2Helper(runReport2Options, testReport);

            // The header and footer are written before any content section, and the sections
            // follow in the order of these calls.
            runReport2Helper.DoHeaderFooter(testReport);
               
            runReport2Helper.DoRunInfoWSteps(testReport, run, testSet, test, 1);

            String includeReqs = _ReportConsequence.GetParamValue("includeRequirementsVariable");
            // The section is added only when the transaction variable equals exactly "Y"; "y" or
            // "Yes" leave it out.
            if (rulesetRun.RulesetContext.GetVariable(includeReqs, RulesetVarType.Transaction).Equals("Y"))
            {
                runReport2Helper.DoCoveredReqs(testReport, test);
            }

            String includeDefects = _ReportConsequence.GetParamValue("includeDefectsVariable");
            if (rulesetRun.RulesetContext.GetVariable(includeDefects, RulesetVarType.Transaction).Equals("Y"))
            {
                runReport2Helper.DoLinkedDefects(testReport, run);
            }


            testReport.Close(false, "Password");
            // The returned path may carry a numbered suffix when the first-choice name could not
            // be freed.
            return filename;
        }
    }
}

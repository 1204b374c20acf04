/*
 * Produces a Word document for one test run and its steps, and returns the path of the written
 * file. It works only for the HP integration client. RunMethod takes the report consequence as its
 * single parameter and reads the current run from the entity support's run data. It then picks a
 * usable file name in the user's Personal folder. An open report and the consequence's header,
 * footer and field lists go to RunReportHelper, which writes the header/footer and the run section
 * before the report is closed.
 */
using System;

using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Mercury.TD.Client.Ota.QC9;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;

using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.OpenXmlReporting;

using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.CoreReporting.Interfaces;

using System.IO;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Keeps the OTA connection and entity support given at construction for every call;
    /// _ReportConsequence is overwritten by each RunMethod call.
    /// </summary>
    internal class RunReportOtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRunReport";
        public const string LONG_DESC = "Run Report Ota functionality";

        private IALMSystemEntitySupport almSystemEntitySupport;
        private RunReportConsequence _ReportConsequence = null;
        private Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn;

        public RunReportOtaExtension(Mercury.TD.Client.Ota.QC9.TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;

        }



        public object RunMethod(object[] parameters)
        {
            // Exactly one parameter is expected, and it must be a RunReportConsequence, otherwise
            // the cast below throws InvalidCastException.
            if (parameters.Length != 1)
                throw new ArgumentException("Incorrect number of parameters");


            if (almSystemEntitySupport.ALMSystemSupport.ClientType != Telsatra.AgiliProve.ALM.Data.Enums.ALMClientType.HPINTEGRATION)
                throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");

            _ReportConsequence = ((RunReportConsequence)parameters[0]);

            // Watermark options
            bool watermark = _ReportConsequence.GetParamValueBool("watermark");

            var runSystemEntitySupport = (IRunSystemEntitySupport)almSystemEntitySupport;

            Run _currentRun = ((AlmRunData)runSystemEntitySupport.AlmRunData).GetOtaRun();

            var rulesetEntity = (AbstractRulesetEntity)runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");

            // Combines domain, project, run id and run name, each cleaned with '-' as the
            // replacement character; e.g. domain D, project P, run 12 named R gives
            // Personal\Run_D-P__12_R.
            string basePath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "\\" +
                              "Run_" + otaTDConn.DomainName.CleanFileName('-') + "-" +
                              otaTDConn.ProjectName.CleanFileName('-') + "__" + runSystemEntitySupport.Id + "_" + runSystemEntitySupport.Name.CleanFileName('-');

            string fileName = basePath + ".docx";

            int fileIndex = 0;
            // Deletes any earlier report of the same name; if that file is locked and Delete
            // raises IOException, the next numbered name is tried (_1.docx, then _2.docx, and so
            // on) until one is deleted or is absent, since File.Delete does not throw for a
            // missing file.
            while (true)
            {
                try
                {
                    File.Delete(fileName);
                    break;
                }
                catch (PathTooLongException)
                {
                    // PathTooLongException derives from IOException, so it must be handled before
                    // the general handler; otherwise the loop would keep lengthening a name that
                    // is already too long.
                    throw;
                }
                catch (IOException e)
                {
                    fileIndex++;
                    fileName = basePath + "_" + fileIndex + ".docx";
                }
            }

            IReport report = WordReportFactory.CreateWordReport();
            report.InitNewFile(fileName, true);
            RunReportOptions options = new RunReportOptions()
            {
                otaTDConn = otaTDConn,
                almRunSystemEntitySupport = almSystemEntitySupport.ALMSystemSupport.RunSystemEntitySupport,
                rulesetEntity = rulesetEntity,
                lstHeaderLines = _ReportConsequence._lstHeaderLines,
                lstFooterLines = _ReportConsequence._lstFooterLines,
                lstAddlRunFields = _ReportConsequence._lstAddlRunFields,
                lstAddlStepFields = _ReportConsequence._lstAddlStepFields,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),				
				attachmentHelper = new AttachmentHelper(almSystemEntitySupport)
            };

            RunReportHelper runReportHelper = new RunReportHelper(options, report);
            runReportHelper.DoHeaderFooter(report);

            // The run's test set and test are fetched by id from the OTA factories so the helper
            // receives the full objects alongside the run.
            runReportHelper.DoRunInfoWSteps(report, _currentRun, (TestSet)((TestSetFactory)otaTDConn.TestSetFactory)[_currentRun.TestSetID], (Test)((TestFactory)otaTDConn.TestFactory)[_currentRun.TestId], 1);


            report.Close(false, "Password");
            // The caller receives this path to open the finished document.
            return fileName;
        }

    }
}

/*
 * Builds a Word report of the runs in the current test set and returns the path of the file it
 * wrote. RunMethod checks that it got one parameter and an integration client, then reads the
 * watermark and lastRunOnly settings from the consequence it was passed. It picks a .docx name in
 * the user's documents folder that can be overwritten and opens a new report there. It then packs
 * the connection, run support, header and footer lines and extra field lists into a
 * RunReportOptions for RunReportHelper, which writes the header and footer and then one section
 * per run.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using System.IO;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.OpenXmlReporting;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class RunReportFromTestSetOtaExtension : Telsatra.AgiliProve.ALM.API.Interfaces.IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRunReport";
        public const string LONG_DESC = "Run Report Ota functionality";
        private TDConnection otaTDConn = null;
        private IALMSystemEntitySupport almSystemEntitySupport = null;

        /// <summary>
        /// Set on each RunMethod call, so a second call on the same instance replaces it.
        /// </summary>
        private RunReportFromTestSetConsequence _ReportConsequence = null;

        // CTOR
        public RunReportFromTestSetOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }
        public object RunMethod(object[] parameters)
        {
            // The single parameter is cast to RunReportFromTestSetConsequence below, so an
            // argument of any other type throws InvalidCastException there.
            if (parameters.Length != 1)
            {
                throw new ArgumentException("Incorrect number of parameters");
            }

            // throw on not integration client
            if (this.almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
            {
                throw new InvalidOperationException("RunReportFromTest is current not supported for non Integration Client");
            }

            // Get report config from consequence params
            this._ReportConsequence = (RunReportFromTestSetConsequence)parameters[0];
            bool watermark = _ReportConsequence.GetParamValueBool("watermark");
            // The flag is true only when the parsed token text is exactly "True"; any other text,
            // such as "true", reports every run.
            bool lastRunOnly = this.almSystemEntitySupport.RulesetContext.ParseTokens(this._ReportConsequence.GetParamValue("lastRunOnly")).Equals("True");

            // objs used downstream
            var testsetAlmSystemSupport = (ITestSetSystemEntitySupport)this.almSystemEntitySupport;
            var runALMSystemSupport = this.almSystemEntitySupport.ALMSystemSupport.RunSystemEntitySupport;
            var testSet = ((Telsatra.AgiliProve.ALM.Data.COM.AlmTestSetData)testsetAlmSystemSupport.AlmTestSetData).GetOtaTestSet();
            AbstractRulesetEntity run_rse = (AbstractRulesetEntity)runALMSystemSupport.RulesetContext.GetRulesetEntity("Run");

            // Build new report filename
            var testsetId = testsetAlmSystemSupport.Id;
            var testsetName = testsetAlmSystemSupport.Name;
            // For domain D, project P, test set 12 named Smoke this gives
            // Documents\TestSet_D-P__12_Smoke; domain, project and name pass through CleanFileName
            // with '-', but the id does not.
            var rp_fnbase = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TestSet_" 
                + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-')
                + "__" + testsetId + "_" + testsetName.CleanFileName('-');
            var rp_fn = rp_fnbase + ".docx";
            var rp_dupe = 0;
            // Deleting clears any old report with this name. An IOException, such as a file held
            // open, moves on to _1, _2 and so on until a delete succeeds. A too-long path is
            // rethrown, because adding a suffix only makes it longer.
            while (true)
            {
                try
                {
                    File.Delete(rp_fn);
                    break;
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    rp_dupe = rp_dupe + 1;
                    rp_fn = rp_fnbase + "_" + rp_dupe + ".docx";
                    continue;
                }

            };


            // Open New Report
            IReport r = WordReportFactory.CreateWordReport();
            r.InitNewFile(rp_fn, true);


            // Get OTA objects
            TestSetFactory tsf = (TestSetFactory)otaTDConn.TestSetFactory;
            TestFactory tf = (TestFactory)otaTDConn.TestFactory;

            RunReportOptions runReportOptions = new RunReportOptions()
            {
                otaTDConn = otaTDConn,
                almRunSystemEntitySupport = runALMSystemSupport,
                rulesetEntity = run_rse,
                lstHeaderLines = _ReportConsequence._lstHeaderLines,
                lstFooterLines = _ReportConsequence._lstFooterLines,
                lstAddlRunFields = _ReportConsequence._lstAddlRunFields,
                lstAddlStepFields = _ReportConsequence._lstAddlStepFields,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),
                attachmentHelper = new AttachmentHelper(this.almSystemEntitySupport)
            };

            var runReportHelper = new RunReportHelper(runReportOptions, r);

            // Create Header/Footer
            runReportHelper.DoHeaderFooter(r);
            

            // send the new test set content to a list just to be safe
            TSTestFactory TSE = testSet.TSTestFactory;
            List listTStests = TSE.NewList("[force_refresh]");

            // OTA lists are indexed from 1, so the loop runs from 1 to Count inclusive.
            for (int i = 1; i <= listTStests.Count; i++)
            {
                TSTest TST = (TSTest)listTStests[i];
                if (lastRunOnly)
                {
                    Run runOTAObj   = (Run)TST.LastRun;
                    int testId;
                    // If the last run or its test id cannot be read, this test instance is skipped
                    // and the report goes on.
                    try
                    {
                        // AlmOtaSetup points the shared run data at this run before the helper
                        // writes it, so the two calls must stay in this order.
                        testId      = runOTAObj.TestId;
                        ((Telsatra.AgiliProve.ALM.Data.COM.AlmRunData)runALMSystemSupport.AlmRunData).AlmOtaSetup(runOTAObj);
                    }
                    catch
                    {
                        // skip test instances whose last run cannot be loaded
                        continue;
                    }
                    // The test factory is indexed by the run's test id to get the design test that
                    // goes with the run.
                    Test testOTAObj = (Test)tf[testId];
                    runReportHelper.DoRunInfoWSteps(r, runOTAObj, testSet, testOTAObj, 2);
                }
                else
                {
                    // This branch has no try/catch, so one run that fails to load stops the whole
                    // report.
                    RunFactory rf       = (RunFactory)TST.RunFactory;
                    List list           = rf.NewList("[force_refresh]");
                    for (int j = 1; j <= list.Count; j++)
                    {
                        Run runOTAObj = (Run)list[j];
                        ((Telsatra.AgiliProve.ALM.Data.COM.AlmRunData)runALMSystemSupport.AlmRunData).AlmOtaSetup(runOTAObj);
                        Test testOTAObj = (Test)tf[runOTAObj.TestId];
                        runReportHelper.DoRunInfoWSteps(r, runOTAObj , testSet, testOTAObj, 2);
                    }

                }

            }

            // Final Close of Word Report 
            r.Close(false, "Password");
            
            // Returns the name actually used, which may carry a _n suffix.
            return rp_fn;
        }
    }
}

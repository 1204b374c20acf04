/*
 * Builds a Word (.docx) report for a test lab folder tree and returns the path of the file it
 * wrote. RunMethod checks the single consequence parameter, reads its options, picks a free file
 * name and opens the report, then hands the folder to DoTestLabFolder. That method recurses
 * depth-first, DoTestSet writes each set's status table, and DoTestInstanceInfo renders runs
 * through the shared RunReportHelper. The Do methods read fields that RunMethod sets, so RunMethod
 * must run first. Heading levels grow by one at each level of nesting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Drawing;

using Microsoft.CSharp.RuntimeBinder;

using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;

using Mercury.TD.Client.Ota.QC9;

using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.OpenXmlReporting;
using System.IO;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Report extension driven by a RunReportFromTestSetFolderConsequence; it holds per-call state
    /// in fields and so is not meant for concurrent RunMethod calls.
    /// </summary>
    class RunReportFromTestSetFolderOtaExtension : IDataExtension
    {
        //Static extension codes
        public const string SHORT_DESC = "!PlugIn: OtaRunReportFromTestSetFolder";
        public const string LONG_DESC = "Run Report Ota functionality";


        /// <summary>
        /// Supplies the domain and project names for the file name and the TestFactory used to
        /// resolve each run's test.
        /// </summary>
        private TDConnection otaTDConn;
        private IALMSystemEntitySupport almSystemEntitySupport;


        /// <summary>
        /// Run support whose AlmRunData is primed with each OTA run before the helper renders it.
        /// </summary>
        private IRunSystemEntitySupport _runSES;

        /// <summary>
        /// Its StatusField, mapped through the TestSet ruleset entity, gives the value shown as
        /// Approval Status.
        /// </summary>
        private IStateMachine _TestSetStateMachine;

        //Extension Consequence
        private RunReportFromTestSetFolderConsequence _ReportConsequence = null;


        //Ruleset Entities
        private AbstractRulesetEntity _TestSetRulesetEntity = null;


        //Defaults
        bool _LastRunOnly = true;


        //Color
        Color shadeColor = Color.LightGray;

        //Run Report Helper
        RunReportHelper _rrh = null;

        public RunReportFromTestSetFolderOtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }


        /// <summary>
        /// Expects exactly one argument, the consequence, and returns the .docx path as a string.
        /// </summary>
        public object RunMethod(object[] parameters)
        {
            if (parameters.Length != 1)
            {
                throw new ArgumentException("Incorrect number of parameters");
            }

            if (almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
            {
                throw new InvalidOperationException("RunReportFromTest is current not supported for non Integration Client");
            }

            _ReportConsequence = (RunReportFromTestSetFolderConsequence)parameters[0];
            bool _Watermark = _ReportConsequence.GetParamValueBool("watermark");

            // The tokens are resolved first, then compared case-sensitively with "True", so
            // "true", "1" or an empty value all turn last-run-only mode off.
            _LastRunOnly = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("lastRunOnly")).Equals("True") ? true : false;


            // Assumes the support object also implements test set support; otherwise the cast
            // throws InvalidCastException.
            ITestSetSystemEntitySupport _testsetSES = (ITestSetSystemEntitySupport)almSystemEntitySupport;
            _runSES = _testsetSES.ALMSystemSupport.RunSystemEntitySupport;

            _TestSetRulesetEntity = (AbstractRulesetEntity)_runSES.RulesetContext.GetRulesetEntity("TestSet");

            // Uses the first state machine name, so an entity with no state machines throws here.
            _TestSetStateMachine = _TestSetRulesetEntity.GetStateMachine(_TestSetRulesetEntity.GetStateMachineNames()[0]);



            TestLabFolder otaTestLabFolder = ((AlmTestSetData)_testsetSES.AlmTestSetData).GetOtaTestSetFolder();

            // The report goes to the user's Documents folder, named from the cleaned domain,
            // project and folder names.
            String wordReportPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TestSet_" + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-') + "__" + ((ISysTreeNode2)otaTestLabFolder).Name.CleanFileName('-');
            String wordReportPathDocx = wordReportPath + ".docx";
            int nameSrunt = 0;

            // Clears the target name before writing; if a file with that name is locked or can't
            // be deleted, it tries TestSet_D-P__F_1.docx, then _2, and so on until a delete
            // succeeds or no file exists, since File.Delete does not throw for a missing file.
            while (true)
            {
                try
                {
                    // PathTooLongException derives from IOException, so it has to be caught first;
                    // a longer suffixed name could never fix it.
                    File.Delete(wordReportPathDocx);
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    nameSrunt++;
                    wordReportPathDocx = wordReportPath + "_" + nameSrunt + ".docx";
                    continue;
                }

                break;
            }


            // The Run ruleset entity lets the helper map run fields to ALM field names.
            AbstractRulesetEntity rseRun = (AbstractRulesetEntity)_TestSetRulesetEntity.RulesetContext.GetRulesetEntity("Run");

            RunReportOptions rro = new RunReportOptions()
            {
                otaTDConn = this.otaTDConn,
                almRunSystemEntitySupport = _testsetSES.ALMSystemSupport.RunSystemEntitySupport,
                rulesetEntity = rseRun,
                lstHeaderLines = _ReportConsequence._lstHeaderLines,
                lstFooterLines = _ReportConsequence._lstFooterLines,
                lstAddlRunFields = _ReportConsequence._lstAddlRunFields,
                lstAddlStepFields = _ReportConsequence._lstAddlStepFields,
                watermark = _ReportConsequence.GetParamValueBool("watermark"),

                attachmentHelper = new AttachmentHelper(almSystemEntitySupport)
            };

            IReport wordReport = WordReportFactory.CreateWordReport();
            _rrh = new RunReportHelper(rro,wordReport);

            wordReport.InitNewFile(wordReportPathDocx, true);
            // Header and footer are set up before any body content is added.
            _rrh.DoHeaderFooter(wordReport);


            // Starts the root folder at Heading1; a subfolder one level down gets Heading2, its
            // test sets Heading3, and so on.
            DoTestLabFolder(wordReport, otaTestLabFolder, 1);

            wordReport.Close(false, "Password");
            // May carry a numeric suffix if earlier names were locked.
            return wordReportPathDocx;


        }


        private void DoTestLabFolder(IReport wordReport, TestLabFolder otaTestLabFolder, int headingLevel)
        {

            ISysTreeNode2 stn2 = (ISysTreeNode2)otaTestLabFolder;

            // Each folder gets a heading styled by depth and then its full tree path.
            wordReport.AddParagraphWithStyle("Folder : " + stn2.Name, "Heading" + headingLevel.ToString());
            wordReport.AddParagraph(stn2.Path);


            List sfList = ((TestLabFolderFactory)otaTestLabFolder.TestLabFolderFactory).NewList("");




            // OTA lists are indexed from 1, so the loop runs from 1 through Count inclusive.
            for (int i = 1; i <= sfList.Count; i++)
            {
                TestLabFolder sf = (TestLabFolder)sfList[i];

                // Subfolders are written before this folder's own test sets, so the report follows
                // the tree depth-first.
                DoTestLabFolder(wordReport, sf, headingLevel + 1);
            }


            TestSetFactory tsFactory = (TestSetFactory)otaTestLabFolder.TestSetFactory;

            List tsList = tsFactory.NewList("");

            for (int i = 1; i <= tsList.Count; i++)
            {
                TestSet otaTestSet = (TestSet)tsList[i];

                // Test sets sit one heading level below their folder.
                DoTestSet(wordReport, otaTestSet, headingLevel + 1);
            }


        }




        private void DoTestSet(IReport wordReport, TestSet otaTestSet, int headingLevel)
        {
            wordReport.AddParagraphWithStyle(string.Format("Test Set : {0} : {1}", otaTestSet.ID, otaTestSet.Name), "Heading" + headingLevel.ToString());

            // Label rows are shaded and every row merges both columns, so each label and value
            // spans the full table width.
            ITable table = wordReport.CreateTable(2, 2, false, new List<float> { 3f, 3f });

            int rowIndex = 0;

            table.GetCell(rowIndex, 0).SetText("Test Set Name");
            table.GetRow(rowIndex).Shading(shadeColor).CellColSpan(0, 2);
            rowIndex++;

            table.GetCell(rowIndex, 0).SetText(otaTestSet.Name);
            table.GetRow(rowIndex).CellColSpan(0, 2);
            rowIndex++;


            table.GetCell(rowIndex, 0).SetText("Approval Status");
            table.GetRow(rowIndex).Shading(shadeColor).CellColSpan(0, 2);
            rowIndex++;
            // A null field value becomes an empty cell via getFieldValue.
            table.GetCell(rowIndex, 0).SetText(getFieldValue(otaTestSet, _TestSetRulesetEntity.GetFieldName(_TestSetStateMachine.StatusField)));
            table.GetRow(rowIndex).CellColSpan(0, 2);

            wordReport.AddBodyTable(table);
            // The blank paragraph keeps the table apart from the next heading.
            wordReport.AddParagraph(" ");




            TSTestFactory tsTestFactory = otaTestSet.TSTestFactory;
            List tsTestList = tsTestFactory.NewList("[force_refresh]");

            for (int i = 1; i <= tsTestList.Count; i++)
            {
                TSTest otaTSTest = (TSTest)tsTestList[i];

                // Test instances sit one heading level below the test set, and their runs one
                // level below that.
                DoTestInstanceInfo(wordReport, otaTestSet, otaTSTest, headingLevel + 1);


            }

        }


        private void DoTestInstanceInfo(IReport wordReport, TestSet otaTestSet, TSTest otaTSTest, int headingLevel)
        {

            wordReport.AddParagraphWithStyle("Test Instance : " + otaTSTest.Name, "Heading" + headingLevel.ToString());

            TestFactory testFactory = (TestFactory)otaTDConn.TestFactory;
            if (_LastRunOnly)
            {
                Run lastRun = (Run)otaTSTest.LastRun;


                // With no last run, reading TestId throws and the instance reports "No Runs"; an
                // exception from setup or rendering lands in the same catch.
                try
                {
                    int i = lastRun.TestId;

                    //Need to Set the almRunData
                    ((AlmRunData)_runSES.AlmRunData).AlmOtaSetup(lastRun);


                    // The design test is resolved by the run's TestId so the helper can show test
                    // details next to the run.
                    Test otaTest = (Test)testFactory[lastRun.TestId];


                    _rrh.DoRunInfoWSteps(wordReport, lastRun, otaTestSet, otaTest, headingLevel + 1);

                }
                catch
                {
                    wordReport.AddParagraph("No Runs");

                }


            }
            else
            {

                RunFactory runFactory = (RunFactory)otaTSTest.RunFactory;
                List runList = runFactory.NewList("[force_refresh]");

                // An instance with zero runs gets a single "No Runs" paragraph.
                if (runList.Count <= 0)
                {
                    wordReport.AddParagraph("No Runs");

                }
                else
                {
                    // Walks the list backwards, so with three runs the order is index 3, 2, 1.
                    for (int i = runList.Count; i > 0; i--)
                    {
                        // Unlike the last-run path, exceptions here are not caught and end the
                        // whole report call.
                        Run otaRun = (Run)runList[i];

                        ((AlmRunData)_runSES.AlmRunData).AlmOtaSetup(otaRun);

                        Test otaTest = (Test)testFactory[otaRun.TestId];


                        _rrh.DoRunInfoWSteps(wordReport, otaRun, otaTestSet, otaTest, headingLevel + 1);


                    }



                }

            }



        }





        private string getFieldValue(TestSet otaTestSet, string fieldName)
        {
            // Indexes the OTA test set by field name and maps a null value to an empty string.
            return otaTestSet[fieldName]?.ToString() ?? "";
        }






    }


}

/*
 * Builds run reports for every test set under an ALM test lab folder and its subfolders, as PDF or
 * DOCX. RunMethod reads the options from the consequence and the ruleset variables, and builds a
 * shared RunReport2Options. It then walks the folder tree recursively with DoTestLabFolder, which
 * calls DoTestSet for each test set and DoTestInstanceInfo for each test instance. In single-file
 * mode one report object stays open across the whole walk. Otherwise each test set gets its own
 * file, in a folder tree that mirrors the test lab folders, and _BaseFolder tracks the current
 * output folder during the recursion. The per-run content is written by a RunReport2Helper, which
 * is created anew for each report file.
 */
using System;
using System.Collections.Generic;

using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;

using System.IO;
using Telsatra.CoreReporting.Interfaces;
using System.Drawing;
using System.Diagnostics.Contracts;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Enums;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Data extension that turns a test lab folder into run reports; it is driven through
    /// RunMethod.
    /// </summary>
    class RunReport2FromTestSetFolderOtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRunReport2FromTestSetFolder";
        public const string LONG_DESC = "Run Report Ota functionality";

        /// <summary>
        /// OTA connection that supplies the domain and project names for output paths and the test
        /// factory used to look up each run's test.
        /// </summary>
        private TDConnection otaTDConn;
        /// <summary>
        /// Must also implement ITestSetSystemEntitySupport, because RunMethod casts it to that
        /// interface to reach the test set folder.
        /// </summary>
        private AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport;
        private AgiliProve.ALM.API.Interfaces.Ruleset.IRunSystemEntitySupport _runSES;
        private AgiliProve.Core.API.Interfaces.Ruleset.IStateMachine _TestSetStateMachine;

        /// <summary>
        /// Consequence passed to RunMethod; its parameter values are read again later for each run,
        /// inside DoTestInstanceInfo.
        /// </summary>
        private RunReport2FromTestSetFolderConsequence _ReportConsequence = null;
        private Core.Ruleset.AbstractRulesetEntity _TestSetRulesetEntity = null;
        /// <summary>
        /// True when the "lastRunOnly" parameter parses to exactly "True" (case-sensitive); then
        /// only each instance's last run is reported.
        /// </summary>
        private bool _LastRunOnly = true;
        /// <summary>
        /// Chooses between one combined report (true) and one file per test set in a folder tree
        /// (false).
        /// </summary>
        private bool _SingleFile = false;
        /// <summary>
        /// Length limits passed to FolderFileHelper. int.TryParse overwrites these with 0 when the
        /// parameter is missing or not a number, so -1 survives only until RunMethod runs.
        /// </summary>
        private int _MaxFolderLength = -1;
        private int _MaxFileLength = -1;
        /// <summary>
        /// Current output folder in multi-file mode; DoTestLabFolder replaces it while recursing
        /// into a subfolder and restores it afterwards.
        /// </summary>
        private string _BaseFolder = "";
        /// <summary>
        /// Report currently being written: the single shared report, or the per-test-set report in
        /// multi-file mode.
        /// </summary>
        private Telsatra.CoreReporting.Interfaces.IReport _wordReport = null;

        private Color shadeColor = Color.LightGray;

        private Core.Ruleset.AbstractRulesetEntity _RulesetEntity = null;
        /// <summary>
        /// Helper bound to the current report; GetWordReport replaces it, so it must be called
        /// before any DoTestSet that writes run details.
        /// </summary>
        private RunReport2Helper _rrh = null;

        public RunReport2FromTestSetFolderOtaExtension(TDConnection otaTDConn, AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        /// <summary>
        /// Expects exactly one parameter, the RunReport2FromTestSetFolderConsequence. Returns the
        /// report file path in single-file mode, or the base output folder otherwise.
        /// </summary>
        public object RunMethod(object[] parameters)
        {
            if (parameters.Length != 1)
                throw new ArgumentException("Incorrect number of parameters");
            if (this.almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
                throw new InvalidOperationException("RunReportFromTest is current not supported for non Integration Client");
            this._ReportConsequence = (RunReport2FromTestSetFolderConsequence)parameters[0];
            string rptFormat = this.almSystemEntitySupport.RulesetContext.ParseTokens(this._ReportConsequence.GetParamValue("reportFormat"));
            // Any format other than "pdf" or "docx", in any letter case, falls back to pdf. For
            // example, "DOCX" is kept, while "xlsx" or an empty value becomes "pdf".
            if (string.IsNullOrEmpty(rptFormat) || (!rptFormat.Equals("pdf", StringComparison.OrdinalIgnoreCase) && !rptFormat.Equals("docx", StringComparison.OrdinalIgnoreCase)))
                rptFormat = "pdf";

            bool watermark = this._ReportConsequence.GetParamValueBool("watermark");

            this._LastRunOnly = this.almSystemEntitySupport.RulesetContext.ParseTokens(this._ReportConsequence.GetParamValue("lastRunOnly")).Equals("True");
            // Single-file mode is on unless the variable named by "singleFileVariable" holds
            // "False", in any letter case; "no", "0" or an empty string still give single-file
            // mode.
            this._SingleFile = ! this.almSystemEntitySupport.RulesetContext.GetVariable(this._ReportConsequence.GetParamValue("singleFileVariable")).Equals("False", StringComparison.OrdinalIgnoreCase);
            
            string maxFolderLength = this.almSystemEntitySupport.RulesetContext.ParseTokens(this._ReportConsequence.GetParamValue("maxFolderLength"));
            int.TryParse(maxFolderLength, out _MaxFolderLength);

            string maxFileLength = this.almSystemEntitySupport.RulesetContext.ParseTokens(this._ReportConsequence.GetParamValue("maxFileLength"));
            int.TryParse(maxFileLength, out _MaxFileLength);

            ITestSetSystemEntitySupport aesTestSetSystemEntitySupport = (ITestSetSystemEntitySupport)this.almSystemEntitySupport;

            this._runSES = (IRunSystemEntitySupport)((ITestSetSystemEntitySupport)this.almSystemEntitySupport).ALMSystemSupport.RunSystemEntitySupport;
            this._TestSetRulesetEntity = (Core.Ruleset.AbstractRulesetEntity)this._runSES.RulesetContext.GetRulesetEntity("TestSet");
            // The test set status column comes from the first state machine the TestSet entity
            // reports.
            this._TestSetStateMachine = this._TestSetRulesetEntity.GetStateMachine(this._TestSetRulesetEntity.GetStateMachineNames()[0]);

            TestLabFolder otaTestLabFolder = ((AlmTestSetData)aesTestSetSystemEntitySupport.AlmTestSetData).GetOtaTestSetFolder();
            this._RulesetEntity = (Core.Ruleset.AbstractRulesetEntity)this._runSES.RulesetContext.GetRulesetEntity("Run");

            Core.Ruleset.AbstractRulesetEntity tsRulesetEntity = (Core.Ruleset.AbstractRulesetEntity)_TestSetRulesetEntity.RulesetContext.GetRulesetEntity("Run");

            string reportConfigVar = this._ReportConsequence.GetParamValue("reportConfig");
            // The config parameter may name the variable wrapped in hashes, e.g. "#cfg#"; the
            // hashes are stripped so GetVariable receives "cfg". The variable's value is JSON for
            // RunReportConfig.
            if(reportConfigVar.StartsWith("#") && reportConfigVar.EndsWith("#"))
            {
                reportConfigVar = reportConfigVar.GetTextBetween("#", "#");
            }
            string reportConfig = this.almSystemEntitySupport.RulesetContext.GetVariable(reportConfigVar);

            Core.Ruleset.AbstractRulesetEntity runRulesetEntity = (Core.Ruleset.AbstractRulesetEntity)this._runSES.RulesetContext.GetRulesetEntity("Run");
            RunReport2Options rro = new RunReport2Options()
            {
                otaTDConn = this.otaTDConn,
                almRunSystemEntitySupport = ((IALMSystemEntitySupport)aesTestSetSystemEntitySupport).ALMSystemSupport.RunSystemEntitySupport,
                rulesetEntity = tsRulesetEntity,
                watermark = this._ReportConsequence.GetParamValueBool("watermark"),
                runReportConfig = Newtonsoft.Json.JsonConvert.DeserializeObject<RunReportConfig>(reportConfig),
                attachmentHelper = new AttachmentHelper(this.almSystemEntitySupport)
            };

            string retVal = "";

            if(this._SingleFile)
            {
                // Builds the path without an extension under the user's Personal folder, e.g.
                // "...\TestSet_<domain>-<project>__<folder>"; the format extension is added next.
                string fileFolder = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\TestSet_" + this.otaTDConn.DomainName.CleanFileName() + "-" + this.otaTDConn.ProjectName.CleanFileName() + "__" + ((ISysTreeNode2)otaTestLabFolder).Name.CleanFileName();
                string fileName = fileFolder + "." + rptFormat;
                int i = 0;
                // Deletes any earlier report of the same name. File.Delete does not throw when the
                // file is absent. If the file cannot be removed, for example because it is open,
                // the name gets a counter, e.g. "..._1.pdf", then "..._2.pdf", and deletion is
                // tried again.
                while (true)
                {
                    try
                    {
                        System.IO.File.Delete(fileName);
                        
                    }
                    catch(System.IO.DirectoryNotFoundException)
                    {
                        throw;
                    }
                    catch(System.IO.PathTooLongException)
                    {
                        throw;
                    }
                    catch(System.IO.IOException)
                    {
                        i = i + 1;
                        fileName = fileFolder + "_" + i.ToString()  + "." + rptFormat;
                        continue;
                    }
                    break;
                }

                // Opens the single report, and its helper, before the walk begins, so that every
                // test set is written into it.
                this._wordReport = this.GetWordReport(fileName, rro);

                // Walk the TestFolder tree and process each test set... 
                this.DoTestLabFolder(otaTestLabFolder, 1, rro, rptFormat);

                this._wordReport.Close(false, "Password");

                retVal = fileName;

            }
            else
            {
                // Root folder in multi-file mode, named from the domain, project and test lab
                // folder names; each top-level call to DoTestLabFolder creates a subfolder beneath
                // it.
                this._BaseFolder = FolderFileHelper.GetUniqueFolder_MyDocuments(this.otaTDConn.DomainName.CleanFileName() + "_" + this.otaTDConn.ProjectName.CleanFileName() + "--TestSet-" + ((ISysTreeNode2)otaTestLabFolder).Name.CleanFileName());
                System.IO.Directory.CreateDirectory(this._BaseFolder);

                // Walk the TestFolder tree and process each test set... 
                this.DoTestLabFolder(otaTestLabFolder, 1, rro, rptFormat);

                retVal = this._BaseFolder;
            }

            return retVal;
        }

        /// <summary>
        /// Creates a Spire-based report and resets the shared attachment helper. It binds a new
        /// RunReport2Helper to this report and writes the header and footer. The helper is built
        /// before InitNewFile, while DoHeaderFooter runs after it.
        /// </summary>
        private Telsatra.CoreReporting.Interfaces.IReport GetWordReport(string fileName, RunReport2Options rro)
        {
            IReport rptRun = Telsatra.CoreSpirePdfReporting.SpireReportingFactory.CreateReport();
            
            rro.attachmentHelper.Reset();
            _rrh = new RunReport2Helper(rro, rptRun);

            rptRun.InitNewFile(fileName, true);
            
            _rrh.DoHeaderFooter(rptRun);

            return rptRun;
        }

        /// <summary>
        /// Recursive walk. Child folders are processed before the folder's own test sets, and
        /// headingLevel grows by one per level, e.g. root folder Heading1, its test sets Heading2,
        /// a subfolder Heading2 and that subfolder's test sets Heading3.
        /// </summary>
        private void DoTestLabFolder(TestLabFolder otaTestLabFolder, int headingLevel, RunReport2Options rro, string rptFormat)
        {
            if (this._SingleFile)
            {
                ISysTreeNode2 tnTestLabFolder = (ISysTreeNode2)otaTestLabFolder;
                this._wordReport.AddParagraphWithStyle("Folder : " + tnTestLabFolder.Name, "Heading" + headingLevel.ToString());
                this._wordReport.AddParagraph(tnTestLabFolder.Path, null);

                List otaTestLabFolderList = otaTestLabFolder.TestLabFolderFactory.NewList("");

                // OTA lists are indexed from 1, so the loop runs from 1 to Count inclusive.
                for (int j = 1; j <= otaTestLabFolderList.Count; j++)
                {
                    TestLabFolder otaChildTestLabFolder = (TestLabFolder)otaTestLabFolderList[j];
                    DoTestLabFolder(otaChildTestLabFolder, headingLevel + 1, rro, rptFormat);
                }

                List otaTestSetList = otaTestLabFolder.TestSetFactory.NewList("");

                for (int i = 1; i <= otaTestSetList.Count; i++)
                {
                    TestSet otaTestSet = (TestSet)otaTestSetList[i];
                    this.DoTestSet(this._wordReport, otaTestSet, headingLevel + 1);
                }
            }
            else
            {
                // Saves the parent folder so that it can be restored once the child folders have
                // been handled.
                string tmpBaseFolder = this._BaseFolder;

                // For a root output folder Base and test lab folder "A", children are written
                // under Base\A, so subfolder "B" becomes Base\A\B.
                string baseFolder = FolderFileHelper.GetUniqueFolder(_BaseFolder, ((ISysTreeNode2)otaTestLabFolder).Name.CleanPathName(), this._MaxFolderLength);

                this._BaseFolder = baseFolder;
                System.IO.Directory.CreateDirectory(this._BaseFolder);

                List otaTestLabFolderList = otaTestLabFolder.TestLabFolderFactory.NewList("");

                for (int j = 1; j <= otaTestLabFolderList.Count; j++)
                {
                    TestLabFolder otaChildTestLabFolder = (TestLabFolder)otaTestLabFolderList[j];
                    DoTestLabFolder(otaChildTestLabFolder, headingLevel + 1, rro, rptFormat);
                }

                // Restoring the parent folder means the next sibling folder is placed next to this
                // one, not inside it; the test sets below use the local baseFolder.
                this._BaseFolder = tmpBaseFolder;
                List otaTestSetList = otaTestLabFolder.TestSetFactory.NewList("");
                for (int i = 1; i <= otaTestSetList.Count; i++)
                {
                    TestSet otaTestSet = (TestSet)otaTestSetList[i];

                    // One file per test set, named from the cleaned test set name plus the format
                    // extension and limited by _MaxFileLength.
                    string fileName = FolderFileHelper.GetUniqueFileName(baseFolder, otaTestSet.Name.CleanFileName()  + "." + rptFormat, this._MaxFileLength);

                    rro.attachmentHelper.Reset();
                    // A new report and helper are made for each test set, and the report is closed
                    // and cleared right after, so _wordReport is null between test sets.
                    this._wordReport = GetWordReport(fileName, rro);

                    this.DoTestSet(this._wordReport, otaTestSet, 1);
                    this._wordReport.Close(false, "Password");
                    this._wordReport = null;
                }
            }
        }

        /// <summary>
        /// Writes a heading "Test Set : id : name", a table of shaded label rows, each followed by
        /// a value row spanning both columns, and then one section per test instance at the next
        /// heading level.
        /// </summary>
        private void DoTestSet(IReport wordReport, TestSet otaTestSet, int headingLevel)
        {
            wordReport.AddParagraphWithStyle(String.Format("Test Set : {0} : {1}", otaTestSet.ID, otaTestSet.Name), "Heading" + headingLevel.ToString());

            ITable tblTestSetInfo = wordReport.CreateTable(2, 2, false, new List<float> { 3, 3 });
            int rowPos = 0;

            tblTestSetInfo.GetCell(rowPos, 0).SetText("Test Set Name", null);
            tblTestSetInfo.GetRow(rowPos).Shading(shadeColor).CellColSpan(0, 2);

            rowPos++;
            tblTestSetInfo.GetCell(rowPos, 0).SetText(otaTestSet.Name, null);
            tblTestSetInfo.GetRow(rowPos).CellColSpan(0, 2);

            rowPos++;
            tblTestSetInfo.GetCell(rowPos, 0).SetText("Approval Status", null);
            tblTestSetInfo.GetRow(rowPos).Shading(shadeColor).CellColSpan(0, 2);

            rowPos++;
            // The status value is read from the field that the TestSet state machine declares as
            // its status field, mapped to its field name by the ruleset entity.
            tblTestSetInfo.GetCell(rowPos, 0).SetText(getFieldValue(otaTestSet, this._TestSetRulesetEntity.GetFieldName(this._TestSetStateMachine.StatusField)), null);
            tblTestSetInfo.GetRow(rowPos).CellColSpan(0, 2);

            wordReport.AddBodyTable(tblTestSetInfo);
            wordReport.AddParagraph(" ", null);

            TSTestFactory tsTestFactory = otaTestSet.TSTestFactory;
            List otaTSTestFactoryList = tsTestFactory.NewList("[force_refresh]");

            for (int i = 1; i <= otaTSTestFactoryList.Count; i++)
            {
                TSTest otaTestInstance = (TSTest)otaTSTestFactoryList[i];
                this.DoTestInstanceInfo(wordReport, otaTestSet, otaTestInstance, headingLevel + 1);
            }
        }


        /// <summary>
        /// Writes an instance heading followed by its runs; each run's steps, covered requirements
        /// and linked defects are rendered by _rrh.
        /// </summary>
        private void DoTestInstanceInfo(IReport wordReport, TestSet otaTestSet, TSTest otaTSTest, int headingLevel)
        {
            wordReport.AddParagraphWithStyle("Test Instance : " + otaTSTest.Name, "Heading" + headingLevel.ToString());

            TestFactory testFactory = otaTDConn.TestFactory;
            // With last-run-only mode, any exception in this block, including a null LastRun
            // failing on TestId, is caught and "No Runs" is written instead.
            if (this._LastRunOnly)
            {
                Run otaRun = (Run)otaTSTest.LastRun;
                try
                {
                    int testID = otaRun.TestId;

                    ((AlmRunData)this._runSES.AlmRunData).AlmOtaSetup(otaRun);
                    Test execTest = (Test)testFactory[otaRun.TestId];

                    _rrh.DoRunInfoWSteps(wordReport, otaRun, otaTestSet, execTest, headingLevel + 1);

                    string requirementsVarName = this._ReportConsequence.GetParamValue("includeRequirementsVariable");
                    // Requirements and defects are added only when the named transaction variable
                    // is exactly "Y"; "y" or "Yes" leave them out.
                    if (this._RulesetEntity.RulesetContext.GetVariable(requirementsVarName, RulesetVarType.Transaction).Equals("Y"))
                    {
                        _rrh.DoCoveredReqs(wordReport, execTest);
                    }

                    string linkedDefectsVarName = this._ReportConsequence.GetParamValue("includeDefectsVariable");
                    if (this._RulesetEntity.RulesetContext.GetVariable(linkedDefectsVarName, RulesetVarType.Transaction).Equals("Y"))
                    {
                        _rrh.DoLinkedDefects(wordReport, otaRun);
                    }
                }
                catch
                {
                    wordReport.AddParagraph("No Runs", null);

                }   
            }
            else
            {
                RunFactory runFac = (RunFactory)otaTSTest.RunFactory;
                List runList = runFac.NewList("[force_refresh]");
                if (runList.Count > 0)
                {
                    // Runs are visited from the last list entry down to index 1, so they appear in
                    // reverse list order.
                    for (int r = runList.Count; r > 0; r--)
                    {
                        Run otaRun = (Run)runList[r];
                        ((AlmRunData)this._runSES.AlmRunData).AlmOtaSetup(otaRun);

                        Test execTest = (Test)testFactory[otaRun.TestId];

                        _rrh.DoRunInfoWSteps(wordReport, otaRun, otaTestSet, execTest, headingLevel + 1);

                        string requirementsVarName = this._ReportConsequence.GetParamValue("includeRequirementsVariable");
                        if (this._RulesetEntity.RulesetContext.GetVariable(requirementsVarName, RulesetVarType.Transaction).Equals("Y"))
                        {
                            _rrh.DoCoveredReqs(wordReport, execTest);
                        }

                        string linkedDefectsVarName = this._ReportConsequence.GetParamValue("includeDefectsVariable");
                        if (this._RulesetEntity.RulesetContext.GetVariable(linkedDefectsVarName, RulesetVarType.Transaction).Equals("Y"))
                        {
                            _rrh.DoLinkedDefects(wordReport, otaRun);
                        }
                    }
                }
                else
                {
                    // Only an empty run list reaches this line.
                    wordReport.AddParagraph("No Runs", null);

                }
            }   
        }

        private string getFieldValue(TestSet otaTestSet, string fieldName)
        { 
            // Concatenating with "" turns a null field value into an empty string and any other
            // value into its string form.
            return "" + otaTestSet[fieldName] ?? "";
        }
    }
}

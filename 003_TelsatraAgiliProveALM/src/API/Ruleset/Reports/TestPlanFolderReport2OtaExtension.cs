/*
 * Builds a test plan report for an ALM test folder tree as PDF or DOCX. It writes either one file
 * for the whole tree or a directory tree with one file per test. RunMethod reads the consequence
 * parameters and ruleset variables, builds one set of report options, then hands off to
 * DoTestFolderInfo, which recurses through subfolders and tests. The fields hold state shared by
 * RunMethod, GetWordReport and the recursion, so RunMethod must set them before the recursion
 * starts. GetWordReport must run before any test is written, because it also creates the helper
 * that writes test content.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.CoreSpirePdfReporting;
using Mercury.TD.Client.Ota.QC9;

using Newtonsoft.Json;
using System;
using System.IO;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /** @ingroup ALMTestFileAPI
*  @class TestPlanFolderReport2OtaExtension
*  @brief Support Class for TestPlanFolderReport.  Contains all of the OTA Code to do the reporting */
    class TestPlanFolderReport2OtaExtension : IDataExtension
    {

        public const String SHORT_DESC = "!PlugIn: Core: TestPlanFolderReport2OtaExtension";
        public const String LONG_DESC = "Report from Test Plan Folder";

        /// <summary>
        /// OTA connection whose domain and project names go into output paths, and which is passed
        /// into the report options.
        /// </summary>
        private TDConnection otaTDConn;
        private IALMSystemEntitySupport almSystemEntitySupport;

        /// <summary>
        /// Set by RunMethod from its single parameter; DoTestFolderInfo reads the include-option
        /// variable names from it.
        /// </summary>
        private TestPlanFolderReport2Consequence _ReportConsequence = null;
        /// <summary>
        /// Helper bound to the report most recently created by GetWordReport; it is replaced each
        /// time a new report is made.
        /// </summary>
        private TestPlanReport2Helper _trh = null;
        /// <summary>
        /// True unless the ruleset variable named by singleFileVariable equals "False", ignoring
        /// case; a value such as "No" still selects single-file mode.
        /// </summary>
        private bool _SingleFile = false;
        /// <summary>
        /// Length limits start at -1 but are always overwritten by RunMethod; a value that does not
        /// parse leaves 0, because Int32.TryParse sets its out argument to 0 on failure.
        /// </summary>
        private int _MaxFolderLength = -1;
        private int _MaxFileLength = -1;
        /// <summary>
        /// Directory that the current multi-file recursion level writes into; DoTestFolderInfo
        /// swaps it for a subfolder while recursing and then restores it.
        /// </summary>
        private string _BaseFolder = "";
        /// <summary>
        /// Report being written; in multi-file mode it is reopened for each test and set to null
        /// after closing.
        /// </summary>
        private IReport _wordReport = null;

        public TestPlanFolderReport2OtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {

            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
        }

        /// <summary>
        /// Expects exactly one parameter, castable to TestPlanFolderReport2Consequence, and returns
        /// the path of the single report file or of the base output folder.
        /// </summary>
        public Object RunMethod(Object[] parameters)
        {

            // check parameters
            if (parameters.Length != 1)
            {
                throw new ArgumentException("Incorrect number of parameters");
            }

            // Only the HPINTEGRATION client type is accepted; any other type stops the run before
            // any state is set.
            if (almSystemEntitySupport.ALMSystemSupport.ClientType != Telsatra.AgiliProve.ALM.Data.Enums.ALMClientType.HPINTEGRATION)
            {
                throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");
            }

            _ReportConsequence = (TestPlanFolderReport2Consequence)parameters[0];

            // This will be re-evaluated later, and used as an output type, don't want
            // to create something that doesn't match.
            //
            string returnValue;

            // The format is token-parsed; empty or unknown values fall back to pdf, while "DOCX"
            // passes the check and is used unchanged, giving a ".DOCX" extension.
            String reportFormat = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue(
                "reportFormat"
                ));
            if (String.IsNullOrEmpty(reportFormat) ||
                (!reportFormat.Equals("pdf", StringComparison.OrdinalIgnoreCase) &&
                 !reportFormat.Equals("docx", StringComparison.OrdinalIgnoreCase)))
            {
                reportFormat = "pdf";       // sensible default
            }

            // These are the Extended Entities ( not the OTA Objects )
            ITestSystemEntitySupport almTestSystemEntitySupport = (ITestSystemEntitySupport)almSystemEntitySupport;
            // Root test folder of the report, taken from the concrete AlmTestData; the casts throw
            // if the support objects are of other types.
            TestFolder otaTestFolder = ((AlmTestData)almTestSystemEntitySupport.AlmTestData).GetOtaTestFolder();
            AbstractRulesetEntity testRulesetEntity = (AbstractRulesetEntity)almTestSystemEntitySupport.RulesetContext.GetRulesetEntity("Test");

            _SingleFile = !(almSystemEntitySupport.RulesetContext.GetVariable(_ReportConsequence.GetParamValue("singleFileVariable")).Equals("False", StringComparison.OrdinalIgnoreCase));


            string maxFolderLenStr = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("maxFolderLength"));

            // No error is raised for a bad number; the limit simply becomes 0 and is passed to
            // FolderFileHelper as is.
            bool succ = Int32.TryParse(maxFolderLenStr, out _MaxFolderLength);

            String maxFileLenStr = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("maxFileLength"));
            succ = Int32.TryParse(maxFileLenStr, out _MaxFileLength);

            //
            // New stuff for Configs
            //
            string testReportConfigName = _ReportConsequence.GetParamValue(
                "reportConfig"
                );
            // Need to allow for embedded strings.
            if (testReportConfigName.StartsWith("#") &&
                        testReportConfigName.EndsWith("#"))
            {
                // support embedded ranges
                testReportConfigName = testReportConfigName.GetTextBetween("#", "#");
            }
            // The config name may be wrapped as #name#, in which case only the text between the
            // hashes is used, so "#Cfg#" reads variable Cfg; its JSON is deserialized once below.
            String testReportConfigJson = almSystemEntitySupport.RulesetContext.GetVariable(
                testReportConfigName
                );

            // These options are shared by every report created in this run, in both single-file
            // and multi-file modes.
            TestReport2Options rptOptions = new TestReport2Options
            {
                otaTDConn = this.otaTDConn,
                almTestSystemEntitySupport = almTestSystemEntitySupport,
                rulesetEntity = testRulesetEntity,
                watermark = _ReportConsequence.GetParamValueBool(
                    "watermark"
                    ),
                testReportConfig = JsonConvert.DeserializeObject<TestReportConfig>(
                    testReportConfigJson
                    ),
                attachmentHelper = new AttachmentHelper(almSystemEntitySupport),
            };


            // If single file, build a file otherise create some folders
            if (_SingleFile == true)
            {
                // A null description becomes an empty string, so the file name then ends in "__".
                string folder = otaTestFolder["AL_DESCRIPTION"]?.ToString() ?? "";
                // Builds the path without an extension in the Personal folder, for example domain
                // "D", project "P" and description "X" give Personal\TestFolder_D-P__X.
                string baseFolder = string.Format("{0}\\TestFolder_{1}-{2}__{3}", Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                                    otaTDConn.DomainName.CleanFileName('-'), otaTDConn.ProjectName.CleanFileName('-'), folder.CleanFileName('-'));
                string wordFile = baseFolder + "."+reportFormat;
                int cnt = 0;
                bool ret = false;
                // Deletes any existing file so the report starts fresh. A missing file does not
                // throw in File.Delete. If deletion fails with an IOException, such as a locked
                // file, it retries with a numbered name: X_1.pdf, then X_2.pdf, and so on.
                while (!ret)
                {
                    try
                    {
                        File.Delete(wordFile);
                        ret = true;
                    }
                    catch (PathTooLongException)
                    {
                        // PathTooLongException derives from IOException, so it is rethrown here;
                        // adding a suffix only makes the path longer, and retrying would never
                        // end.
                        throw;
                    }
                    catch (IOException e)
                    {
                        cnt++;
                        wordFile = baseFolder + "_" + cnt + "." + reportFormat;

                    }
                }
                // The report and _trh must exist before the recursion, which writes every folder
                // and test into this one file.
                _wordReport = GetWordReport(wordFile, rptOptions);
                DoTestFolderInfo(otaTestFolder, testRulesetEntity, 1, rptOptions, reportFormat);
                // Closed once, after the whole tree has been written.
                _wordReport.Close(false, "Password");
                returnValue = wordFile;
            }
            else
            {
                string folder = otaTestFolder["AL_DESCRIPTION"]?.ToString() ?? "";
                // Creates a unique folder name in My Documents from the domain and project; the
                // description is not part of this name.
                _BaseFolder = FolderFileHelper.GetUniqueFolder_MyDocuments(
                    "TestFolder_" + otaTDConn.DomainName.CleanFileName('-') + "-" + otaTDConn.ProjectName.CleanFileName('-')
                    );

                returnValue = _BaseFolder;

                // The base folder must exist before DoTestFolderInfo creates subfolders under it.
                Directory.CreateDirectory(_BaseFolder);
                DoTestFolderInfo(otaTestFolder, testRulesetEntity, 1, rptOptions, reportFormat);
            }

            return returnValue;
        }

        /// <summary>
        /// Creates a Spire report, binds a new _trh to it, initializes the file and adds the header
        /// and footer; callers store the result in _wordReport.
        /// </summary>
        private IReport GetWordReport(String fileName, TestReport2Options tro)
        {
            IReport wordReport = SpireReportingFactory.CreateReport();

            _trh = new TestPlanReport2Helper(tro, wordReport);

            wordReport.InitNewFile(fileName, true);
            _trh.DoHeaderFooter(wordReport);
            return wordReport;
        }

        /// <summary>
        /// In single-file mode each folder becomes a heading at headingLevel and its tests sit one
        /// level deeper. Subfolders are written before the folder's own tests. Example: root gets
        /// Heading1, its subfolder gets Heading2 and that subfolder's tests get Heading3, all
        /// before the root's tests at Heading2.
        /// </summary>
        private void DoTestFolderInfo(TestFolder otaTestFolder, AbstractRulesetEntity testRulesetEntity, int headingLevel,
            TestReport2Options tro, String rptFormat)
        {
            if (_SingleFile == true)
            {
                // Just put in a title 
                object folder = otaTestFolder["AL_DESCRIPTION"]?.ToString() ?? "";
                _wordReport.AddParagraphWithStyle(string.Format("Folder : {0}", folder), "Heading" + headingLevel);

                // OTA lists are indexed from 1, so the loops run from 1 to Count inclusive; an
                // empty filter returns every child.
                List subFolders = (List)otaTestFolder.TestFolderFactory.NewList("");
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    TestFolder iterSubFolder = (TestFolder)subFolders[i];
                    DoTestFolderInfo(iterSubFolder, testRulesetEntity, headingLevel + 1, tro, rptFormat);
                }
                List tsts = (List)otaTestFolder.TestFactory.NewList("");
                for (int i = 1; i <= tsts.Count; i++)
                {
                    Test otaTest = (Test)tsts[i];
                    _trh.DoTestInfo(_wordReport, otaTest, headingLevel + 1);
                    _trh.AddDesSteps(_wordReport, otaTest);

                    // See if the tester wants last test instance
                    string variable = _ReportConsequence.GetParamValue("includeMostRecentRunVariable");
                    // Include options are re-read for each test and match only an exact,
                    // case-sensitive "Y".
                    if (testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global).Equals("Y"))
                    {
                        _trh.DoLastRun(_wordReport, otaTest);
                    }

                    // See if the tester wants Requirements
                    variable = _ReportConsequence.GetParamValue("includeRequirementsVariable");
                    if (testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global).Equals("Y"))
                    {
                        _trh.DoCoveredReqs(_wordReport, otaTest);
                    }

                    // See if the tester wants Defects 
                    variable = _ReportConsequence.GetParamValue("includeDefectsVariable");
                    String defectsOptionStr = testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global);
                    // Only the exact values "Direct Links" and "All Links" add defects; the
                    // boolean selects all links rather than only direct ones.
                    switch (defectsOptionStr)
                    {
                        case "Direct Links":
                            _trh.DoLinkedDefects(_wordReport, otaTest, false);
                            break;
                        case "All Links":
                            _trh.DoLinkedDefects(_wordReport, otaTest, true);
                            break;
                            // default nothing
                    }
                }
            }
            else
            {
                // Save some stuff for later
                String baseFolder = _BaseFolder;

                // Get the subfolders, create a sub for those.  For the test in the folder, create separate word folders
                string nextFolder = FolderFileHelper.GetUniqueFolder(_BaseFolder, otaTestFolder.Name.CleanPathName('-'), _MaxFolderLength);
                // The recursive calls read _BaseFolder as their parent, so it is pointed at this
                // folder's directory first and restored after the subfolders are done.
                _BaseFolder = nextFolder;

                // The folder name is limited by _MaxFolderLength and made unique under the parent,
                // so two sibling folders with the same cleaned name do not collide.
                Directory.CreateDirectory(_BaseFolder);

                List subFolders = (List)otaTestFolder.TestFolderFactory.NewList("");
                for (int i = 1; i <= subFolders.Count; i++)
                {
                    TestFolder iterSubFolder = (TestFolder)subFolders[i];
                    DoTestFolderInfo(iterSubFolder, testRulesetEntity, headingLevel + 1, tro, rptFormat);
                }
                // re-Retore the base folder here
                _BaseFolder = baseFolder;

                // Tests are written into nextFolder, which was kept locally, because _BaseFolder
                // has already been restored to the parent.
                List tsts = (List)otaTestFolder.TestFactory.NewList("");
                for (int i = 1; i <= tsts.Count; i++)
                {
                    Test otaTest = (Test)tsts[i];

                    // Build file name
                    string fileName = FolderFileHelper.GetUniqueFileName(nextFolder, otaTest.Name.CleanFileName('-') + "."+ rptFormat, _MaxFileLength);
                    // Each test gets its own report, and its own _trh through GetWordReport, with
                    // the file name limited by _MaxFileLength; the test heading is always level 1
                    // here.
                    _wordReport = GetWordReport(fileName, tro);

                    //  Create something in the word file

                    _trh.DoTestInfo(_wordReport, otaTest, 1);
                    _trh.AddDesSteps(_wordReport, otaTest);

                    // See if the tester wants last test instance
                    string variable = _ReportConsequence.GetParamValue("includeMostRecentRunVariable");
                    if (testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global).Equals("Y"))
                    {
                        _trh.DoLastRun(_wordReport, otaTest);
                    }

                    // See if the tester wants Requirements
                    variable = _ReportConsequence.GetParamValue("includeRequirementsVariable");
                    if (testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global).Equals("Y"))
                    {
                        _trh.DoCoveredReqs(_wordReport, otaTest);
                    }

                    // See if the tester wants Defects 
                    variable = _ReportConsequence.GetParamValue("includeDefectsVariable");
                    String defectsOptionStr = testRulesetEntity.RulesetContext.GetVariable(variable, RulesetVarType.Global);
                    switch (defectsOptionStr)
                    {
                        case "Direct Links":
                            _trh.DoLinkedDefects(_wordReport, otaTest, false);
                            break;
                        case "All Links":
                            _trh.DoLinkedDefects(_wordReport, otaTest, true);
                            break;
                            // default nothing
                    }
                    // Closing and clearing the report for each test means no report stays open
                    // between tests or across recursion levels.
                    _wordReport.Close(false, "Password");
                    _wordReport = null;
                }
            }
        }
    }
}

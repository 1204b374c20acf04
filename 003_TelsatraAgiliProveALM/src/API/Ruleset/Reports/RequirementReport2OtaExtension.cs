/*
 * Writes a PDF or DOCX report on one ALM requirement and all of its descendants, using the OTA
 * client objects. RunMethod checks its input, loads the field schemas and report settings into
 * fields, picks an output file name that can be written, and opens the report. It then calls
 * DoReqInfo for the current requirement. DoReqInfo writes a heading, a summary table, attachments
 * and the optional defect and coverage sections, then calls AddRequirements, which calls DoReqInfo
 * again for each child, one heading level deeper. RunMethod must set the shared fields before any
 * other method runs.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.IO;
using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.CoreSpirePdfReporting;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Mercury.TD.Client.Ota.QC9;
using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RequirementReport2OtaExtension : IDataExtension
    {
        public const string SHORT_DESC = "!PlugIn: OtaRequriementReport";
        public const string LONG_DESC = "Requirement Report Ota functionality";

        TDConnection otaTDConn;
        ReqFactory _otaReqFactory;
        IALMSystemEntitySupport almSystemEntitySupport;

        /// <summary>
        /// Set in RunMethod from its only parameter, and read again there for the report
        /// parameters.
        /// </summary>
        RequirementReport2Consequence _ReportConsequence = null;
        AbstractRulesetEntity _RulesetEntity = null;
        IRequirementSystemEntitySupport _reqSES = null;
        IFormatInfo Format_Heading = null;
        Color shadeColor = Color.LightGray;
        List<IALMSchemaField> _TestSchema = null;
        List<IALMSchemaField> _DesStepSchema = null;
        List<IALMSchemaField> _RunSchema = null;
        List<IALMSchemaField> _RunStepSchema = null;
        List<IALMSchemaField> _DefectSchema = null;

        /// <summary>
        /// The three switches below are read from transaction variables in RunMethod and checked by
        /// DoReqInfo for every requirement in the tree.
        /// </summary>
        bool _doTestCoverage = false;
        bool _doLastRun = false;
        /// <summary>
        /// DoReqInfo acts only on "Direct Links" or "All Links"; any other value leaves defects
        /// out.
        /// </summary>
        string _doDefects = "No Defects";

        /// <summary>
        /// Built once in the constructor and reused for the attachments of every requirement in the
        /// tree.
        /// </summary>
        AttachmentHelper _attchmentHelper = null;

        public RequirementReport2OtaExtension(TDConnection otaTDConn, IALMSystemEntitySupport almSystemEntitySupport)
        {
            this.otaTDConn = otaTDConn;
            this.almSystemEntitySupport = almSystemEntitySupport;
            _attchmentHelper = new AttachmentHelper(almSystemEntitySupport);
        }

        public object RunMethod(object[] parameters)
        {
            // Exactly one parameter is accepted, and it is cast to RequirementReport2Consequence
            // below, so an object of another type throws InvalidCastException.
            if (parameters.Length != 1)
                throw new ArgumentException("Incorrect number of parameters");

            // Only the HP integration client type is supported; every other client type stops here
            // before any file is touched.
            if (this.almSystemEntitySupport.ALMSystemSupport.ClientType != Data.Enums.ALMClientType.HPINTEGRATION)
                throw new InvalidOperationException("TestPlanReport is current not supported for non Integration Client");

            _ReportConsequence = (RequirementReport2Consequence)parameters[0];

            string reportFormat = almSystemEntitySupport.RulesetContext.ParseTokens(_ReportConsequence.GetParamValue("reportFormat"));
            // An empty value becomes "pdf", and any value other than pdf or docx in any letter
            // case also falls back to "pdf". An accepted value keeps its own casing, so "DOCX"
            // gives the file extension ".DOCX".
            if (string.IsNullOrEmpty(reportFormat))
                reportFormat = "pdf";
            else
                if (!reportFormat.Equals("pdf", StringComparison.OrdinalIgnoreCase) && !reportFormat.Equals("docx", StringComparison.OrdinalIgnoreCase))
                    reportFormat = "pdf";

            // Each schema is fetched once per run and kept in a field for the rest of the run.
            ModelFactory<ALMSchemaField> schemaModelFactory = new ModelFactory<ALMSchemaField>();
            _TestSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("TEST", schemaModelFactory, null);

            _DesStepSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("DESSTEPS", schemaModelFactory, null);

            _RunSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("RUN", schemaModelFactory, null);

            _RunStepSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("STEP", schemaModelFactory, null);

            _DefectSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("BUG", schemaModelFactory, null);

            _otaReqFactory = otaTDConn.ReqFactory;

            // The same support object must also implement IRequirementSystemEntitySupport, or this
            // cast throws.
            _reqSES = (IRequirementSystemEntitySupport)almSystemEntitySupport;
            AlmReqData almReqData = (AlmReqData)_reqSES.AlmReqData;

            Req otaReq = almReqData.GetOtaReq();

            _RulesetEntity = (AbstractRulesetEntity)_reqSES.RulesetContext.GetRulesetEntity("Req");
            // Only the first state machine name is used, and the same machine is passed down to
            // every requirement in the tree.
            var stateMachine = _RulesetEntity.GetStateMachine(_RulesetEntity.GetStateMachineNames()[0]);

            // Builds a name from the domain, project, id and requirement name in the Personal
            // folder. For example, domain DEFAULT, project Proj, id 42 and name "Login page" give
            // "Req_DEFAULT-Proj__42_Login_page", assuming CleanFileName leaves those values
            // unchanged.
            string outputFile = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + @"\" +
                String.Format("{0}_{1}-{2}__{3}_{4}",
                    "Req",
                    otaTDConn.DomainName.CleanFileName('-'),
                    otaTDConn.ProjectName.CleanFileName('-'),
                    _reqSES.Id,
                    _reqSES.Name.CleanFileName('-').Replace(' ', '_'));
            string resultFile = outputFile + "." + reportFormat;
            int count = 0;
            // Deleting a file that does not exist succeeds, so the loop ends at once. If an
            // existing file is locked, the IOException moves the name on to _1, _2 and so on until
            // a delete succeeds.
            while (true)
            {
                try
                {
                    File.Delete(resultFile);
                }
                catch (PathTooLongException)
                {
                    throw;
                }
                catch (IOException)
                {
                    count++;
                    resultFile = outputFile + "_" + count + "." + reportFormat;
                    continue;
                }
                break;
            }

            IReport wordReport = SpireReportingFactory.CreateReport();
            wordReport.InitNewFile(resultFile, true);


            #region " Format Info Definitions "

            Format_Heading = wordReport.CreateFormatInfo("Calibri", 11, false, Color.RoyalBlue, HighlightColorValues.None);

            #endregion

            //we want to generate requirement table information
            string reportConfigVarName = this._ReportConsequence.GetParamValue("reportConfig");

            // Accepts the variable name either bare or wrapped in # marks; "#cfg#" becomes "cfg"
            // before the lookup.
            if (reportConfigVarName.StartsWith("#") &&
                reportConfigVarName.EndsWith("#"))
                reportConfigVarName = StringExtensions.GetTextBetween(reportConfigVarName, "#", "#");

            string reportConfigString = almSystemEntitySupport.RulesetContext.GetVariable(reportConfigVarName);

            ReqReportConfig reqReportConfig = JsonConvert.DeserializeObject<ReqReportConfig>(reportConfigString);

            DoHeaderFooter(wordReport, reqReportConfig);

            string testCoverageVariable = this._ReportConsequence.GetParamValue("includeTestCoverageVariable");
            string lastRunVariable = this._ReportConsequence.GetParamValue("includeMostRecentRunVariable");
            string defectsVariable = this._ReportConsequence.GetParamValue("includeDefectsVariable");

            // A switch turns on only for the exact value "Y", so "y" or "Yes" leave it off.
            _doTestCoverage = _RulesetEntity.RulesetContext.GetVariable(testCoverageVariable, Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Transaction).Equals("Y") ? true : false;
            _doLastRun = _RulesetEntity.RulesetContext.GetVariable(lastRunVariable, Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Transaction).Equals("Y") ? true : false;
            _doDefects = _RulesetEntity.RulesetContext.GetVariable(defectsVariable, Telsatra.AgiliProve.Core.API.Enums.RulesetVarType.Transaction);

            // The starting requirement is written at heading level 1, and every generation of
            // children adds one level.
            DoReqInfo(wordReport, reqReportConfig, otaReq, stateMachine, 1);

            wordReport.Close(false, "Password");

            //return Path
            return resultFile;
        }

        /// <summary>
        /// Writes everything for one requirement, then recurses through AddRequirements. iLevel
        /// picks the heading style, so level 3 uses "Heading3".
        /// </summary>
        void DoReqInfo(IReport wordReport, ReqReportConfig reqReportConfig, Req otaReq, IStateMachine stateMachine, int iLevel)
        {
            //Do Req Heading

            string typeID = otaReq.TypeId;
            wordReport.AddParagraphWithStyle(
                string.Format("Requirement: {0} : {1} : {2}",
                    otaReq.ID.ToString(),
                    otaReq.Name,
                    typeID),
                "Heading" + iLevel.ToString());

            ModelFactory<ALMSchemaField> reqModelFactory = new ModelFactory<ALMSchemaField>();
            // The schema depends on the requirement type, so it is looked up again for every
            // requirement. The additional fields are matched against it.
            List<IALMSchemaField> _ReqTypeSchema = almSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchemaReqType(typeID, reqModelFactory, null);

            List<float> cellWidths = new List<float>() { 2, 4 };
            ITable sumTable = wordReport.CreateTable(1, 2, false, cellWidths);

            // iRow is the next free table row. AddMemoToTable returns how many rows it used, and
            // that count is added to iRow.
            int iRow = 0;
            #region " Do Fixed Values "

            sumTable.GetCell(iRow, 0).SetText("Requriement ID");
            sumTable.GetCell(iRow, 0).Shading(shadeColor);
            sumTable.GetCell(iRow, 1).SetText(string.Format("{0}", otaReq.ID));
            iRow++;

            sumTable.GetCell(iRow, 0).SetText("Name");
            sumTable.GetCell(iRow, 0).Shading(shadeColor);
            sumTable.GetCell(iRow, 1).SetText(otaReq.Name == null ? "" : otaReq.Name);
            iRow++;

            AttachmentFactory attchFactory = (AttachmentFactory)otaReq.Attachments;
            string attchPath = GetAttachPath(attchFactory, "");
            // Memo fields of the requirement use the prefix "REQ_<id>_", so id 42 gives attchPath
            // + "REQ_42_". Rich text uses the bare path.
            string reqAttchPath = attchPath + @"REQ_" + otaReq.ID.ToString() + @"_";

            // A null field value becomes an empty string, so the memo cell still gets a row.
            string otaReqComment = otaReq["RQ_REQ_COMMENT"]?.ToString() ?? "";
            iRow += AddMemoToTable(wordReport, sumTable, "Description", otaReqComment, iRow, true, reqAttchPath);

            string otaReqRichContent = otaReq["RQ_REQ_RICH_CONTENT"]?.ToString() ?? "";
            iRow += AddMemoToTable(wordReport, sumTable, "Rich Text", otaReqRichContent, iRow, false, attchPath);

            #endregion

            #region " Do Addl Fields "

            //Do Requirement Addl Fields
            foreach (string strAddlFieldRaw in reqReportConfig.ReqAddlFields)
            {
                string strAddlField = strAddlFieldRaw.Trim();
                IALMSchemaField schemaField = GetSchemaField(_ReqTypeSchema, strAddlFieldRaw);
                // Names from the configuration that are not in this type's schema are skipped
                // without any error.
                if (schemaField == null)
                    continue;

                // TDTYPE_MEMO fields are memo text and go through the memo path with the
                // requirement's attachment prefix instead of a plain value cell.
                if (schemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                {
                    string memoValue = GetFieldValue(schemaField, otaReq);
                    iRow += AddMemoToTable(wordReport, sumTable, schemaField.ALMUserLabel, memoValue, iRow, true, reqAttchPath);
                }
                else
                {
                    string strUserLabelValue = schemaField.ALMUserLabel;
                    sumTable.GetCell(iRow, 0).SetText(strUserLabelValue);
                    sumTable.GetCell(iRow, 0).Shading(shadeColor);

                    string fieldValue = GetFieldValue(schemaField, otaReq);
                    sumTable.GetCell(iRow, 1).SetText(fieldValue);

                    iRow++;
                }
            }

            #endregion

            //add the most important info to the document
            wordReport.AddBodyTable(sumTable);
            wordReport.AddParagraph();

            //------------Attachments
            AttachmentFactory atFactory = (AttachmentFactory)otaReq.Attachments;

            List attList = atFactory.NewList("[force_refresh]");

            // The attachments section is added only when the requirement has at least one
            // attachment.
            if (attList.Count > 0)
            {
                _attchmentHelper.AddAttachments(wordReport, attList, shadeColor);
            }

            // "Direct Links" passes false and "All Links" passes true to DoLinkedDefects. Any
            // other value writes no defect section.
            switch (_doDefects)
            {
                case "Direct Links":
                    DoLinkedDefects(wordReport, reqReportConfig, otaReq, false);
                    break;
                case "All Links":
                    DoLinkedDefects(wordReport, reqReportConfig, otaReq, true);
                    break;
                default:
                    break;
            }

            if (_doTestCoverage)
            {
                DoTestCoverage(wordReport, reqReportConfig, otaReq);
            }

            // The separator closes this requirement's section before its children are written.
            wordReport.AddParagraph("=========================================");

            // The recursion goes depth first: each child's whole subtree is written before the
            // next sibling starts.
            AddRequirements(wordReport, reqReportConfig, otaReq, stateMachine, iLevel + 1);
        }

        void AddRequirements(IReport wordReport, ReqReportConfig reqReportConfig, Req otaReqParent, IStateMachine stateMachine, int iLevel)
        {
            //Recursively Add Children
            var list = (List)_otaReqFactory.GetChildrenList(int.Parse(otaReqParent.ID.ToString()));

            // The loop reads the OTA list from 1 up to and including Count. An empty list writes
            // nothing and ends the recursion on this branch.
            for (int iCount = 1; iCount <= list.Count; iCount++)
            {
                Req otaReq = (Req)list[iCount];
                // Every child uses the same level, so siblings share a heading style, and their
                // order follows the order of the list.
                DoReqInfo(wordReport, reqReportConfig, otaReq, stateMachine, iLevel);
            }
        }
    }
}

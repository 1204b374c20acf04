/*
 * Writes the requirement coverage section of a test plan report for one ALM test, based on the
 * test's cover list. When the report configuration names additional requirement fields, each
 * covered requirement gets its own two-column table: an info row, then one row per configured
 * field. Memo fields in those tables are passed to AddMemoToTable along with an attachment path or
 * prefix. Without such fields, all requirements share one table with one info row each.
 */
using System;
using System.Collections.Generic;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Models;

using Telsatra.AgiliProve.ALM.API.Ruleset.Reports;
using Telsatra.AgiliProve.Core.API.Factories;

using CoreReporting = Telsatra.CoreReporting;
namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {
        /// <summary>
        ///     Display Covered Requirements
        /// </summary>
        public void DoCoveredReqs(CoreReporting.Interfaces.IReport wordReport, Mercury.TD.Client.Ota.QC9.Test otaTest)
        {
            // The count is checked first, so an empty cover list adds no heading or table to the
            // report.
            Mercury.TD.Client.Ota.QC9.List Reqs = otaTest.GetCoverList();
            if (Reqs.Count > 0)
            {
                wordReport.AddParagraph("Requirement Coverage", Format_Heading);
                // The configured field list decides between detail tables for each requirement and
                // one compact summary table.
                if (_TRO.testReportConfig.ReqAddlFields.Count > 0)
                {
                    ModelFactory<ALMSchemaField> almFactory = new ModelFactory<ALMSchemaField>();

                    // Indexing runs from 1 to Count inclusive, as the loop bounds require for this
                    // list.
                    for (int l = 1; l <= Reqs.Count; ++l)
                    {
                        Mercury.TD.Client.Ota.QC9.Req req = (Mercury.TD.Client.Ota.QC9.Req) Reqs[l];
                        // The attachment path comes from each requirement's own attachments. The
                        // prefix appends "REQ_", the ID and an underscore, so requirement 42 gives
                        // path + "REQ_42_".
                        string ReqsAttachmentPath =
                            GetAttachPath((Mercury.TD.Client.Ota.QC9.AttachmentFactory) req.Attachments, "");
                        dynamic ReqsAttachmentPrefix = ReqsAttachmentPath + "REQ_" + req.ID.ToString() + "_";


                        // Schema fields are fetched for the requirement's type, so a configured
                        // name may resolve differently for requirements of different types.
                        List<IALMSchemaField> sortedSchemaFields =
                            _TRO.almTestSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchemaReqType(req.TypeId,
                                almFactory, null);


                        // R is the next free row index, and every branch below must advance it, or
                        // later rows would overwrite earlier ones.
                        int R = 0;
                        CoreReporting.Interfaces.ITable fieldTable = wordReport.CreateTable(1, 2, false, new List<float> { 2.0F, 3.5F });


                        fieldTable.GetCell(R, 0).SetText("Req Info (ID : [Type] : Name)");
                        fieldTable.GetCell(R, 0).Shading(shadeColor);
                        fieldTable.GetCell(R, 1).SetText($"{req.ID} : [{req.TypeId}] : {req.Name}");
                        R++;

                        foreach (string fieldName in _TRO.testReportConfig.ReqAddlFields)
                        {
                            // Each configured entry is mapped through the ruleset entity and then
                            // trimmed before the schema lookup.
                            string fName = _TRO.rulesetEntity.GetFieldName(fieldName);
                            // find schema index
                            IALMSchemaField sf = GetSchemaField(sortedSchemaFields, fName.Trim());

                            // A name with no matching schema field still gets a row, labelled with
                            // the mapped name, so each configured entry appears in the table.
                            if (sf == null)
                            {
                                fieldTable.GetCell(R, 0).SetText(fName);
                                fieldTable.GetCell(R, 0).Shading(shadeColor);
                                string strUnknown = "<< Unknown Field >>";
                                fieldTable.GetCell(R, 1).SetText(strUnknown);
                                R++;
                            }
                            else
                            {
                                // The visible label comes from the schema's user label, not from
                                // the configured name.
                                string fLabel = sf.ALMUserLabel;
                                string fValue = GetFieldValue(sf, req);
                                // Valid Schema Field Name
                                if (sf.ALMType == Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                                {
                                    // Only the rich content field receives the bare attachment
                                    // path, while other memo fields get the requirement-specific
                                    // prefix. The rows used, as returned by AddMemoToTable, are
                                    // added to R.
                                    if (fName == "RQ_REQ_RICH_CONTENT")
                                        R += AddMemoToTable(wordReport
                                            , fieldTable
                                            , fLabel
                                            , fValue
                                            , R
                                            , true
                                            , ReqsAttachmentPath
                                        );
                                    else
                                        R += AddMemoToTable(wordReport
                                            , fieldTable
                                            , fLabel
                                            , fValue
                                            , R
                                            , true
                                            , ReqsAttachmentPrefix
                                        );
                                }
                                else
                                {
                                    fieldTable.GetCell(R, 0).SetText(fLabel);
                                    fieldTable.GetCell(R, 0).Shading(shadeColor);
                                    fieldTable.GetCell(R, 1).SetText(fValue);
                                    R++;
                                }
                            }
                        }
                        // The table is added once all its rows are filled, and an empty paragraph
                        // separates it from the next requirement's table.
                        wordReport.AddBodyTable(fieldTable);
                        wordReport.AddParagraph();
                    }


                }

                else
                {
                    CoreReporting.Interfaces.ITable reqTable = wordReport.CreateTable(1, 2, false, new List<float> { 2.0F, 3.5F });

                    int R = 0;
                    // The label is shown only on the first row, because it is cleared after each
                    // use and later rows get an empty label cell.
                    string lastName = "Req Info (ID : [Type] : Name)";
                    for (int l = 1; l <= Reqs.Count; ++l)
                    {
                        Mercury.TD.Client.Ota.QC9.Req req = (Mercury.TD.Client.Ota.QC9.Req) Reqs[l];

                        reqTable.GetCell(R, 0).SetText(lastName);
                        reqTable.GetCell(R, 0).Shading(shadeColor);
                        reqTable.GetCell(R, 1).SetText($"{req.ID} : [{req.TypeId}] : {req.Name}");
                        lastName = "";
                        R++;
                    }

                    // The summary table is added once, after the loop.
                    wordReport.AddBodyTable(reqTable);
                    wordReport.AddParagraph();
                }
            }
        }
    }
}

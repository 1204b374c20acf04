/*
 * Writes a "Linked Defects" section into the report for one ALM run, listing each defect linked to
 * the run with its ID, summary and link details. The run's bug links are read through its
 * BugLinkFactory, and each link's target is treated as a Bug. When the run report configuration
 * names extra defect fields, every defect gets its own table with those fields looked up in the
 * sorted BUG schema. Otherwise all defects share a single table with one row per link.
 */
using System.Collections.Generic;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class RunReport2Helper
    {
        public void DoLinkedDefects(IReport wordReport, Mercury.TD.Client.Ota.QC9.Run otaRun)
        {
            wordReport.AddParagraph("Linked Defects", Format_Heading);


            // The count of configured extra defect fields decides the layout: one table per defect
            // when any are set, one shared table when none are.
            if (_RRO.runReportConfig.DefectAddlFields.Count > 0)
            {
                var modelFactory = new AgiliProve.Core.API.Factories.ModelFactory<AgiliProve.ALM.API.Models.ALMSchemaField>();
                // The BUG schema is fetched once, before the loop, and reused to resolve fields
                // for every linked defect.
                var FieldSchema = ((AgiliProve.ALM.API.Interfaces.Ruleset.IALMSystemEntitySupport)_RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetSortedSchema("BUG", modelFactory, null);


                var AtLinks = (ILinkable)otaRun;
                var linkList = ((LinkFactory)AtLinks.BugLinkFactory).NewList("[force_refresh]");

                // The link list is indexed from 1, so the loop runs from 1 to Count inclusive;
                // with no links, only the heading is written.
                for (var counter = 1; counter <= linkList.Count; counter++)
                {
                    var link = (Link)linkList[counter];
                    Mercury.TD.Client.Ota.QC9.Bug Defect = (Mercury.TD.Client.Ota.QC9.Bug)link.TargetEntity;

                    // The attachment path is built with a "BUG_<id>_" prefix, for example
                    // "BUG_42_" for defect 42, and is used only when a memo field is written.
                    var eVT_AttachmentLocation = GetAttachPath((AttachmentFactory)Defect.Attachments, "BUG_" + Defect.ID.ToString() + "_");

                    // idx tracks the next table row to fill and is advanced by one or more rows
                    // per field.
                    int idx = 0;
                    var table = wordReport.CreateTable(1, 2, false, new List<float>() { 2f, 3.5f });

                    table.GetCell(idx, 0).SetText("Defect Id : Defect Summary");

                    table.GetCell(idx, 0).AddParagraph("Link Info");
                    table.GetCell(idx, 0).Shading(shadeColor);
                    table.GetCell(idx, 1).AddParagraph(string.Format("{0} : {1}", Defect.ID.ToString(), Defect.Summary)).SetLineSpacing(0);
                    // A null from GetLinkedByInfo becomes an empty paragraph, so the cell keeps
                    // its layout.
                    table.GetCell(idx, 1).AddParagraph(GetLinkedByInfo(link) ?? "").SetLineSpacing(0);
                    idx++;

                    foreach (string FieldName in _RRO.runReportConfig.DefectAddlFields)
                    {
                        // The configured name is mapped through the ruleset entity before the
                        // schema lookup, so the schema is searched by the mapped name.
                        string fldName = _RRO.rulesetEntity.GetFieldName(FieldName);
                        AgiliProve.ALM.API.Interfaces.IALMSchemaField fld = GetSchemaField(FieldSchema, fldName);

                        // An unresolved field still gets a row with a placeholder, so a bad
                        // configuration entry shows in the report instead of vanishing.
                        if (fld == null)
                        {
                            table.GetCell(idx, 0).SetText(fldName);
                            table.GetCell(idx, 0).Shading(shadeColor);
                            table.GetCell(idx, 1).SetText("<< Unknown Field >>");
                            idx += 1;
                        }
                        else
                        {
                            string label = fld.ALMUserLabel;
                            string fldValue = GetFieldValue(fld, Defect);

                            // TDTYPE_MEMO fields are written through AddMemoToTable, which
                            // returns how many rows it used, so idx advances by that count.
                            if (fld.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                            {
                                idx += AddMemoToTable(wordReport, table, label, fldValue, idx, true, eVT_AttachmentLocation);
                            }
                            else
                            {
                                table.GetCell(idx, 0).SetText(label);
                                table.GetCell(idx, 0).Shading(shadeColor);
                                table.GetCell(idx, 1).SetText(fldValue);
                                idx += 1;
                            }

                        }

                    }
                    // Each defect's table is followed by an empty paragraph that separates it from
                    // the next one.
                    wordReport.AddBodyTable(table);
                    wordReport.AddParagraph();
                }
            }
            else
            {
                var table = wordReport.CreateTable(1, 2, false, new List<float>() { 2f, 3.5f });
                int idx = 0;
                var AtLinks = (ILinkable)otaRun;
                var linkList = ((LinkFactory)AtLinks.BugLinkFactory).NewList("[force_refresh]");
                for (var counter = 1; counter <= linkList.Count; counter++)
                {
                    var link = (Link)linkList[counter];
                    Mercury.TD.Client.Ota.QC9.Bug Defect = (Mercury.TD.Client.Ota.QC9.Bug)link.TargetEntity;
                    // The label text goes only into the first row, so with three links, rows 0 to
                    // 2 are shaded but only row 0 is labelled.
                    if (counter == 1)
                    {
                        table.GetCell(idx, 0).SetText("Defect Id : Defect Summary");
                        table.GetCell(idx, 0).AddParagraph("Link Info");
                    }
                    table.GetCell(idx, 0).Shading(shadeColor);
                    table.GetCell(idx, 1).AddParagraph(string.Format("{0} : {1}", Defect.ID.ToString(), Defect.Summary)).SetLineSpacing(0);
                    table.GetCell(idx, 1).AddParagraph(GetLinkedByInfo(link) ?? "").SetLineSpacing(0);
                    idx++;
                }
                // The shared table is added even when there are no links.
                wordReport.AddBodyTable(table);
                wordReport.AddParagraph();
            }
        }
    }
}

/*
 * Writes the "Linked Defects" section of a test plan report for one test. Defect links are read
 * from the test's bug link factory. A link is included when allDefects is set or CheckTestBugLink
 * accepts it. When the report config lists extra defect fields, each defect gets its own
 * two-column table: a header row, then one row per configured field. Otherwise all matching
 * defects share one table, one row each, and "<< None >>" is written if no defect matches.
 */
using System;
using System.Collections.Generic;

using Telsatra.CoreReporting.Interfaces;

using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    partial class TestPlanReport2Helper
    {
        public void DoLinkedDefects(IReport  wordReport, Mercury.TD.Client.Ota.QC9.Test otaTest, bool allDefects)
        {
            // The heading is always written, even when no defect passes the filter.
            wordReport.AddParagraph("Linked Defects", Format_Heading);

            // Add the column in this order
            if (_TRO.testReportConfig.DefectAddlFields.Count > 0)
            {
                // The factory is only passed to GetSortedSchema.
                ModelFactory<ALMSchemaField> subsetConfigFieldFactory = new ModelFactory<ALMSchemaField>();

                // The BUG schema is fetched once, before the defect loop, and reused for every
                // defect and configured field.
                List<IALMSchemaField> sortedSchema = _TRO.almTestSystemEntitySupport.ALMSystemSupport.AlmHelper.GetSortedSchema("BUG", subsetConfigFieldFactory, null);

                Mercury.TD.Client.Ota.QC9.ILinkable linkableTest = (Mercury.TD.Client.Ota.QC9.ILinkable)otaTest;
                Mercury.TD.Client.Ota.QC9.List linkedBugsList = ((Mercury.TD.Client.Ota.QC9.LinkFactory)linkableTest.BugLinkFactory).NewList("[force_refresh]");

                // The OTA list is indexed from 1, so the loop runs from 1 to Count inclusive. In
                // this branch, if no link passes the filter, nothing follows the heading.
                for (int i = 1; i <= linkedBugsList.Count; i++)
                {
                    Mercury.TD.Client.Ota.QC9.Link testBugLink = (Mercury.TD.Client.Ota.QC9.Link)linkedBugsList[i];
                    if (allDefects || CheckTestBugLink(testBugLink))
                    {

                        Mercury.TD.Client.Ota.QC9.Bug linkedDefect = (Mercury.TD.Client.Ota.QC9.Bug)testBugLink.TargetEntity;

                        // The attachment path is built before the table, with a "BUG_<id>_"
                        // prefix, so a memo field further down can link to it.
                        var attchmentPath = GetAttachPath((Mercury.TD.Client.Ota.QC9.AttachmentFactory)linkedDefect.Attachments, @"BUG_" + linkedDefect.ID.ToString() + "_");


                        // The row counter restarts at 0 for each defect, because each defect gets
                        // a new table.
                        int row = 0;

                        // The table starts with one row and two columns, of widths 2.00 and 3.50.
                        ITable linkedDefectTable = wordReport.CreateTable(1, 2, false, new List<float> { 2.00f, 3.50f });
                        linkedDefectTable.GetCell(row, 0).SetText("Defect Id : Defect Summary");
                        linkedDefectTable.GetCell(row, 0).AddParagraph("Link Info");
                        linkedDefectTable.GetCell(row, 0).Shading(shadeColor);
                        // A defect with ID 42 and summary "Crash" shows as "42 : Crash".
                        linkedDefectTable.GetCell(row, 1).AddParagraph(String.Format("{0} : {1}", (object)linkedDefect.ID.ToString(), (object)linkedDefect.Summary)).SetLineSpacing(0);
                        // A null link description becomes an empty paragraph, so the cell layout
                        // stays the same.
                        linkedDefectTable.GetCell(row, 1).AddParagraph(GetLinkedByInfo(testBugLink) ??"").SetLineSpacing(0);
                        row++;

                        // Add the column in this order

                        foreach (string configColumnAlias in _TRO.testReportConfig.DefectAddlFields)
                        {
                            // The configured alias is turned into a field name, and then trimmed
                            // before the schema lookup.
                            string columnName = _TRO.rulesetEntity.GetFieldName(configColumnAlias);

                            IALMSchemaField field = GetSchemaField(sortedSchema, columnName.Trim());

                            // A name missing from the schema still gets its own labelled row with
                            // a placeholder, so the rows keep the configured order.
                            if (field == null)
                            {
                                linkedDefectTable.GetCell(row, 0).SetText(columnName);
                                linkedDefectTable.GetCell(row, 0).Shading(shadeColor);

                                string content = "<< Unknown Field >>";
                                linkedDefectTable.GetCell(row, 1).SetText(content);
                                row++;
                                continue;
                            }

                            // The row shows the field's user label, not the configured alias.
                            string fieldUserLabel = field.ALMUserLabel;
                            string fieldValue = GetFieldValue(field, linkedDefect);

                            // Special case for Attachments so we can add a Hyperlink
                            if (field.ALMType == Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_MEMO)
                            {
                                // TDTYPE_MEMO is treated as the attachments field so it can carry a
                                // hyperlink to attchmentPath. AddMemoToTable returns how many rows
                                // it used, so row moves on by that count, not by one.
                                row += AddMemoToTable(wordReport, linkedDefectTable, fieldUserLabel, fieldValue, row, true, attchmentPath);
                                continue;
                            }

                            linkedDefectTable.GetCell(row, 0).SetText(fieldUserLabel);
                            linkedDefectTable.GetCell(row, 0).Shading(shadeColor);
                            linkedDefectTable.GetCell(row, 1).SetText(fieldValue);
                            row++;
                        }

                        // The table is added to the body only after all its rows are filled. The
                        // empty paragraph keeps one defect's table apart from the next.
                        wordReport.AddBodyTable(linkedDefectTable);
                        wordReport.AddParagraph();
                    }
                }
            }
            else
            {
                // Determine the list
                ITable linkedDefectTable = wordReport.CreateTable(1, 2, false, new List<float> { 2.00f, 3.50f });
                // Here row counts both the table rows and the defects that matched, since each
                // matching defect adds exactly one row.
                int row = 0;  // Row of Table
                
                Mercury.TD.Client.Ota.QC9.ILinkable linkableTest = (Mercury.TD.Client.Ota.QC9.ILinkable)otaTest;
                Mercury.TD.Client.Ota.QC9.List linkedBugsList = ((Mercury.TD.Client.Ota.QC9.LinkFactory)linkableTest.BugLinkFactory).NewList("[force_refresh]");

                for (int i = 1; i <= linkedBugsList.Count; i++)
                {
                    Mercury.TD.Client.Ota.QC9.Link testBugLink = (Mercury.TD.Client.Ota.QC9.Link)linkedBugsList[i];

                    if (allDefects || CheckTestBugLink(testBugLink))
                    {
                        Mercury.TD.Client.Ota.QC9.Bug linkedDefect = (Mercury.TD.Client.Ota.QC9.Bug)testBugLink.TargetEntity;

                        // Only the first row carries the column label text. Every row is still
                        // shaded in its label cell.
                        if (row == 0)
                        {
                            linkedDefectTable.GetCell(row, 0).SetText("Defect Id : Defect Summary");
                            linkedDefectTable.GetCell(row, 0).AddParagraph("Link Info");
                        }

                        linkedDefectTable.GetCell(row, 0).Shading(shadeColor);
                        linkedDefectTable.GetCell(row, 1).AddParagraph(String.Format("{0} : {1}", (object)linkedDefect.ID.ToString(), (object)linkedDefect.Summary)).SetLineSpacing(0);
                        linkedDefectTable.GetCell(row, 1).AddParagraph(GetLinkedByInfo(testBugLink) ??"").SetLineSpacing(0);
                        row++;

                    }
                }

                // A row count of zero means no link passed the filter, so the empty table is never
                // added.
                if (row == 0)
                {
                    wordReport.AddParagraph("  << None >>");
                }
                else
                {
                    wordReport.AddBodyTable(linkedDefectTable);
                    wordReport.AddParagraph();
                    
                }

            }
        }
    }
}

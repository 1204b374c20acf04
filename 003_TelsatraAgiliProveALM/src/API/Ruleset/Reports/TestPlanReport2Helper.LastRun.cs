/*
 * Writes a "last run" section for one ALM test into a report. A test with no last run gets only a
 * "No Runs" heading. Otherwise the code writes a heading, then builds a two-column table with a
 * row cursor: test set, test instance, run name, run id and tester, execution date/time and
 * status, then each configured additional run field. It adds the table to the body, then a blank
 * paragraph, then the run steps. It relies on the shared connection and config in _TRO, the run
 * schema in _RunSchema, shadeColor and Format_Heading.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.CoreReporting.Interfaces;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
	internal partial class TestPlanReport2Helper
	{
		/// <summary>
		/// Emits either the "No Runs" heading or the full run section, so callers get exactly one
		/// heading per test.
		/// </summary>
		public void DoLastRun(IReport wordReport, Test otaTest)
		{
			if (otaTest.LastRun == null)
			{
				wordReport.AddParagraph("No Runs", Format_Heading);
			}
			else
			{
				Run otaRun = (Run)otaTest.LastRun;
				AttachmentFactory runAttachments = (AttachmentFactory)otaRun.Attachments;
				// Attachment lookup uses the prefix "RUN_" plus the run id plus "_", for example
				// "RUN_42_" for run 42. The result is used only when a memo field is passed to
				// AddMemoToTable.
				dynamic runAttachFiles = GetAttachPath(runAttachments, "RUN_" + otaRun.ID.ToString() + "_");
				TestSetFactory otaTS = (TestSetFactory)_TRO.otaTDConn.TestSetFactory;
				// The test set and, further down, the test instance are fetched by the run's ids
				// through the connection factories, and are used only for their name rows.
				TestSet otaTesSet = (TestSet)otaTS[otaRun.TestSetID];
				TSTestFactory otaTI = (TSTestFactory)_TRO.otaTDConn.TSTestFactory;
				wordReport.AddParagraph($"Last Run : {otaRun.ID.ToString()} : {otaRun.Name}", Format_Heading);
				ITable runTable = wordReport.CreateTable(5, 2, false, new List<float>
				{
					3f,
					3f
				});
				// runNextRow is the only row cursor, and every block writes its cells at it and
				// then increments it. Shaded rows hold labels, and single-value rows are spanned
				// across both columns.
				int runNextRow = 0;
				runTable.GetCell(runNextRow, 0).SetText("Test Set Name", null);
				runTable.GetRow(runNextRow).Shading(shadeColor).CellColSpan(0, 2);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText($"{otaTesSet.ID.ToString()} : {otaTesSet.Name}", null);
				runTable.GetRow(runNextRow).CellColSpan(0, 2);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText("Test Instance Name", null);
				runTable.GetRow(runNextRow).Shading(shadeColor).CellColSpan(0, 2);
				runNextRow++;
				TSTest otaTestInstance = (TSTest)otaTI[otaRun.TestInstanceID];
				runTable.GetCell(runNextRow, 0).SetText(otaTestInstance.Name ?? "", null);
				runTable.GetRow(runNextRow).CellColSpan(0, 2);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText("Run Name", null);
				runTable.GetRow(runNextRow).Shading(shadeColor).CellColSpan(0, 2);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText(otaRun.Name, null);
				runTable.GetRow(runNextRow).CellColSpan(0, 2);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText("Run Id", null);
				runTable.GetCell(runNextRow, 1).SetText("Tester", null);
				runTable.GetRow(runNextRow).Shading(shadeColor);
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText(otaRun.ID.ToString());
				// Run fields are read through the indexer by column name, and a null value becomes
				// an empty string, not an exception.
				runTable.GetCell(runNextRow, 1).SetText((otaRun["RN_TESTER_NAME"] == null) ? "" : otaRun["RN_TESTER_NAME"].ToString());
				runNextRow++;
				runTable.GetCell(runNextRow, 0).SetText("Execution Date/Time", null);
				runTable.GetCell(runNextRow, 1).SetText("Execution Status", null);
				runTable.GetRow(runNextRow).Shading(shadeColor);
				runNextRow++;
				// Despite its name, ExecStatus holds the execution date text, or an empty string.
				string ExecStatus = "" + ((otaRun["RN_EXECUTION_DATE"] == null) ? "" : otaRun["RN_EXECUTION_DATE"].ToString()) + "";
				// The cell shows the date text before the first space, then " : ", then the
				// execution time.
				runTable.GetCell(runNextRow, 0).SetText(ExecStatus.GetTextBefore(" ") + " : " + ((otaRun["RN_EXECUTION_TIME"] == null) ? "" : otaRun["RN_EXECUTION_TIME"].ToString()) + "");
				runTable.GetCell(runNextRow, 1).SetText("" + ((otaRun["RN_STATUS"] == null) ? "" : otaRun["RN_STATUS"].ToString()) + "");
				runNextRow++;
				foreach (string fieldName in _TRO.testReportConfig.RunAddlFields)
				{
					// The configured name is mapped to a label and trimmed before the schema
					// lookup. A label with no schema match gets an "<< Unknown Field >>" row
					// instead of a value.
					string fieldLabelName = _TRO.rulesetEntity.GetFieldName(fieldName);
					IALMSchemaField runSchemaEntry = GetSchemaField(_RunSchema, fieldLabelName.Trim());
					if (runSchemaEntry == null)
					{
						runTable.GetCell(runNextRow, 0).SetText(fieldLabelName, null);
						runTable.GetCell(runNextRow, 0).Shading(shadeColor);
						runTable.GetCell(runNextRow, 1).SetText("<< Unknown Field >>", null);
						runNextRow++;
					}
					else if (runSchemaEntry.ALMType == Constants.TDFIELD_TYPE.TDTYPE_MEMO)
					{
						string fcm = GetFieldValue(runSchemaEntry, otaRun);
						// Memo fields (TDTYPE_MEMO) go through AddMemoToTable, which returns how
						// many rows it used. The row cursor advances by that count so later fields
						// do not overwrite them.
						runNextRow += AddMemoToTable(wordReport, runTable, runSchemaEntry.ALMUserLabel, fcm, runNextRow, true, runAttachFiles);
					}
					else
					{
						string runFieldLabel = runSchemaEntry.ALMUserLabel;
						runTable.GetCell(runNextRow, 0).SetText(runFieldLabel, null);
						runTable.GetCell(runNextRow, 0).Shading(shadeColor);
						string runFieldValue = GetFieldValue(runSchemaEntry, otaRun);
						runTable.GetCell(runNextRow, 1).SetText(runFieldValue, null);
						runNextRow++;
					}
				}
				// The table joins the body only after every row is written, and the blank
				// paragraph separates it from the steps added next.
				wordReport.AddBodyTable(runTable);
				wordReport.AddParagraph(" ", null);
				AddRunSteps(wordReport, _TRO.testReportConfig, otaRun);
			}
		}
	}
}

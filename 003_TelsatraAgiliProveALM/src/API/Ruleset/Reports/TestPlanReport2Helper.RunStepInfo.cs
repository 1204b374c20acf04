/*
 * Writes one run step into a report as a two-column table, followed by the step's attachments. The
 * table holds shaded label rows for the step number and name and for the status and date/time,
 * then memo rows for the description, expected and actual text, then one row per extra field named
 * in the configuration. A running row index places each section under the last, and the attachment
 * path worked out first is handed to every memo row.
 */
using System;
using System.Collections.Generic;
using System.Web;
using Mercury.TD.Client.Ota.QC9;

using Microsoft.CSharp.RuntimeBinder;


using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;

using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;

using Telsatra.CoreReporting;
using Telsatra.CoreReporting.Interfaces;
using System.Security.Cryptography;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
	internal partial class TestPlanReport2Helper
	{
		#region DoRunStepInfo
		private void DoRunStepInfo(IReport wordReport, TestReportConfig testReportConfig, Step otaStep, int iStepNumber)
		{
			// The attachment path for this step is computed once and reused by all three memo rows
			// below.
			var newLinkId = GetAttachPath((AttachmentFactory)otaStep.Attachments, "STEP_" + otaStep.ID.ToString() + "_");

			// The two columns are sized in the ratio 2 to 3.5, so the value column is wider than
			// the label column.
			ITable t = wordReport.CreateTable(2, 2, false, new List<float>() { 2f, 3.5f });

			int iPart = 0;
			t.GetCell(0, 0).SetText("Step Number [Id]");
			t.GetCell(0, 1).SetText("Step Name");
			t.GetRow(0).Shading(shadeColor);
			iPart = iPart + 1;

			t.GetCell(iPart, 0).SetText(string.Format("{0} [{1}]", iStepNumber.ToString(), otaStep.ID.ToString()));
			t.GetCell(iPart, 1).SetText(otaStep.Name);
			iPart = iPart + 1;

			t.GetCell(iPart, 0).SetText("Status");
			t.GetCell(iPart, 1).SetText("Date/Time");
			t.GetRow(iPart).Shading(shadeColor);
			iPart = iPart + 1;

			t.GetCell(iPart, 0).SetText(otaStep["ST_STATUS"] + "");
			// Only the text before the first space of the execution date is kept, which drops any
			// time part. The separate execution time is then appended after " : ".
			t.GetCell(iPart, 1).SetText((string)Telsatra.AgiliProve.Core.API.Extensions.StringExtensions.GetTextBefore(otaStep["ST_EXECUTION_DATE"] + "", " ") + " : " + (otaStep["ST_EXECUTION_TIME"]));
			iPart = iPart + 1;

			// AddMemoToTable returns how many rows it wrote. Adding that count keeps iPart on the
			// next free row.
			iPart += AddMemoToTable(wordReport, t, "Description", otaStep["ST_DESCRIPTION"]?.ToString() ?? "", iPart, true, newLinkId);
			iPart += AddMemoToTable(wordReport, t, "Expected", otaStep["ST_EXPECTED"]?.ToString() ?? "", iPart, true, newLinkId);
			iPart += AddMemoToTable(wordReport, t, "Actual", otaStep["ST_ACTUAL"]?.ToString() ?? "", iPart, true, newLinkId);
			// Report without Notes

			foreach (string sAdditionalField in testReportConfig.RunStepAddlFields)
			{
				string sField = sAdditionalField.Trim();

				IALMSchemaField almField = GetSchemaField(_RunStepSchema, sField);
				// A configured name with no matching schema field still gets a row, holding a
				// placeholder value instead of a value.
				if(almField == null)
				{
					t.GetCell(iPart, 0).SetText(sField);
					t.GetCell(iPart, 0).Shading(shadeColor);

					t.GetCell(iPart, 1).SetText("<< Unknown Field >>");
				}
				else
				{
					string sLabel = almField.ALMUserLabel;
					t.GetCell(iPart, 0).SetText(sLabel);
					t.GetCell(iPart, 0).Shading(shadeColor);

					string sValue = GetFieldValue(almField, otaStep);

					t.GetCell(iPart, 1).SetText(sValue);
				}

				// Each extra field, whether known or unknown, takes exactly one row.
				iPart = iPart + 1;
			}

			// The table is added before the attachments so the attachments appear below it.
			wordReport.AddBodyTable(t);

			AttachmentFactory otaAttachments = (AttachmentFactory)otaStep.Attachments;

			List otaAttachmentList = otaAttachments.NewList("[force_refresh]");

			if (otaAttachmentList.Count > 0)
			{
				_TRO.attachmentHelper.AddAttachments(wordReport, otaAttachmentList, shadeColor);
			}
			// The empty paragraph separates this step from whatever follows.
			wordReport.AddParagraph();
		}
		#endregion DoRunStepInfo
	}
}

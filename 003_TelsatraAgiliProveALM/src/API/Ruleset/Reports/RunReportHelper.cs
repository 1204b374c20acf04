/*
 * Builds the run section of a Word-style report from ALM OTA objects: header and footer lines, a
 * run information table, memo blocks, per-step tables and their attachments. The constructor takes
 * the options object and pulls the run and step schema lists from it. Those lists supply labels
 * and type checks for the extra run and step fields that the options name. DoRunInfoWSteps calls
 * DoRunInfo and then AddSteps, so the step tables follow the run's own tables and attachments.
 * Values come either from the options' ruleset entity by field name or straight from OTA objects
 * by field key, with null turned into an empty string by getObjectText.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.API.Models;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Factories;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Link = Mercury.TD.Client.Ota.QC9.Link;
using System;
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
	class RunReportHelper
	{
		/// <summary>
		/// Options shared by every method: the OTA connection, ruleset entity, header and footer
		/// lines, extra field lists and the attachment helper.
		/// </summary>
		RunReportOptions _RRO = null;
		/// <summary>
		/// Font format for the "Step Information" heading, built once from the report passed to the
		/// constructor.
		/// </summary>
		IFormatInfo Format_Heading = null;
		/// <summary>
		/// Fill for every label row or label cell; it is also handed to the attachment helper so
		/// attachment tables match.
		/// </summary>
		System.Drawing.Color shadeColor = System.Drawing.Color.LightGray;
		List<IALMSchemaField> _RunSortedSchema = null;
		List<IALMSchemaField> _StepSortedSchema = null;

		public RunReportHelper(RunReportOptions rro, IReport report)
		{
			_RRO = rro;
			Format_Heading = report.CreateFormatInfo("Calibri", 16, false, System.Drawing.Color.RoyalBlue, Telsatra.CoreReporting.Interfaces.HighlightColorValues.None);
			// GetRunSchemas must return at least two lists: index 0 is read as the run schema and
			// index 1 as the step schema.
			List<List<IALMSchemaField>> sortedLists = _RRO.almRunSystemEntitySupport.GetRunSchemas();
			_RunSortedSchema = sortedLists[0];
			_StepSortedSchema = sortedLists[1];
		}

		public void DoHeaderFooter(IReport wordReport)
		{
			List<CHeaderFooterLine> hdrLines = _RRO.lstHeaderLines;
			List<CHeaderFooterLine> ftrLines = _RRO.lstFooterLines;

			wordReport.InitializeHeader(_RRO.watermark, _RRO.watermark);
			// Each header line becomes one paragraph with a centre stop at 3.25 (half of 6.5) and
			// a right stop at 6.5. Left, centre and right texts share one run and are separated by
			// the two AddTab calls, so they land in three columns.
			foreach (CHeaderFooterLine hdrLine in hdrLines)
			{
				IParagraph paragraph = wordReport.AddHeaderParagraph();
				paragraph.AddTabStop(3.25F, enumTabStopValues.Center);
				paragraph.AddTabStop(6.5F, enumTabStopValues.Right);
				IRun run = paragraph.AddRun();
				// Only the exact, case-sensitive marker #PAGE_INFO# becomes a live "Page X of Y"
				// field; any other text has its tokens expanded by the ruleset entity.
				if (hdrLine._sLeft.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(hdrLine._sLeft));
				}
				run.AddTab();
				if (hdrLine._sCenter.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(hdrLine._sCenter));
				}
				run.AddTab();
				if (hdrLine._sRight.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(hdrLine._sRight));
				}
			}
			// Footer lines use the same tab stops and marker rules as header lines.
			wordReport.InitializeFooter();
			foreach (CHeaderFooterLine ftrLine in ftrLines)
			{
				IParagraph paragraph = wordReport.AddFooterParagraph();
				paragraph.AddTabStop(3.25F, enumTabStopValues.Center);
				paragraph.AddTabStop(6.5F, enumTabStopValues.Right);
				IRun run = paragraph.AddRun();
				if (ftrLine._sLeft.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(ftrLine._sLeft));
				}
				run.AddTab();
				if (ftrLine._sCenter.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(ftrLine._sCenter));
				}
				run.AddTab();
				if (ftrLine._sRight.Equals("#PAGE_INFO#"))
				{
					AddPageInfo(run);
				}
				else
				{
					run.AddText(_RRO.rulesetEntity.ParseTokens(ftrLine._sRight));
				}
			}
		}

		public void DoRunInfoWSteps(IReport wordReport, Run otaRun, Mercury.TD.Client.Ota.QC9.TestSet otaTestSet, Mercury.TD.Client.Ota.QC9.Test otaTest, int headingLevel)
		{
			// The run tables, memos and attachments are written before the step section.
			DoRunInfo(wordReport, otaRun, otaTestSet, otaTest, headingLevel);
			AddSteps(wordReport, otaRun);
		}

		public void DoRunInfo(IReport wordReport, Run otaRun, Mercury.TD.Client.Ota.QC9.TestSet otaTestSet, Mercury.TD.Client.Ota.QC9.Test otaTest, int headingLevel)
		{
			// The factory is used below to look up the test instance by the run's TestInstanceID
			// for row 5.
			TSTestFactory TSTFactory = (TSTestFactory)_RRO.otaTDConn.TSTestFactory;
			// The style name is built from the level, so headingLevel 2 gives "Heading2".
			wordReport.AddParagraphWithStyle(String.Format("Run Information : {0}:{1} - {2}", otaRun.ID, otaRun.Name, otaTest.Name), "Heading" + headingLevel.ToString());
			// Row r moves down one row at a time. Label rows are shaded and value rows are not.
			// Rows 0 to 7 span both columns, while rows 8 to 11 hold two label/value pairs side by
			// side.
			ITable table = wordReport.CreateTable(5, 2, false, new List<float>() { 3, 3 });
			int r = 0;
			//Row 0 - Test Set Name Label
			table.GetCell(r, 0).SetText("Test Set Name");
			table.GetRow(r).Shading(shadeColor).CellColSpan(0, 2);
			r++;
			//Row 1 - Test Set Name Value
			table.GetCell(r, 0).SetText(otaTestSet.Name);
			table.GetRow(r).CellColSpan(0, 2);
			r++;
			//Row 2 - Test Name Label
			table.GetCell(r, 0).SetText("Test Name");
			table.GetRow(r).Shading(shadeColor).CellColSpan(0, 2);
			r++;
			//Row 3 - Test Name Value
			table.GetCell(r, 0).SetText(otaTest.Name);
			table.GetRow(r).CellColSpan(0, 2);
			r++;
			//Row 4 - Instance Name Label
			table.GetCell(r, 0).SetText("Test Instance Name");
			table.GetRow(r).Shading(shadeColor).CellColSpan(0, 2);
			r++;

			//Row 5 - Instance Name Value
			TSTest tsTest = (TSTest)TSTFactory[otaRun.TestInstanceID];
			table.GetCell(r, 0).SetText(tsTest.Name);
			table.GetRow(r).CellColSpan(0, 2);
			r++;
			//Row 6 - Run Name Label
			table.GetCell(r, 0).SetText("Run Name");
			table.GetRow(r).Shading(shadeColor).CellColSpan(0, 2);
			r++;

			//Row 7 - Run Name Value
			table.GetCell(r, 0).SetText(otaRun.Name);
			table.GetRow(r).CellColSpan(0, 2);
			r++;

			//Row 8 - Run Id and Tester
			table.GetCell(r, 0).SetText("Run Id");
			table.GetCell(r, 1).SetText("Tester");
			table.GetRow(r).Shading(shadeColor);
			r++;

			//Row 9 - Run Id and Tester
			table.GetCell(r, 0).SetText(otaRun.ID.ToString());
			// Tester, execution date and status come from the ruleset entity by field name, not
			// from the otaRun object.
			table.GetCell(r, 1).SetText(_RRO.rulesetEntity.GetFieldValue("RN_TESTER_NAME"));
			r++;

			//Row 10 - Execution Time and Status
			table.GetCell(r, 0).SetText("Execution Date/Time");
			table.GetCell(r, 1).SetText("Execution Status");
			table.GetRow(r).Shading(shadeColor);
			r++;

			//Row 11 - Execution Time and Status
			table.GetCell(r, 0).SetText(_RRO.rulesetEntity.GetFieldValue("RN_EXECUTION_DATE"));
			table.GetCell(r, 1).SetText(_RRO.rulesetEntity.GetFieldValue("RN_STATUS"));

			// First pass over the extra run fields: each field whose ALMType is not 4 adds one row
			// after row 11, with a shaded label cell and its value. A name missing from the run
			// schema makes Find return null, and reading its property then throws.
			foreach (String f in _RRO.lstAddlRunFields)
			{
				String fldName = _RRO.rulesetEntity.GetFieldName(f);
				int fldType = this._RunSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMType;
				if (fldType != 4)
				{
					r++;
					String sLineLabel = this._RunSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMUserLabel;
					table.GetCell(r, 0).SetText(sLineLabel);
					table.GetCell(r, 0).Shading(shadeColor);
					String sLineValue = _RRO.rulesetEntity.GetFieldValue(fldName);
					table.GetCell(r, 1).SetText(sLineValue);
				}
			}

			wordReport.AddBodyTable(table);
			// The blank paragraph separates the table from the memo blocks that follow.
			wordReport.AddParagraph(" ");

			//Memo fields
			String sLineValue0 = _RRO.rulesetEntity.GetFieldValue("REJECTION_REASON");
			AddMemo(wordReport, "Rejection Reason", sLineValue0);

			String sLineValue1 = _RRO.rulesetEntity.GetFieldValue("SIGNATURES");
			AddMemo(wordReport, "Signatures", sLineValue1);

			// Description and comments are read from the test object rather than the run.
			String sLineValue2 = getObjectText(otaTest["TS_DESCRIPTION"]);
			AddMemo(wordReport, "Description", sLineValue2);

			String sLineValue3 = getObjectText(otaTest["TS_DEV_COMMENTS"]);
			AddMemo(wordReport, "Comments", sLineValue3);

			// Second pass: fields with ALMType 4 become memo blocks, after the fixed memos and in
			// list order.
			foreach (String f in _RRO.lstAddlRunFields)
			{
				String fldName = _RRO.rulesetEntity.GetFieldName(f);
				int fldType = this._RunSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMType;
				if (fldType == 4)
				{
					String sLineLabel = this._RunSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMUserLabel;
					String sLineValue = _RRO.rulesetEntity.GetFieldValue(fldName);
					AddMemo(wordReport, sLineLabel, sLineValue);
				}
			}

			//Attachments
			AttachmentFactory otaAF = (AttachmentFactory)otaRun.Attachments;
			List otaList = otaAF.NewList("[force_refresh]");
			// The attachment helper is called only when the run has at least one attachment.
			if (otaList.Count > 0)
			{
				this._RRO.attachmentHelper.AddAttachments(wordReport, otaList, shadeColor);
			}
		}

		public void AddSteps(IReport wordReport, Run otaRun)
		{
			wordReport.AddParagraph();
			wordReport.AddParagraph("Step Information", this.Format_Heading);

			StepFactory StepF = (StepFactory)otaRun.StepFactory;
			List lst = StepF.NewList("");
			if (lst.Count > 0)
			{
				// OTA lists are indexed from 1, so i runs from 1 to Count and also serves as the
				// step number shown in the table.
				for (int i = 1; i <= lst.Count; i++)
				{
					Step step = (Step)lst[i];
					DoStepInfo(wordReport, step, i);
				}
			}
			else
			{
				// With no steps, a tabbed placeholder line is written under the heading instead of
				// tables.
				wordReport.AddParagraph().AddRun().AddTab().AddText("<< No Steps >>");
			}
		}

		private void DoStepInfo(IReport wordReport, Step otaStep, int iStepNumber)
		{
			// j tracks the next free row. AddMemoToTable returns the rows it used, which is always
			// 2 here because force is true. Description, Expected and Actual therefore fill rows
			// 4–5, 6–7 and 8–9, and the extra step fields start at row 10.
			ITable table = wordReport.CreateTable(2, 2, false, new List<float>() { 2, 2.5F });
			int j = 0;
			//Row 0 - Step Number and Step Name 
			table.GetCell(0, 0).SetText("Step Number");
			table.GetCell(0, 1).SetText("Step Name");
			table.GetRow(0).Shading(shadeColor);
			j++;
			//Row 1 - Step Number and Step Name
			table.GetCell(j, 0).SetText(iStepNumber.ToString());
			table.GetCell(j, 1).SetText(otaStep.Name);
			j++;
			//Row 2 - Status and Execution Date
			table.GetCell(j, 0).SetText("Status");
			table.GetCell(j, 1).SetText("Date/Time");
			table.GetRow(j).Shading(shadeColor);
			j++;
			//Row 3 - Status and Execution Date
			table.GetCell(j, 0).SetText(getObjectText(otaStep["ST_STATUS"]));
			// Only the text before the first space of the execution date is kept, so a value "D T"
			// with time "H" shows as "D : H".
			table.GetCell(j, 1).SetText(StringExtensions.GetTextBefore(getObjectText(otaStep["ST_EXECUTION_DATE"]), " ") + " : " + getObjectText(otaStep["ST_EXECUTION_TIME"]));
			j++;
			//Row 4 - Step Description
			j = j + AddMemoToTable(wordReport, table, "Description", getObjectText(otaStep["ST_DESCRIPTION"]), j, true);

			//Row 6 - Expected Results
			j = j + AddMemoToTable(wordReport, table, "Expected", getObjectText(otaStep["ST_EXPECTED"]), j, true);

			//Row 8 - Actual Results
			j = j + AddMemoToTable(wordReport, table, "Actual", getObjectText(otaStep["ST_ACTUAL"]), j, true);

			//Additional Step Fields
			foreach (String f in _RRO.lstAddlStepFields)
			{
				String fldName = _RRO.rulesetEntity.GetFieldName(f);
				String sLineLabel = this._StepSortedSchema.Find(m => m.ALMFldName.Equals(fldName)).ALMUserLabel;
				table.GetCell(j, 0).SetText(sLineLabel);
				table.GetCell(j, 0).Shading(shadeColor);
				// A missing step value becomes an empty string through the null-conditional and ??
				// operators.
				dynamic sLineValue = otaStep[fldName]?.ToString() ?? "";
				table.GetCell(j, 1).SetText(sLineValue);
				j++;
			}
			wordReport.AddBodyTable(table);
			wordReport.AddParagraph();

			//Attachments
			AttachmentFactory otaAF = (AttachmentFactory)otaStep.Attachments;
			List otaList = otaAF.NewList("[force_refresh]");
			if (otaList.Count > 0)
			{
				this._RRO.attachmentHelper.AddAttachments(wordReport, otaList, shadeColor);
			}
			wordReport.AddParagraph();
		}

		/// <summary>
		/// Because | evaluates both sides, text.Length is read even when force is true, so text
		/// must not be null. Empty text without force adds no table at all. The default width of
		/// 6.5 matches the right tab stop used in headers.
		/// </summary>
		private void AddMemo(IReport wordReport, String label, String text, bool force = false, float widthInches = 6.5F)
		{
			if ((text.Length > 0) | force)
			{
				ITable table = wordReport.CreateTable(2, 1, false, new List<float>() { widthInches });
				table.GetCell(0, 0).SetText(label);
				table.GetRow(0).Shading(shadeColor);
				// The HTML test ignores case through ToUpper. Div tags are rewritten as paragraph
				// tags before the markup is appended to the value cell.
				if (text.ToUpper().StartsWith("<HTML"))
				{
					String sHTML = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
					table.GetCell(1, 0).AppendHtml(wordReport, sHTML);
				}
				else
				{
					// Plain text is split only on CRLF. Each piece, including empty ones, becomes
					// its own paragraph with line spacing 0, and a lone LF stays inside a line.
					String[] sLines = text.Split(new String[] { "\r\n" }, StringSplitOptions.None);
					foreach (String s in sLines)
					{
						IParagraph paragraph = table.GetCell(1, 0).AddParagraph(s);
						paragraph.SetLineSpacing(0);
					}
				}
				wordReport.AddBodyTable(table);
				wordReport.AddParagraph();
			}
		}

		/// <summary>
		/// Writes a label row at row and its value at row + 1 in an existing table, and returns how
		/// many rows it used: 2, or 0 when text is empty and force is false. When the table has
		/// more than one column, both rows are merged across all of them. The callers add the
		/// return value to their row counter.
		/// </summary>
		private int AddMemoToTable(IReport wordReport, ITable tbl, String label, String text, int row, bool force = false)
		{
			if ((text.Length > 0) | force)
			{
				tbl.GetCell(row, 0).SetText(label);
				if (tbl.ColCount > 1)
					tbl.GetRow(row).CellColSpan(0, tbl.ColCount);
				tbl.GetRow(row).Shading(shadeColor);
				if (tbl.ColCount > 1)
					tbl.GetRow(row + 1).CellColSpan(0, tbl.ColCount);
				ITableCell cell = tbl.GetCell(row + 1, 0);
				if (text.ToUpper().StartsWith("<HTML"))
				{
					String sHTML = text.Replace("<div>", "<p>").Replace("</div>", "</p>");
					cell.AppendHtml(wordReport, sHTML);
				}
				else
				{
					String[] sLines = text.Split(new String[] { "\r\n" }, StringSplitOptions.None);
					foreach (String s in sLines)
					{
						IParagraph paragraph = cell.AddParagraph(s);
						paragraph.SetLineSpacing(0);
					}
				}
				return 2;
			}
			else
			{
				return 0;
			}
		}

		private void AddPageInfo(IRun run)
		{
			// PAGE and NUMPAGES are Word field codes, so the numbers are filled in when the
			// document is rendered.
			run.AddText("Page ").AddSimpleField("PAGE").AddText(" of ").AddSimpleField("NUMPAGES");
		}

		private String getTestFolder(Mercury.TD.Client.Ota.QC9.Test oTest)
		{
			// The test's TS_SUBJECT value indexes the tree manager, and the resulting subject
			// node's Path is returned.
			TreeManager MgrTree = (TreeManager)_RRO.otaTDConn.TreeManager;
			SubjectNode sNode = (SubjectNode)MgrTree[oTest["TS_SUBJECT"]];
			return sNode.Path;
		}

		protected String getObjectText(Object o)
		{
			// Maps null OTA field values to an empty string so that SetText and memo checks get a
			// string.
			return (o == null) ? "" : o.ToString();
		}

		private void DoCoveredReqs(Mercury.TD.Client.Ota.QC9.Test otaTest)
		{
			// Walks the test's coverage list with 1-based indices, casting each entry to Req.
			List otaReqs = otaTest.GetCoverList();
			for (int i = 1; i <= otaReqs.Count; i++)
			{
				Req otaReq = (Req)otaReqs[i];
			}
		}

		private void DoLinkedDefects(Run otaRun)
		{
			// Loads the BUG schema into sflBug through the run entity support's ALM helper, then
			// walks the run's bug links with 1-based indices, casting each entry to Link.
			ModelFactory<ALMSchemaField> sflBug = new ModelFactory<ALMSchemaField>();
			((IALMSystemEntitySupport)this._RRO.almRunSystemEntitySupport).ALMSystemSupport.AlmHelper.GetSortedSchema("BUG", sflBug, null);
			ILinkable linkable1 = (ILinkable)otaRun;
			LinkFactory linkFact = (LinkFactory)linkable1.BugLinkFactory;
			List dLinks = linkFact.NewList("[force_refresh]");
			for (int i = 1; i <= dLinks.Count; i++)
			{
				Link dlink = (Link)dLinks[i];
			}
		}
	}
}

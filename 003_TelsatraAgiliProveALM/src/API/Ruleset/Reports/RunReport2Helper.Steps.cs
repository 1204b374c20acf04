/*
 * Writes a "Step Information" section for an ALM run into a report, adding one entry per run step
 * in list order, or a tabbed placeholder line when the run has no steps.
 */
using System;
using System.Linq;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
	internal partial class RunReport2Helper
	{
		public void AddSteps(IReport wordReport, Run otaRun)
		{
			wordReport.AddParagraph();
			wordReport.AddParagraph("Step Information", Format_Heading);
			var otaStepFactory = (StepFactory)otaRun.StepFactory;
			var otaStepList = (List)otaStepFactory.NewList(string.Empty);
			if (otaStepList.Count > 0)
			{
				int stepIndex = 1;
				// The list is read from index 1 through Count inclusive, so the loop index also
				// serves as the step number passed on.
				while (stepIndex <= otaStepList.Count)
				{
					var otaStep = (Step)otaStepList[stepIndex];
					DoStepInfo(wordReport, otaStep, stepIndex);
					stepIndex++;
				}
			}
			else
			{
				wordReport.AddParagraph().AddRun(null).AddTab().AddText("<< No Steps >>", null);
			}
		}
	}
}

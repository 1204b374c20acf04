/*
 * Writes a run-step section into a report: a heading, then one entry per step of the given run
 * through DoRunStepInfo, or a tabbed placeholder line when the run has no steps.
 */
using Mercury.TD.Client.Ota.QC9;
using Telsatra.CoreReporting.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    internal partial class TestPlanReport2Helper
    {
        public void AddRunSteps(IReport wordReport, Core.API.Models.Ruleset.TestReportConfig testReportConfig, Run otaRun)
        {
            wordReport.AddParagraph("Run Step Information", Format_Heading);

            StepFactory factory = (StepFactory)otaRun.StepFactory;
            List steps = factory.NewList("");
            if (steps.Count > 0)
            {
                // The step list is indexed from 1 to Count inclusive, and i also serves as the
                // step number passed to DoRunStepInfo.
                for (int i = 1; i <= steps.Count; i++)
                {
                    Step thisStep = (Step)steps[i];
                    DoRunStepInfo(wordReport, testReportConfig, thisStep, i);
                }
            }
            else
            {
                wordReport.AddParagraph().AddRun(null).AddTab().AddText("<< No Steps >>", null);
            }
        }
    }
}

/*
 * Adds a run-step heading to the report, then reads the run's steps from its step factory and
 * passes each with its position to DoRunStepInfo, or writes a placeholder when there are none.
 */
using System.Collections.Generic;

using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.CoreReporting.Interfaces;

using Newtonsoft.Json.Linq;
using Mercury.TD.Client.Ota.QC9;

using Newtonsoft.Json;
using Telsatra.AgiliProve.Core.API.Interfaces;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports {
    internal partial class RequirementReport2OtaExtension : IDataExtension {

        public void AddRunSteps(IReport wordReport, Telsatra.AgiliProve.Core.API.Models.Ruleset.ReqReportConfig reqReportConfig, Mercury.TD.Client.Ota.QC9.Run otaRun) {
            wordReport.AddParagraph("Run Step Information", Format_Heading);

            StepFactory runStepFactory = (StepFactory) otaRun.StepFactory;
            Mercury.TD.Client.Ota.QC9.List runSteps = runStepFactory.NewList("");

            if (runSteps.Count > 0) {
                // The list is read from index 1 through Count, so a run with 3 steps passes idx 1,
                // 2 and 3.
                for (int idx = 1; idx <= runSteps.Count; idx++) {
                    var otaStep = (Step) runSteps[idx];
                    DoRunStepInfo(wordReport, reqReportConfig, otaStep, idx);
                }
            } else {
                // The heading is always written first, so a run without steps still gets its
                // section, holding this tabbed marker.
                wordReport.AddParagraph().AddRun().AddTab().AddText("<< No Steps >>");
            }
        } //public void AddRunSteps()

    } //internal partial class RequirementReport2OtaExtension : IDataExtension

} //namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports

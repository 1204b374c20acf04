/*
 * Ruleset condition for runs that checks every step before the current one has an allowed status.
 * It reads the current step's order from "ST_STEP_ORDER" and splits the allowed statuses from a
 * token-expanded, delimited parameter. It then walks the run's "ST_STATUS" values from the first
 * step up to the step just before the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    /// <summary>
    /// Verify Previous Run Steps Status
    /// </summary>
    public class VerifyPreviousRunStepsStatusCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Verify Previous Run Steps";
        public const string LONG_DESC = "Verify that Previous run steps have a given value";

        public const string PARAM_Values = "values";
        public const string PARAM_Delim = "delim";

        /// <summary>
        /// Flag to indicate if module is enabled
        /// </summary>
        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            // Unlike the other conditions here, this one does not check the system name; it is
            // enabled for any system whose ruleset entity type is "Run".
            if (rulesetEntityType == "Run")
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Instantiation
        /// </summary>
        public VerifyPreviousRunStepsStatusCondition()
        {
            // define params
            this.RegisterParam(PARAM_Values, "Passed,Failed", "Valid Values:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
            // Both parameters must be non-blank. The delimiter's characters each split the values,
            // and empty entries are dropped, so "Passed,,Failed" yields two statuses.
            this.RegisterParam(PARAM_Delim, ",", "Delimiter:", ParamEditorType.TEXTBOX, ParamBlankAction.ErrorOnBlank);
        }

        /// <summary>
        /// Short description of condition
        /// </summary>
        public override string Name
        {
            get { return SHORT_DESC; }
        }
        public override string ToString()
        {
            return $"{SHORT_DESC}";
        }

        /// <summary>
        /// Perform Step
        /// </summary>
        public override bool CheckCondition()
        {
            IRunSystemEntitySupport runSES = RulesetEntity.SystemEntitySupport as IRunSystemEntitySupport;

            string stepOrderSt = runSES.GetFieldValue("ST_STEP_ORDER");
            int stepOrder = -1;
            // If "ST_STEP_ORDER" is not an integer, the condition passes without checking any
            // steps.
            if (!int.TryParse(stepOrderSt, out stepOrder))
                return true;

            string values = RulesetEntity.ParseTokens(GetParamValue(PARAM_Values));
            // Each allowed status must match a step status exactly, because Contains on the array
            // uses case-sensitive string equality.
            string[] allowedStatuses = values.Split(GetParamValue(PARAM_Delim).ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

            List<string> stepStatus = runSES.GetRunStepsFieldValue("ST_STATUS");
            // The loop checks indexes 0 to stepOrder - 2. For example, stepOrder 3 checks the
            // first two steps, and a stepOrder of 1 or less checks none and passes.
            for (int runStepCount = 0; runStepCount < stepOrder - 1; runStepCount++)
            {
                if (!allowedStatuses.Contains(stepStatus[runStepCount]))
                    return false;
            }

            return true;
        }
    }
}

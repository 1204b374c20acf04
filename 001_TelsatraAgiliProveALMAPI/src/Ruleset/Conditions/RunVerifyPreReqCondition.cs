/*
 * A ruleset condition for ALM Run rulesets that passes only when every prerequisite run listed on
 * the current run has one of the configured complete statuses. The prerequisite field holds
 * comma-separated run ids. Each id's RN_STATUS is fetched through the run data of the entity's
 * support. The status list may contain ruleset tokens, which are resolved before the list is
 * split.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Windows.Forms;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Conditions
{
    public class RunVerifyPreReqCondition : AbstractCondition
    {
        public const string SHORT_DESC = "Run Verify Pre Req";
        public const string LONG_DESC = "Will verify that Pre Req Run ids are complete";

        public const string PARAM_RunPreReqIdField = "runPreReqIdField";
        public const string PARAM_CompleteExStatuses = "completeExStatuses";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            if (system.Equals("ALM"))
            {
                if (rulesetEntityType.Equals("Run"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// By default, prerequisite ids come from PRE_REQ_ID, and Passed and Failed count as
        /// complete.
        /// </summary>
        public RunVerifyPreReqCondition()
        {
            RegisterParam(PARAM_RunPreReqIdField, "PRE_REQ_ID", "Run Pre Req Id Field:", ParamEditorType.FIELDLIST);
            RegisterParam(PARAM_CompleteExStatuses, "Passed,Failed", "Complete Ex Statuses:", ParamEditorType.TEXTBOX);
        }

        public override string Name
        {
            get { return SHORT_DESC; }
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override bool CheckCondition()
        {
            String runPreReqIdField = GetParamValue(PARAM_RunPreReqIdField);
            String fieldName = RulesetEntity.GetFieldName(runPreReqIdField);
            String tmp = RulesetEntity.ParseTokens(GetParamValue(PARAM_CompleteExStatuses));
            // Empty entries are dropped, but the rest are not trimmed, so the list must be written
            // without spaces around the commas, as in Passed,Failed.
            String[] passedExStatuses = tmp.Split(new char[] { ',' }, System.StringSplitOptions.RemoveEmptyEntries);

            String linkedRunGroup = RulesetEntity.GetFieldValue(fieldName);
            // A blank field yields no ids, so a run without prerequisites passes.
            String[] linkedRunIds = linkedRunGroup.Split(",".ToCharArray(), System.StringSplitOptions.RemoveEmptyEntries);

            // get the run(s) that this run links to and see if the pre req runs are all complete
            IRunSystemEntitySupport support = ((IRunSystemEntitySupport)RulesetEntity.SystemEntitySupport);
            List<string> fieldList = new List<string> { "RN_STATUS" };
            foreach (String id in linkedRunIds)
            {
                // Each id must parse as an integer, or int.Parse throws.
                int idx = int.Parse(id);
                var fields = support.AlmRunData.GetRunFields(idx, fieldList);
                // The Contains below is LINQ over the status array and needs an exact,
                // case-sensitive match for RN_STATUS.
                string status = fields["RN_STATUS"];

                // if the status of the linked run is not one of the complete statuses, then this condition doesn't meet, so bail
                if (!passedExStatuses.Contains(status))
                {
                    return false;
                }
            }
            return true;
        }
    }
}

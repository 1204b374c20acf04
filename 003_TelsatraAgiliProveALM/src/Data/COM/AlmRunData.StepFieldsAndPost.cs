/*
 * Reads step field values from the selected run, reports its identity and selection state, and
 * writes changes back to the server. The run object otaRun and the step object otaStep are shared
 * state held by the class, and most members need a run to be selected first. Post and
 * IsEntitySelected choose their target from a sub-entity type string: "Run" means the run and
 * "Step" means the step. Post also treats null as the run, while IsEntitySelected throws on null.
 * Id and Name return empty strings while the run is new.
 */
using System;
using System.Collections.Generic;
using Mercury.TD.Client.Ota.QC9;
using log4net;
using Telsatra.AgiliProve.ALM.Data.COM;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.ALM.Data.COM
{
    public partial class AlmRunData : IAlmRunData, ISystemEntitySupportLockable
    {
        /// <summary>
        ///     Return a dictionary containing the string representation of steps' fields, keyed by step id.
        /// </summary>
        /// <param name="fieldNames"></param>
        /// <returns></returns>
        public Dictionary<string, Dictionary<string, string>> GetStepFields(List<string> fieldNames)
        {
            _logger.Trace("GetStepFields::fieldNames(" + Log4NetExtensions.LogParam(fieldNames) + ")");
            // Checking here gives callers a clear error instead of a null dereference later, when
            // the step factory is read.
            if (otaRun == null) throw new InvalidOperationException("Selected run is null");
            Dictionary<string, Dictionary<string, string>> retVal = new Dictionary<string, Dictionary<string, string>>();

            StepFactory stepFactory = (StepFactory)otaRun.StepFactory;
            List steps = stepFactory.NewList("[force_refresh]");

            // The step list is 1-based, so the loop runs from 1 up to and including Count. For
            // example, three steps use indices 1, 2 and 3.
            for (int i = 1; i <= steps.Count; i++)
            {
                Dictionary<string, string> step = new Dictionary<string, string>();
                Step stp = (Step)steps[i];

                // A field name that appears twice in fieldNames makes Add throw, and a repeated
                // step ID would make the Add below throw too.
                foreach (string field in fieldNames)
                {
                    // Each raw field value is turned into text by _almHelper, so every inner
                    // dictionary holds only string values.
                    step.Add(field, _almHelper.GetFieldStringRepresentation(stp[field]));
                }

                retVal.Add(stp.ID.ToString(), step);
            }

            return retVal;
        }

        /// <summary>
        ///     Return the unique id of the selected <see cref="Run"/> object.
        /// </summary>
        public string Id => isNewRun ? "" : otaRun.ID.ToString();

        /// <summary>
        ///     Return true if <see cref="Run"/> object is not null.
        /// </summary>
        public bool IsEntitySelected()
        {
            _logger.Trace("IsEntitySelected::");
            return IsEntitySelected("Run");
        }
        public bool IsEntitySelected(string subEntityType)
        {
            _logger.Trace("IsEntitySelected::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")");
            // Null is mapped to the empty string, so it matches no case and reaches the default
            // branch, which throws.
            switch (subEntityType ?? "")
            {
                case "Run":
                    {
                        return otaRun != null;
                    }

                case "Step":
                    {
                        return otaStep != null;
                    }

                default:
                    {
                        var ex = new ArgumentException("Invalid Entity Type : entType<" + subEntityType + ">", "entType");
                        throw ex;
                    }
            }
        }

        /// <summary>
        ///     Return the name of the selected <see cref="Run"/> object. 
        /// </summary>
        public string Name => isNewRun ? "" : otaRun.Name.ToString();

        public void Post(string subEntityType = null, bool keepLocked = true)
        {
            _logger.Trace("Post::subEntityType(" + Log4NetExtensions.LogParam(subEntityType) + ")  keepLocked(" + Log4NetExtensions.LogParam(keepLocked) + ")");

            // Unlike in IsEntitySelected, null here selects the run, which is why the null case
            // shares the "Run" branch.
            switch (subEntityType)
            {
                case null:
                case "Run":
                    {
                        otaRun.Post();
                        // When keepLocked is true (the default), the run is locked right after
                        // posting. When it is false, the lock call is skipped.
                        if (keepLocked) otaRun.LockObject();
                        break;
                    }

                case "Step":
                    {
                        // otaStep is used here without a null check, so callers should first
                        // confirm a step is selected with IsEntitySelected("Step").
                        otaStep.Post();
                        if (keepLocked) otaStep.LockObject();
                        break;
                    }

                default:
                    {
                        throw new ArgumentException("Entity Type <" + subEntityType + "> is not valid for Post in AlmRunData");
                    }
            }
        }
        public void Refresh()
        {
            _logger.Trace("Refresh::");
            // When no run is selected this does nothing, whereas GetStepFields throws in the same
            // case.
            if (otaRun != null) otaRun.Refresh();
        }
    }
}

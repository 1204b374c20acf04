/*
 * Exposes requirement operations to scripts by forwarding calls to one requirement-support object
 * reached through the shared AP_Global, and, when AP_Global._autoLog is set, writing an "AL:" log
 * line that describes the call. The methods without an id act on whatever requirement that support
 * object is currently set up for. Most overloads that take a reqId save that target with
 * StashState, point the object at reqId with AlmOtaSetup(reqId, false), run the same operation,
 * and then call RecoverStash so that later calls act on the earlier requirement again. Because the
 * support object is shared, each StashState must stay paired with a RecoverStash around the
 * retargeted work.
 */
using System.Collections.Generic;

namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    /// <summary>
    /// Keeps no requirement state of its own, so the requirement it acts on is whichever one the
    /// support object behind _AP_Global is set up for.
    /// </summary>
    public class ScriptRequirement
    {
        /// <summary>
        /// Set once by the constructor and dereferenced without a null check by each method, so an
        /// instance built with null throws NullReferenceException on any call.
        /// </summary>
        AP_Global _AP_Global = null;

        public ScriptRequirement(AP_Global apGlobal)
        {
            this._AP_Global = apGlobal;
        }

        /// <summary>
        /// The log line is written only after the support call returns, so a throw from the support
        /// object leaves no log entry.
        /// </summary>
        public void AddReqTraceFrom(string reqId)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            req.AddReqTraceFrom(reqId);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.AddReqTraceFrom(" + reqId + ")");
        }

        /// <summary>
        /// Follows the same forward-then-log order as AddReqTraceFrom, but calls the support
        /// object's AddReqTraceTo.
        /// </summary>
        public void AddReqTraceTo(string reqId)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            req.AddReqTraceTo(reqId);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.AddReqTraceTo(" + reqId + ")");
        }

        public void CheckIn(string comment)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // CheckIn runs only when the current requirement reports that it is checked out, so on
            // a requirement that is not checked out this is a no-op apart from the log line, which
            // is written in both cases.
            if (req.IsCheckedOut()) req.CheckIn(comment, true);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.CheckIn()");
        }

        /// <summary>
        /// Performs the same conditional check-in against reqId, and the finally block restores the
        /// stashed target even when AlmOtaSetup or CheckIn throws.
        /// </summary>
        public void CheckIn(string reqId, string comment)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // The stash must come before AlmOtaSetup, because RecoverStash needs the saved state
            // to point the support object back at the script's requirement.
            req.StashState();
            try
            {
                req.AlmOtaSetup(reqId, false);

                if (req.IsCheckedOut()) req.CheckIn(comment, true);

                if (_AP_Global._autoLog)
                    _AP_Global.AP_Helper.LogData("AL:  Requirement.CheckIn()");
            }
            finally
            {
                req.RecoverStash();
            }
        }

        public bool CheckOut(string comment)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            bool checkedOut = false;

            // The support object reports the result through the out parameter; that flag starts
            // false, and it is both logged and returned so the script can branch on it.
            req.CheckOut(comment, true, out checkedOut);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.CheckOut(comment) = {0}", checkedOut));

            return checkedOut;
        }

        public bool CheckOut(string reqId, string comment)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            req.StashState();
            // Declared before the try so that the value can still be returned after the finally
            // has restored the original target. The log text matches the no-id overload and leaves
            // out reqId.
            bool checkedOut = false;
            try
            {
                req.AlmOtaSetup(reqId, false);

                req.CheckOut(comment, true, out checkedOut);

                if (_AP_Global._autoLog)
                    _AP_Global.AP_Helper.LogData(
                        string.Format("AL:  Requirement.CheckOut(comment) = {0}", checkedOut));
            }
            finally
            {
                req.RecoverStash();
            }

            return checkedOut;
        }

        public void ClearFieldReqd(string fldName, bool ignoreError = true)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;

            // Passed straight through with no logging; ignoreError defaults to true.
            req.ClearFieldReqd(fldName, ignoreError);
        }

        public void SetFieldReqd(string fldName, bool ignoreError = true)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;

            // Mirrors ClearFieldReqd: it forwards with ignoreError defaulting to true and writes
            // no log line.
            req.SetFieldReqd(fldName, ignoreError);
        }

        /// <summary>
        /// depth is passed through unchanged and defaults to 0. The log line counts the returned
        /// outer entries as requirements and also records how many field names were requested.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(List<string> fieldNames, int depth = 0)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            var reqs = req.GetChildRequirementFields(fieldNames, depth);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetChildRequirementFields(# of Fields: {0}) = # of Reqs: {1}",
                    fieldNames.Count, reqs.Count));

            return reqs;
        }

        public Dictionary<string, Dictionary<string, string>> GetChildRequirementFields(string reqId, List<string> fieldNames, int depth = 0)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Stashes the target and points the support object at reqId, reads the child fields,
            // and then calls RecoverStash before returning the result.
            req.StashState();
            req.AlmOtaSetup(reqId, false);

            var reqs = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetChildRequirementFields(fieldNames, depth);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetChildRequirementFields(# of Fields: {0}) = # of Reqs: {1}",
                    fieldNames.Count, reqs.Count));

            req.RecoverStash();

            return reqs;
        }

        public string GetFieldValue(string fieldName)
        {
            string errMsg = "";
            string fieldValue = "";

            // Any exception from the support object is caught rather than propagated, so the
            // method then returns the empty string. The exception message appears only in the log,
            // and only when autoLog is on, so a failed read looks the same to the caller as a
            // field whose value is empty.
            try
            {
                fieldValue = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetFieldValue(fieldName);
            }
            catch (System.Exception exc)
            {
                errMsg = exc.Message;
            }

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    "AL:  Requirement.GetFieldValue(\"" + fieldName + "\") = '" + fieldValue + "'" +
                        (errMsg.Length > 0 ? " Err:" + errMsg : ""));

            return fieldValue;
        }

        public Dictionary<string, Dictionary<string, string>> GetLinkedDefectFields(List<string> fieldNames, bool directOnly)
        {
            // Reads from the current requirement only; directOnly is passed through unchanged and
            // is also written into the log.
            var dfcts = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetLinkedDefectFields(fieldNames, directOnly);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetLinkedDefectFields(# of Fields: {0}, directOnly: {1}) = # of Defects: {2}",
                    fieldNames.Count, directOnly.ToString(), dfcts.Count));

            return dfcts;
        }

        public Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(List<string> fieldNames)
        {
            // Reads parent-requirement fields of the current target. The result has the same
            // nested-dictionary shape as GetChildRequirementFields.
            var reqs = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetParentRequirementFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetParentRequirementFields(# of Fields: {0}) = # of Reqs: {1}",
                    fieldNames.Count, reqs.Count));

            return reqs;
        }

        public Dictionary<string, Dictionary<string, string>> GetParentRequirementFields(string reqId, List<string> fieldNames)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Retargets to reqId for the read and calls RecoverStash before returning, so the
            // caller's current requirement is back in place when the call completes normally.
            req.StashState();
            req.AlmOtaSetup(reqId, false);

            var reqs = req.GetParentRequirementFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetParentRequirementFields(# of Fields: {0}) = # of Reqs: {1}",
                    fieldNames.Count, reqs.Count));

            req.RecoverStash();

            return reqs;
        }

        public Dictionary<string, string> GetRequirementFields(string reqId, List<string> fieldNames)
        {
            // Does not stash or retarget: the parsed id goes straight to GetReqFields. int.Parse
            // throws FormatException for a reqId such as "R12" and OverflowException for values
            // beyond Int32, and either happens before any support call.
            Dictionary<string, string> req =
                _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetReqFields(int.Parse(reqId), fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requriement.GetRequirementFields(# of Fields: {0}) for Requirement {1}",
                    fieldNames.Count, reqId));

            return req;
        }

        public Dictionary<string, string> GetRequirementFieldsForVersion(string reqId, string version, List<string> fieldNames)
        {
            // Both strings go through int.Parse, so reqId "42" and version "3" become 42 and 3. A
            // non-numeric value in either one throws before the support object is reached.
            Dictionary<string, string> req =
                _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.GetReqFieldsForVersion(int.Parse(reqId), int.Parse(version), fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requriement.GetRequirementFieldsForVersion(# of Fields: {0}) for Requirement {1} / {2}",
                    fieldNames.Count, reqId, version));

            return req;
        }

        public List<string> GetReqTraceFrom()
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Returns the support object's list for the current requirement as is; only its Count
            // is logged, not the ids.
            var traceReqs = req.GetReqTraceFrom();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetReqTraceFrom() = # of Reqs: {0}",
                    traceReqs.Count));

            return traceReqs;
        }

        public List<string> GetReqTraceTo()
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Same as GetReqTraceFrom but calls GetReqTraceTo, and it logs only the count.
            var traceReqs = req.GetReqTraceTo();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetReqTraceTo() = # of Reqs: {0}",
                    traceReqs.Count));

            return traceReqs;
        }

        public Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(List<string> fieldNames)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // The log line counts the outer entries of the result as tests.
            var tests = req.GetTestCoverageFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetTestCoverageFields(# of Fields: {0}) = # of Tests: {1}",
                    fieldNames.Count, tests.Count));

            return tests;
        }

        public Dictionary<string, Dictionary<string, string>> GetTestCoverageFields(string reqId, List<string> fieldNames)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Stashes the target, points at reqId, reads the coverage, logs, and then restores the
            // stashed target before returning.
            req.StashState();
            req.AlmOtaSetup(reqId, false);

            var tests = req.GetTestCoverageFields(fieldNames);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.GetTestCoverageFields(# of Fields: {0}) = # of Tests: {1}",
                    fieldNames.Count, tests.Count));

            req.RecoverStash();

            return tests;
        }

        public bool IsCheckedOut()
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // A query with logging only; it does not stash or retarget.
            bool checkedOut = req.IsCheckedOut();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.IsCheckedOut() = {0}", checkedOut));

            return checkedOut;
        }

        public bool IsCheckedOut(string reqId)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Checks the check-out state of reqId and then restores the previous target. The log
            // text is identical to the no-id overload and leaves out reqId.
            req.StashState();
            req.AlmOtaSetup(reqId, false);

            bool checkedOut = req.IsCheckedOut();

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData(
                    string.Format("AL:  Requirement.IsCheckedOut() = {0}", checkedOut));

            req.RecoverStash();

            return checkedOut;
        }

        public void MoveToParent(string reqId, string parentId)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // This wrapper neither stashes nor retargets: both ids go straight to the support
            // object.
            req.MoveToParent(reqId, parentId);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.MoveToParent(\"" + reqId + "\", \"" + parentId + "\")");
        }

        public string ParseTokens(string data)
        {
            // Resolves tokens through the ruleset entity registered under "Req" rather than
            // through the requirement-support object used elsewhere in this class. Both the input
            // and the resulting text are logged.
            var req = _AP_Global._ALMSystemSupport.RulesetContext.GetRulesetEntity("Req");
            var value = req.ParseTokens(data);
            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.ParseTokens(\"" + data + "\") = '" + value + "'");

            return value;
        }

        public bool SetFieldValue(string fieldName, string newValue, bool force = false)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;

            // With force false, FieldCanChange decides whether the value is set, and a false
            // return means nothing was set. This overload neither posts nor logs, while the reqId
            // overload below posts after setting.
            if (force || req.FieldCanChange(fieldName, newValue))
            {
                req.SetFieldValue(fieldName, newValue);
                return true;
            }
            else
            {
                return false;
            }
        }

        public bool SetFieldValue(string reqId, string fieldName, string newValue, bool force = false)
        {
            // Stashing happens only when the support object's current "Req" id differs from reqId.
            // With a current id of "17" and a reqId of "17", nothing is saved and the finally
            // restores nothing; with a reqId of "18", the target is stashed and later restored.
            bool stashed = false;
            bool req_checkedOut = false;

            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;

            // IsVersionControl and the comment token are evaluated before AlmOtaSetup, so they are
            // taken from the support object's target at entry.
            var versionControl = req.IsVersionControl();
            var comment = "#ScriptVersionControlComment#";

            // The token is expanded through the ruleset only when version control is on. Otherwise
            // the literal token is kept but never used.
            if (versionControl)
                comment = req.RulesetContext.ParseTokens("#ScriptVersionControlComment#");

            if (!req.GetEntityId("Req").Equals(reqId))
            {
                req.StashState();
                stashed = true;
            }

            try
            {
                req.AlmOtaSetup(reqId, false);

                if (force || req.FieldCanChange(fieldName, newValue))
                {
                    if (versionControl)
                    {
                        // req_checkedOut records whether this call actually checked the
                        // requirement out.
                        req.CheckOut(comment, true, out req_checkedOut);
                    }

                    req.SetFieldValue(fieldName, newValue);
                    // Post writes the change after the field is set; the no-id overload has no
                    // matching step.
                    req.Post(null, false);

                    // Checks in only what this call checked out. If the check-out reported false,
                    // the value is still set and posted, but no check-in is attempted. Both
                    // operands are plain bools, so & gives the same result as && here.
                    if (versionControl & req_checkedOut)
                        req.CheckIn(comment, true);

                    return true;
                }
                else
                {
                    return false;
                }
            }
            finally
            {
                // Every way out, a throw included, must restore the stashed target. Otherwise later
                // script calls would act on reqId and not on the script's requirement.
                if (stashed)
                    req.RecoverStash();
            }
        }

        public void UndoCheckOut()
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // Acts on the current requirement, passing true through to the support object's
            // UndoCheckOut, and then logs.
            req.UndoCheckOut(true);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.UndoCheckOut()");
        }

        public void UndoCheckOut(string reqId)
        {
            var req = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport;
            // A retargeted undo: the finally restores the stashed target even if AlmOtaSetup or
            // UndoCheckOut throws.
            req.StashState();
            try
            {
                req.AlmOtaSetup(reqId, false);

                req.UndoCheckOut(true);

                if (_AP_Global._autoLog)
                    _AP_Global.AP_Helper.LogData("AL:  Requirement.UndoCheckOut()");
            }
            finally
            {
                req.RecoverStash();
            }
        }

        public bool UserHasSignature(string userName, bool activeSigsOnly, string ignoreMeanings)
        {
            // Checks signatures on the current requirement. All three arguments are passed through
            // unchanged and echoed in the log together with the boolean result.
            bool hasSignature = _AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.HasSignature(userName, activeSigsOnly, ignoreMeanings);

            if (_AP_Global._autoLog)
                _AP_Global.AP_Helper.LogData("AL:  Requirement.UserHasSignature(\"" + userName + "\", " +
                    activeSigsOnly.ToString() + ", \"" + ignoreMeanings + "\") = '" + hasSignature.ToString() + "'");

            return hasSignature;
        }
    }
}

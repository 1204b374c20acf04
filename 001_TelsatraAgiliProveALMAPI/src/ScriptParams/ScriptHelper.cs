/*
 * Gives ruleset scripts one facade over the ALM system support held by the shared AP_Global:
 * variables, token parsing, site parameters, list and group lookups, transaction locks, SQL,
 * procedure runs and extra parameter groups. Most methods forward to _AP_Global._ALMSystemSupport
 * and, when the global auto-log flag is set, write an "AL:" line through LogData. LogData passes
 * each message to the delegates added by RegisterLogDelegate. The Param methods read a two-level
 * dictionary at RulesetContext.ExtraParams[varName], with "~" as the default variable, and throw
 * NullReferenceException when a level is missing.
 */
namespace Telsatra.AgiliProve.ALM.API.ScriptParams
{
    using Core.API.Models;
    using Core.API.Models.DAL;
    using Data;
    using Data.Model.Sql;
    using Interfaces.Ruleset;
    using Models;
    using Newtonsoft.Json;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Windows.Forms;

    public class ScriptHelper
    {
        #region LogDelegates

        /// <summary>
        /// This points back to the owning global, which supplies the system support and the
        /// auto-log flag.
        /// </summary>
        private AP_Global _AP_Global = null;
        /// <summary>
        /// The list starts empty, so LogData and every auto-log line do nothing until a delegate is
        /// registered.
        /// </summary>
        private List<LogDelegate> _logDelegates = new List<LogDelegate>();

        #endregion LogDelegates

        #region Constructors

        public ScriptHelper(AP_Global apGlobal)
        {
            this._AP_Global = apGlobal;
        }

        #endregion Constructors

        #region Properties

        public string ReturnMessage { get; set; } = "";

        #endregion Properties

        #region Methods

        /// <summary>
        /// The three strings are wrapped in a PostProcessMessage and queued on the ruleset context.
        /// </summary>
        public void AddPostProcessingMessage(string name, string description, string category)
        {
            this._AP_Global._ALMSystemSupport.RulesetContext.AddPostProcessingMessage(new PostProcessMessage(name, description, category));
        }

        /// <summary>
        /// The shared test-data state is stashed first and recovered in the finally block, so a
        /// failed setup or lookup still restores the state the caller had before.
        /// </summary>
        public Dictionary<string, Dictionary<string, string>> GetCoveredRequirementFields(string testId, List<string> fieldNames)
        {
            Dictionary<string, Dictionary<string, string>> retValue = new Dictionary<string, Dictionary<string, string>>();
            try
            {
                IAlmHelper alm = this._AP_Global._ALMSystemSupport.AlmHelper;
                alm.AlmTestData.StashState();
                try
                {
                    alm.AlmTestData.AlmSetup(testId, false);
                    retValue = alm.AlmTestData.GetCoveredRequirementFields(fieldNames);
                }
                finally
                {
                    alm.AlmTestData.RecoverStash();
                }
            }
            catch (Exception)
            {
                throw;
            }

            // The log reports the outer dictionary's count as the number of requirements.
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData($"AL:  AP_Helper.GetCoveredRequirementFields(# of Fields: {fieldNames.Count}) = # of Reqs: {retValue.Count}");
            return retValue;
        }

        /// <summary>
        /// These three lookups return the support object's lists directly, with no logging.
        /// </summary>
        public List<string> GetListNames()
        {
            return this._AP_Global._ALMSystemSupport.GetListNames();
        }

        public List<string> GetListValues(string listName)
        {
            return this._AP_Global._ALMSystemSupport.GetListValues(listName);
        }

        public List<string> GetProjectGroups()
        {
            return this._AP_Global._ALMSystemSupport.GetProjectGroups();
        }

        /// <summary>
        /// Lock lookups go through the support object's TransactionLocks, keyed by the caller's key
        /// plus entity type and id.
        /// </summary>
        public TransactionLock GetTransactionLock(string key, string entityType, string entityId)
        {
            return this._AP_Global._ALMSystemSupport.TransactionLocks.GetTransactionLock(key, entityType, entityId);
        }

        public List<string> GetTransactionLockKeys(string entityType)
        {
            return this._AP_Global._ALMSystemSupport.TransactionLocks.GetTransactionLockKeys(entityType);
        }

        public string GetVariable(string varName, string defaultReturn = "")
        {
            // The default is passed to the context, which decides when to return it; the log
            // records the name, the default and the result.
            string returnValue = this._AP_Global._ALMSystemSupport.RulesetContext.GetVariable(varName, defaultReturn);

            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.GetVariable(\"" + varName + "\", \"" + defaultReturn + "\") = '" + returnValue + "'");

            return returnValue;
        }

        public string GetVariableNoScriptRun(string varName)
        {
            // Unlike GetVariable this passes no default, and the result comes straight from
            // GetVariableNoScriptRun on the context.
            string returnValue = this._AP_Global._ALMSystemSupport.RulesetContext.GetVariableNoScriptRun(varName);
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.GetVariableNoScriptRun(\"" + varName + "\") = '" + returnValue + "'");
            return returnValue;
        }

        public bool IsMemberOfGroup(string groupName)
        {
            // Group membership is answered by the requirement entity support object, whatever
            // entity the script is working on.
            bool returnValue = this._AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.IsInGroup(groupName);
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData($"AL:  Helper.IsMemberOfGroup(\"{groupName}\") = '{returnValue}'");

            return returnValue;
        }

        public bool IsVersionControl()
        {
            bool returnValue = this._AP_Global._ALMSystemSupport.RequirementSystemEntitySupport.IsVersionControl();
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData($"AL:  Helper.IsVersionControl() = '{returnValue}'");

            return returnValue;
        }

        /// <summary>
        /// Delegates run in registration order with the same text; an exception from one stops the
        /// rest and reaches the caller.
        /// </summary>
        public void LogData(string data)
        {
            foreach (LogDelegate item in this._logDelegates)
                item(data);
        }

        /// <summary>
        /// Each one-argument Param overload uses the default variable "~".
        /// </summary>
        public bool ParamGroupExists(string paramGroupName)
        {
            return ParamGroupExists("~", paramGroupName);
        }

        public bool ParamGroupExists(string varName, string paramGroupName)
        {
            // A missing variable throws, but a missing group only returns false.
            if (!_AP_Global._ALMSystemSupport.RulesetContext.ExtraParams.ContainsKey(varName))
                throw new NullReferenceException("Default ExtraParams variable '" + varName + "' does not exist");

            Dictionary < string, Dictionary<string, string>> extraParams = this._AP_Global._ALMSystemSupport.RulesetContext.ExtraParams[varName];

            return extraParams.ContainsKey(paramGroupName);
        }

        public List<string> ParamGroupKeys(string paramGroupName)
        {
            return ParamGroupKeys("~", paramGroupName);
        }

        public List<string> ParamGroupKeys(string varName, string paramGroupName)
        {
            if (!_AP_Global._ALMSystemSupport.RulesetContext.ExtraParams.ContainsKey(varName))
                throw new NullReferenceException("Default ExtraParams variable '" + varName + "' does not exist");

            Dictionary<string, Dictionary<string, string>> extraParams = this._AP_Global._ALMSystemSupport.RulesetContext.ExtraParams[varName];

            if (extraParams.ContainsKey(paramGroupName))
            {
                Dictionary<string, string> groupContents = extraParams[paramGroupName];
                // ToList gives a new list, so changing it does not change the stored group.
                return groupContents.Keys.ToList();
            }
            else
            {
                throw new NullReferenceException("Param group does not exists : variable(" + varName + ") ParamGroup(" + paramGroupName + ")");
            }
        }

        public bool ParamValueExists(string paramGroupName, string paramKey)
        {
            return ParamValueExists("~", paramGroupName, paramKey);
        }

        public bool ParamValueExists(string varName, string paramGroupName, string paramKey)
        {
            if (!_AP_Global._ALMSystemSupport.RulesetContext.ExtraParams.ContainsKey(varName))
                throw new NullReferenceException("Default ExtraParams variable '" + varName + "' does not exist");

            Dictionary<string, Dictionary<string, string>> extraParams = this._AP_Global._ALMSystemSupport.RulesetContext.ExtraParams[varName];

            // A missing group throws here instead of returning false; only a missing key in an
            // existing group returns false.
            if (extraParams.ContainsKey(paramGroupName))
            {
                Dictionary<string, string> group = extraParams[paramGroupName];
                return group.ContainsKey(paramKey);
            }
            else
            {
                throw new NullReferenceException("Param group does not exists : variable(" + varName + ") ParamGroup(" + paramGroupName + ")");
            }
        }

        public string ParamGetValue(string paramGroupName, string paramKey)
        {
            return ParamGetValue("~", paramGroupName, paramKey);
        }

        /// <summary>
        /// For example, with ExtraParams["~"]["Colors"]["Red"] = "1", ParamGetValue("Colors",
        /// "Red") returns "1", and ParamGetValue("Colors", "Blue") throws with variable "~", group
        /// "Colors" and key "Blue" in the message.
        /// </summary>
        public string ParamGetValue(string varName, string paramGroupName, string paramKey)
        {
            if (!_AP_Global._ALMSystemSupport.RulesetContext.ExtraParams.ContainsKey(varName))
                throw new NullReferenceException("Default ExtraParams variable '" + varName + "' does not exist");

            Dictionary<string, Dictionary<string, string>> extraParams = this._AP_Global._ALMSystemSupport.RulesetContext.ExtraParams[varName];

            if (extraParams.ContainsKey(paramGroupName))
            {
                Dictionary<string, string> group = extraParams[paramGroupName];

                if (group.ContainsKey(paramKey))
                {
                    return group[paramKey];
                }
                else
                {
                    throw new NullReferenceException("Param value does not exists : variable(" + varName + ") ParamGroup(" + paramGroupName + ") ParamKey(" + paramKey + ")");
                }
            }
            else
            {
                throw new NullReferenceException("Param group does not exists : variable(" + varName + ") ParamGroup(" + paramGroupName + ")");
            }
        }

        public string ParseTokens(string value)
        {
            // Token replacement is done entirely by the ruleset context; this method only logs the
            // input and output.
            string returnValue = this._AP_Global._ALMSystemSupport.RulesetContext.ParseTokens(value);

            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.ParseTokens(\"" + value + "\") = '" + returnValue + "'");

            return returnValue;
        }

        public string ReadSiteParameter(string siteParam)
        {
            // Site parameters are read through the ALM helper's GetTDParam.
            string myReturnValue = this._AP_Global._ALMSystemSupport.AlmHelper.GetTDParam(siteParam);
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.ReadSiteParameter(\"" + siteParam + "\") = '" + myReturnValue + "'");
            return myReturnValue;
        }

        public AlmSqlRecordset RunSql(string sql)
        {
            // The SQL text is passed on as given, with no token parsing and no logging.
            IAlmHelper ALMHelper = this._AP_Global._ALMSystemSupport.AlmHelper;
            return ALMHelper.AddlAlmHelpers.RunSql(sql);
        }

        /// <summary>
        /// Local scope, like SetLocalVariable; SetGlobalVariable uses Global.
        /// </summary>
        public void SetVariable(string varName, string varValue)
        {
            this._AP_Global._ALMSystemSupport.RulesetContext.SetVariable(varName, varValue, Core.API.Enums.RulesetVarType.Local);

            // Apart from this log text, the call matches SetLocalVariable.
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.SetVariable(\"" + varName + "\", \"" + varValue + "\")");
        }

        public void SetLocalVariable(string varName, string varValue)
        {
            this._AP_Global._ALMSystemSupport.RulesetContext.SetVariable(varName, varValue, Core.API.Enums.RulesetVarType.Local);
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.SetLocalVariable(\"" + varName + "\", \"" + varValue + "\")");
        }

        public void SetGlobalVariable(string varName, string varValue)
        {
            // Only the Global scope sets this apart from SetLocalVariable.
            this._AP_Global._ALMSystemSupport.RulesetContext.SetVariable(varName, varValue, Core.API.Enums.RulesetVarType.Global);
            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.SetGlobalVariable(\"" + varName + "\", \"" + varValue + "\")");
        }

        /// <summary>
        /// Releases the lock stored under one key; ReleaseTransactionLocks below releases all of
        /// them.
        /// </summary>
        public void ReleaseTransactionLock(string key)
        {
            this._AP_Global._ALMSystemSupport.TransactionLocks.ReleaseTransactionLock(key);
        }

        public void ReleaseTransactionLocks()
        {
            this._AP_Global._ALMSystemSupport.TransactionLocks.ReleaseTransactionLocks();
        }

        public bool RunAPProc(string procName, Dictionary<string, string> parameters)
        {
            ProcExecution P = new ProcExecution();
            P.SD_ID = procName;

            // Only the values are run through ParseTokens, not the keys; the result is serialized
            // as one flat JSON object, so {"a": "x"} becomes the text {"a":"x"} once "x" is
            // parsed.
            Dictionary<string, string> jsonObject = new Dictionary<string, string>();
            foreach (KeyValuePair<string, string> item in parameters)
            {
                jsonObject.Add(item.Key, this._AP_Global._ALMSystemSupport.RulesetContext.ParseTokens(item.Value));
            }

            P.Parameters = JsonConvert.SerializeObject(jsonObject);
            // The procedure runs as the current support user, and the support object's boolean
            // result is returned.
            P.User = this._AP_Global._ALMSystemSupport.UserId;

            bool returnValue = this._AP_Global._ALMSystemSupport.RunAPProc(P);

            if (this._AP_Global._autoLog) this._AP_Global.AP_Helper.LogData("AL:  Helper.RunAPProc(\"procName\") = '" + procName + "' ... (plus Parameters)");

            return returnValue;
        }

        public object GetTDConnection()
        {
            // The raw connection object is returned only when the token parses to exactly "Y"
            // (case-sensitive); any other value throws NotSupportedException.
            if (this._AP_Global._ALMSystemSupport.RulesetContext.ParseTokens("#ExposeTDConnScript#").Equals("Y")) 
                return this._AP_Global._ALMSystemSupport.AlmHelper.otaTDConn;
            else
                throw new NotSupportedException();
        }

        public void RegisterLogDelegate(LogDelegate func)
        {
            // A delegate added twice is called twice for each message.
            this._logDelegates.Add(func);
        }

        public List<string> GetUserList()
        {
            // The result holds group names, not users: every user's groups are merged, duplicates
            // dropped and the names sorted, so users with groups [B, A] and [A] give [A, B].
            List<Data.Model.AlmUserInfo> userList = this._AP_Global._ALMSystemSupport.GetProjectUsers();
            List<string> groupNames = userList.SelectMany(x => x.Groups).Distinct().OrderBy(o => o).ToList();

            return groupNames;
        }

        #endregion Methods
    }
}

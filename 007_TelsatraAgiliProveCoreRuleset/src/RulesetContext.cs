/*
 * Holds one system's ruleset configuration: its named ruleset entities, tag lists, project
 * parameters and engine settings. It also gives rules a scoped variable store and #token#
 * expansion. The variable dictionaries, system support and post-process messages are
 * thread-static, so every context on a thread shares them, and SystemSetup must install them on
 * that thread before any variable, token or message call. Saving writes a system element holding
 * tagLists, projectParamList, context and one rulesetEntity element per entity, and DoLoadXML
 * reads those same tags back. Comparison runs GenerateDiffHash on both contexts, then DoCompare,
 * after which GetDiffType reports the result through the children.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.API.Services;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.Core.Ruleset.Verifications;
using Microsoft.CodeAnalysis.Scripting;
using log4net;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.Core.Ruleset
{
    /// <summary>
    /// Implements persistence (SaveXML/DoLoadXML) and diffing (DoCompare/GetDiffType) for the
    /// context and delegates both to the tag lists, project parameters and each registered entity.
    /// </summary>
    [AnalyzeLogging]
    public class RulesetContext : IRulesetContext, IPersist, IDiff
    {
        /// <summary>
        /// Thread-static: each thread sees its own value, which starts as null on that thread.
        /// SystemSetup sets it, and every RulesetContext instance running on the same thread then
        /// shares it.
        /// </summary>
        [ThreadStatic]
        private static ISystemSupport systemSupport = null;
        [ThreadStatic]
        private static Dictionary<string, string> transactionParameters = null;
        /// <summary>
        /// A global whose value begins with "~~SCRIPT~~" is not returned as text by GetVariable;
        /// the script stored in Scripts under the same name is run instead.
        /// </summary>
        [ThreadStatic]
        private static Dictionary<string, string> globalVariables = null;
        [ThreadStatic]
        private static Dictionary<string, string> localVariables = null;
        /// <summary>
        /// SystemSetup replaces this with a new empty list and ResetLocalVariables empties it.
        /// </summary>
        [ThreadStatic]
        private static List<PostProcessMessage> postProcessMessages = null;

	    /// <summary>
	    /// Holds "line : position" of the element DoLoadXML last read, exposed through FileLine.
	    /// </summary>
	    private string fileLine;
	    /// <summary>
	    /// Set by DoCompare and reused when DoCompare is later called with null; HasCompareObject
	    /// and GetDiffType depend on it.
	    /// </summary>
	    private RulesetContext compareObject;
        /// <summary>
        /// Entities keyed by Name; the constructor registers ContextEntity here, and saving,
        /// loading, diffing and New all walk this map.
        /// </summary>
        private Dictionary<string, IRulesetEntity> rulesetEntities = new Dictionary<string, IRulesetEntity>();
	    /// <summary>
	    /// Compiled scripts keyed by global variable name, looked up when a global value carries
	    /// the script marker.
	    /// </summary>
	    private Dictionary<string, Script<object>> _scripts = new Dictionary<string, Script<object>>();
	    private Dictionary<string, Dictionary<string, Dictionary<string, string>>> _extraParams = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
	    private string minimumEngineVersion = "";
        private string maximumEngineVersion = "";
        private int maximumBadESigAttempts = 3;
	    private string configVersion = "";
	    private string configName = "";
	    private string dTTMFormat = "";
	    private string parallelGroupPrefix = "";
        private string parallelGroupSuffix = "";
        /// <summary>
        /// One logger for the type, named after its full type name.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Registers the context entity first and creates the two fixed tag lists, Groups and
        /// Permissions. It then sets the wildcard engine-version bounds, the other default
        /// settings, and condition, consequence and verification lists loaded from the extra
        /// assemblies and plug-in manager. Thread-static state is left alone, so SystemSetup is
        /// still required.
        /// </summary>
        public RulesetContext(string systemName, List<Assembly> addlAssemblies = null, IPlugInManager plugInManager = null)
        {
            _logger.Trace($@"<constructor>RulesetContext::systemName({systemName})  addlAssemblies({addlAssemblies})  plugInManager({plugInManager})");
            PlugInManager = plugInManager;
            // DoLoadXML replaces this with the stored UID, and DoCompare requires equal UIDs. Two
            // separately constructed contexts can therefore be compared only after both load the
            // same UID.
            UID = Telsatra.AgiliProve.Core.API.Helpers.DiffHelper.NewUID();

            ContextEntity = new ContextRulesetEntity(this);
            this.AddRulesetEntity(this.ContextEntity);
            this.projectParamList = new ProjectParamList(this);

            this.TagLists = new TagLists();
            this.TagLists.AddTagList(new TagList("Groups", true, true));
            this.TagLists.AddTagList(new TagList("Permissions", true, true));

            this.SystemName = systemName;
            this.MaximumEngineVersion = "*.*.*";
            this.MinimumEngineVersion = "*.*.*";
            this.MaximumBadESigAttempts = 3;
            this.ParallelGroupPrefix = " - (";
            this.ParallelGroupSuffix = ")";
            this.DTTMFormat = "yyyy-MM-dd HH:mm:ss";

            this.ConditionUtil = new ConditionUtil();
            this.ConsequenceUtil = new ConsequenceUtil();
            this.VerificationUtil = new VerificationUtil();
            this.ConditionUtil.ResetLists(addlAssemblies, plugInManager);
            this.ConsequenceUtil.ResetLists(addlAssemblies, plugInManager);
            this.VerificationUtil.ResetLists(addlAssemblies, plugInManager);
        }

        /// <summary>
        /// When true, DoSaveEntity rewrites the namespace prefix in each entity's impl attribute
        /// before writing it.
        /// </summary>
        public bool SaveLegacy { get; set; } = false;

        public bool IsAttached { get; set; } = false;

        /// <summary>
        /// Reads the thread-static field, so it reflects the last non-null support passed to
        /// SystemSetup on the calling thread, not something owned by this instance.
        /// </summary>
        public ISystemSupport SystemSupport => systemSupport;

        public IRulesetEntity ContextEntity { get; set; }

        /// <summary>
        /// Wires each registered entity to the system support for its entity type and stores the
        /// support and both variable dictionaries for this thread. Locals and messages start over
        /// empty. It must run before any variable, token or message member on the thread.
        /// </summary>
        public void SystemSetup(ISystemSupport systemSupport, Dictionary<string, string> globalVariables, Dictionary<string, string> transactionParameters)
        {
            _logger.Trace($@"SystemSetup::systemSupport({systemSupport})  globalVariables({globalVariables})  transactionParameters({transactionParameters})");
            // A null support leaves entity wiring and the previous thread support in place, but
            // variables are still reset below.
            if (systemSupport != null)
            {
                foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
                {
                    rulesetEntity.SetSystemEntitySupport(systemSupport.GetSystemEntitySupport(rulesetEntity.RulesetEntityType));
                }

                RulesetContext.systemSupport = systemSupport;
            }

            // Both dictionaries are stored by reference, so SetVariable, RemoveVariable and
            // ResetLocalVariables change the caller's own dictionaries.
            RulesetContext.globalVariables = globalVariables;
            RulesetContext.transactionParameters = transactionParameters;
            localVariables = new Dictionary<string, string>();
            postProcessMessages = new List<PostProcessMessage>();
        }

        public IConditionUtil ConditionUtil { get; set; }
        public IConsequenceUtil ConsequenceUtil { get; set; }
        public IVerificationUtil VerificationUtil { get; set; }

        /// <summary>
        /// Dictionary.Add throws ArgumentException on a duplicate name, so each name can be
        /// registered once; DoLoadXML checks IsRulesetEntity before adding.
        /// </summary>
        public void AddRulesetEntity(IRulesetEntity rulesetEntity)
        {
            _logger.Trace($@"AddRulesetEntity::rulesetEntity({rulesetEntity})");
            rulesetEntities.Add(rulesetEntity.Name, rulesetEntity);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an unknown name; call IsRulesetEntity first when the
        /// name may be absent.
        /// </summary>
        public IRulesetEntity GetRulesetEntity(string name)
        {
            _logger.Trace($@"GetRulesetEntity::name({name})");
            return this.rulesetEntities[name];
        }

        public bool IsRulesetEntity(string name)
        {
            _logger.Trace($@"IsRulesetEntity::name({name})");
            return this.rulesetEntities.ContainsKey(name);
        }

        public IProjectParamList projectParamList { get; set; }

        public ITagLists TagLists { get; set; }

        public Dictionary<string, Script<object>> Scripts
        {
            get => _scripts;
            set => _scripts = value;
        }

        public Dictionary<string, Dictionary<string, Dictionary<string, string>>> ExtraParams
        {
            get => _extraParams;
            set => _extraParams = value;
        }

        /// <summary>
        /// Clears locals, transaction parameters and messages but keeps globals. Because the
        /// transaction dictionary is the one passed to SystemSetup, the caller's dictionary is
        /// emptied too.
        /// </summary>
        public void ResetLocalVariables()
        {
            _logger.Trace($@"ResetLocalVariables::");
            localVariables.Clear();
            transactionParameters.Clear();
            postProcessMessages.Clear();
        }

        /// <summary>
        /// Overwrites any existing value in the chosen scope; a varType outside the three handled
        /// cases changes nothing.
        /// </summary>
        public void SetVariable(string varName, string varValue, RulesetVarType varType)
        {
            _logger.Trace($@"SetVariable::varName({varName})  varValue({varValue})  varType({varType})");
            switch (varType)
            {
                case RulesetVarType.Global:
                    globalVariables[varName] = varValue;
                    break;
                case RulesetVarType.Local:
                    localVariables[varName] = varValue;
                    break;
                case RulesetVarType.Transaction:
                    transactionParameters[varName] = varValue;
                    break;
            }

        }

        /// <summary>
        /// Returns false for a varType outside the three handled cases.
        /// </summary>
        public bool VariableExists(string varName, RulesetVarType varType)
        {
            _logger.Trace($@"VariableExists::varName({varName})  varType({varType})");
            bool rV = false;
            switch (varType)
            {
                case RulesetVarType.Global:
                    rV = globalVariables.ContainsKey(varName);
                    break;
                case RulesetVarType.Local:
                    rV = localVariables.ContainsKey(varName);
                    break;
                case RulesetVarType.Transaction:
                    rV = transactionParameters.ContainsKey(varName);
                    break;
            }

            return rV;
        }

        /// <summary>
        /// Uses the same precedence as GetVariable (local, then transaction, then global) but
        /// returns a global's raw text, script marker included, and returns "" on a miss.
        /// Transaction parameters may be null here; locals and globals must already be set.
        /// </summary>
        public string GetVariableNoScriptRun(string varName)
        {
            _logger.Trace($@"GetVariableNoScriptRun::varName({varName})");
        	string varValue = "";

            if (localVariables.TryGetValue(varName, out varValue))
            {
                return varValue;
            }

            if (transactionParameters != null && transactionParameters.TryGetValue(varName, out varValue))
            {
                return varValue;
            }

            if(globalVariables.TryGetValue(varName, out varValue))
            {
                return varValue;
            }

            return "";
        }

        public string GetVariable(string varName)
        {
            _logger.Trace($@"GetVariable::varName({varName})");
            return GetVariable(varName, "");
        }

        /// <summary>
        /// Looks in locals, then transaction parameters, then globals, and returns the first hit.
        /// Only a global can trigger a script run. For example, with local X="1" and global X="2",
        /// the result is "1".
        /// </summary>
        public string GetVariable(string varName, string defaultReturn)
        {
            _logger.Trace($@"GetVariable::varName({varName})  defaultReturn({defaultReturn})");
            string varValue = defaultReturn;

            if (localVariables.TryGetValue(varName, out varValue))
            {
                return varValue;
            }

            if (transactionParameters != null && transactionParameters.TryGetValue(varName, out varValue))
            {
                return varValue;
            }

            if(globalVariables.TryGetValue(varName, out varValue))
            {
                // For global "Total" holding "~~SCRIPT~~…", Scripts["Total"] is run through the
                // system support and its result is returned. A missing Scripts entry makes the
                // indexer throw KeyNotFoundException.
                if (varValue != null && varValue.StartsWith("~~SCRIPT~~"))
                {
                    var script = this.Scripts[varName];
                    varValue = systemSupport.RunScript(script, varName);
                }

                return varValue;
            }

            return defaultReturn;
        }

        public string GetVariable(string varName, RulesetVarType varType)
        {
            _logger.Trace($@"GetVariable::varName({varName})  varType({varType})");
            return this.GetVariable(varName, varType, "");
        }

        /// <summary>
        /// Searches only the one named scope and returns defaultReturn when the name is absent
        /// there.
        /// </summary>
        public string GetVariable(string varName, RulesetVarType varType, string defaultReturn)
        {
            _logger.Trace($@"GetVariable::varName({varName})  varType({varType})  defaultReturn({defaultReturn})");
            string varValue = defaultReturn;
            switch (varType)
            {
                case RulesetVarType.Global:
                    if (globalVariables.TryGetValue(varName, out varValue))
                    {
                        if (varValue.StartsWith("~~SCRIPT~~"))
                        {
                            var script = this.Scripts[varName];
                            varValue = systemSupport.RunScript(script, varName);
                        }

                        return varValue;
                    }

                    break;
                case RulesetVarType.Local:
                    if (localVariables.TryGetValue(varName, out varValue))
                    {
                        return varValue;
                    }

                    break;
                case RulesetVarType.Transaction:
                    if (transactionParameters.TryGetValue(varName, out varValue))
                    {
                        return varValue;
                    }

                    break;
            }

            return defaultReturn;
        }

        public void RemoveVariable(string varName, RulesetVarType varType)
        {
            _logger.Trace($@"RemoveVariable::varName({varName})  varType({varType})");
            // The existence check limits removal to names present in the chosen scope.
            if (this.VariableExists(varName, varType))
            {
                switch (varType)
                {
                    case RulesetVarType.Global:
                        globalVariables.Remove(varName);
                        break;
                    case RulesetVarType.Local:
                        localVariables.Remove(varName);
                        break;
                    case RulesetVarType.Transaction:
                        transactionParameters.Remove(varName);
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a new list, so the caller may modify the scope while walking the returned names.
        /// </summary>
        public List<string> GetVariableNames(RulesetVarType varType)
        {
            _logger.Trace($@"GetVariableNames::varType({varType})");
            List<string> varNames = new List<string>();

            switch (varType) {
                case RulesetVarType.Global:
                    foreach (KeyValuePair<string, string> entry in globalVariables)
                    {
                        varNames.Add(entry.Key);
                    }
                    break;

                case RulesetVarType.Local:
                    foreach (KeyValuePair<string, string> entry in localVariables)
                    {
                        varNames.Add(entry.Key);
                    }
                    break;

                case RulesetVarType.Transaction:
                    foreach (KeyValuePair<string, string> entry in transactionParameters)
                    {
                        varNames.Add(entry.Key);
                    }
                    break;

            }

            return varNames;
        }

        /// <summary>
        /// With depth 0, tokens in origValue are replaced, but substituted values are not expanded
        /// further. With local A="x#B#" and B="y", ParseTokens("#A#") gives "x#B#", while
        /// ParseTokens("#A#", 1) gives "xy".
        /// </summary>
        public string ParseTokens(string origValue)
        {
            _logger.Trace($@"ParseTokens::origValue({origValue})");
            return this.parseTokens(origValue, 0, 0);
        }

        public string ParseTokens(string origValue, int depthAllowed)
        {
            _logger.Trace($@"ParseTokens::origValue({origValue})  depthAllowed({depthAllowed})");
            return this.parseTokens(origValue, 0, depthAllowed);
        }

        /// <summary>
        /// Replaces each #name# whose name is found in a variable scope or among the system tokens;
        /// unknown names are left as written. Substituted values are parsed at currentDepth + 1,
        /// and a value past depthAllowed is returned unexpanded.
        /// </summary>
        private string parseTokens(string origValue, int currentDepth, int depthAllowed)
        {
            _logger.Trace($@"parseTokens::origValue({origValue})  currentDepth({currentDepth})  depthAllowed({depthAllowed})");
            // A value wrapped in braces loses one pair and is returned without expansion, so
            // "{#A#}" yields "#A#". This runs before the depth check, so braces are stripped at
            // any depth.
            if (origValue.StartsWith("{") && (origValue.EndsWith("}")))
            {
                return origValue.Substring(1, origValue.Length - 2);
            }

            string tokenValue = "";

            if(currentDepth > depthAllowed) {
                return origValue;
            }

            string newValue = origValue;
            int searchStart = 0;
            // Starting pos at the length lets the loop run for non-empty input; an empty string
            // skips the loop and comes back unchanged.
            int pos = newValue.Length;

            while(pos > 0) {

                int startPos = newValue.IndexOf('#', searchStart);
                if (startPos < 0) {
                    break;
                }

                // With no closing '#', pos becomes -1, the token stays empty and the loop ends,
                // leaving the rest of the text as written.
                pos = newValue.IndexOf('#', startPos + 1);

                string token = "";
                if(pos > startPos) {
                    token = newValue.Substring(startPos + 1, pos - (startPos + 1));
                }

                if(token.Length > 0) {
                    if(localVariables.ContainsKey(token)) {
                         // Lookup precedence is local, then transaction, then global, then the
                         // built-in system tokens. A substituted value is itself expanded one
                         // level deeper. Every token in the same string is expanded at the same
                         // depth.
                         string tokenValueX = this.parseTokens(localVariables[token], currentDepth + 1, depthAllowed);
                        newValue = newValue.Substring(0, startPos) + tokenValueX + newValue.Substring(pos + 1);
                        // Moves the search just past the inserted text, so substituted text is not
                        // rescanned at this depth. For "a#x#b" with x="yy": startPos 1 and pos 3
                        // give "ayyb", and searchStart is (3-3)+2+1=3, the index of 'b'.
                        searchStart = (pos - (token.Length + 2)) + tokenValueX.Length + 1;
                    } else if(transactionParameters != null && transactionParameters.ContainsKey(token)) {
                        string tokenValueY = this.parseTokens(transactionParameters[token], currentDepth + 1, depthAllowed);
                        newValue = newValue.Substring(0, startPos) + tokenValueY + newValue.Substring(pos + 1);
                        searchStart = (pos - (token.Length + 2)) + tokenValueY.Length + 1;
                    } else if(globalVariables.ContainsKey(token)) {
                        // Goes through GetVariable so that a global holding a script marker is run
                        // before its result is expanded.
                        string tokenValueZ = this.parseTokens(GetVariable(token, RulesetVarType.Global, ""), currentDepth + 1, depthAllowed);
                        newValue = newValue.Substring(0, startPos) + tokenValueZ + newValue.Substring(pos + 1);
                        searchStart = (pos - (token.Length + 2)) + tokenValueZ.Length + 1;
                    } else if (this.SystemToken(token, out tokenValue)) {
                        newValue = newValue.Substring(0, startPos) + tokenValue + newValue.Substring(pos + 1);
                        searchStart = (pos - (token.Length + 2)) + tokenValue.Length + 1;
                    } else {
                        // An unknown name resumes the search at its closing '#', which then opens
                        // the next candidate. In "a#b#c#" with b unknown, the next token tested is
                        // "c".
                        searchStart = pos;
                    }
                } else {
                    // An empty token ("##") likewise resumes at the second '#', so "##x#" goes on
                    // to test "x".
                    searchStart = pos;
                }
            }

            return newValue;
        }

        /// <summary>
        /// Resolves the built-in tokens. DTTM formats the current time with DTTMFormat, and the
        /// user tokens come from the thread's system support. Unknown names return false with an
        /// empty value.
        /// </summary>
        private bool SystemToken(string token, out string tokenValue)
        {
            _logger.Trace($@"SystemToken::token({token})");
            bool found = true;
            switch(token) {
                case "DTTM":
                    tokenValue = systemSupport.GetDTTM(this.DTTMFormat);
                    break;
                case "UserFullName":
                    tokenValue = systemSupport.UserFullName;
                    break;
                case "UserId":
                    tokenValue = systemSupport.UserId;
                    break;
                case "CRLF":
                    tokenValue = "\r\n";
                    break;
                default:
                    tokenValue = "";
                    found = false;
                    break;
            }
            return found;
        }

        /// <summary>
        /// Copies every transaction parameter into the given dictionary, overwriting equal keys. It
        /// returns that same instance, or a new one when null is passed.
        /// </summary>
        public Dictionary<string, string> PullTransactionVariables(Dictionary<string, string> parameters = null)
        {
            _logger.Trace($@"PullTransactionVariables::parameters({parameters})");
            if (parameters == null)
            {
                parameters = new Dictionary<string, string>();
            }

            foreach (string name in RulesetContext.transactionParameters.Keys)
            {
                parameters[name] = RulesetContext.transactionParameters[name];
            }

            return parameters;
        }

        public void AddPostProcessingMessage(PostProcessMessage msg)
        {
            _logger.Trace($@"AddPostProcessingMessage::msg({msg})");
            postProcessMessages.Add(msg);
        }

        public int GetPostProcessingMessageCount()
        {
            _logger.Trace($@"GetPostProcessingMessageCount::");
            return postProcessMessages.Count;
        }

        public List<PostProcessMessage> GetPostProcessingMessages()
        {
            _logger.Trace($@"GetPostProcessingMessages::");
            // Returns the live thread-static list, so later adds and clears show through it; after
            // SystemSetup installs a new list, an earlier reference no longer receives messages.
            return postProcessMessages;
        }

        public string MinimumEngineVersion
        {
            get => minimumEngineVersion;
            set => minimumEngineVersion = value;
        }

        public string MaximumEngineVersion
        {
            get => maximumEngineVersion;
            set => maximumEngineVersion = value;
        }

        /// <summary>
        /// Defaults to 3 from the field, the constructor and the load fallback alike.
        /// </summary>
        public int MaximumBadESigAttempts
        {
            get => maximumBadESigAttempts;
            set => maximumBadESigAttempts = value;
        }

        public string ConfigVersion
        {
            get => configVersion;
            set => configVersion = value;
        }

        public string ConfigName
        {
            get => configName;
            set => configName = value;
        }

        public string DTTMFormat
        {
            get => dTTMFormat;
            set => dTTMFormat = value;
        }

        public string ParallelGroupPrefix
        {
            get => parallelGroupPrefix;
            set => parallelGroupPrefix = value;
        }

        public string ParallelGroupSuffix
        {
            get => parallelGroupSuffix;
            set => parallelGroupSuffix = value;
        }

        public string PublishDate { get; set; }

        public string QCScriptVersion { get; set; }

        public string SystemName { get; }

        /// <summary>
        /// Serializes the whole context with UIDs included into tab-indented XML with CRLF line
        /// ends, then returns the uppercased hash of that text. Any change to the writer settings
        /// or to the save order changes the hash.
        /// </summary>
        [ExcludeFromCodeCoverage] 
        public string GetCustomHash()
        {
            _logger.Trace($@"GetCustomHash::");
            StringBuilder strBuilder = new StringBuilder();
            XmlWriterSettings ws = new XmlWriterSettings();
            ws.Indent = true;
            ws.IndentChars = "\t";
            ws.NewLineChars = "\r\n";

            XmlWriter writer = XmlWriter.Create(strBuilder, ws);
            SaveXML(writer, false);
            writer.Close();

            return Telsatra.AgiliProve.Core.API.Cryptography.ComputeHash(strBuilder.ToString()).ToUpper();
        }

        public string PlugInLocation { get; }

        public IPlugInManager PlugInManager { get; set; }

        /// <summary>
        /// Yields null when no plug-in manager was given.
        /// </summary>
        public Stream GetPlugInContentStream(string fileName) => PlugInManager?.GetEmbeddedFileContentStream(fileName);

        /// <summary>
        /// Rejects a document whose root systemName differs from this context's SystemName, then
        /// takes the root's name and version before loading children. It returns true whenever it
        /// returns.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public bool LoadXMLDoc(bool ignorePlugInVersions, XDocument xDocument)
        {
            _logger.Trace($@"LoadXMLDoc::ignorePlugInVersions({ignorePlugInVersions})  xDocument({xDocument})");
            XElement passEl = xDocument.Root;

            string systemName = passEl.GetAttributeString("systemName");
            if (!systemName.Equals(this.SystemName))
            {
                throw new ArgumentException("Can't load systemName [" + systemName + "] ruleset in the context of type [" + this.SystemName + "]");
            }

            this.ConfigVersion = passEl.GetAttributeString("version");
            this.ConfigName = passEl.GetAttributeString("name");

            this.DoLoadXML(passEl);

            return true;
        }

        [ExcludeFromCodeCoverage]
        public void SaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($@"SaveXML::writer({writer})  excludeUID({excludeUID})");
            writer.WriteStartElement("system");
            writer.WriteAttributeString("name", this.ConfigName);
            writer.WriteAttributeString("version", this.ConfigVersion);
            writer.WriteAttributeString("systemName", this.SystemName);
            this.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();
        }

        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace($@"DoLoadXML::passEl({passEl})");
            // LineNumber and LinePosition are 0 unless the document was loaded with line
            // information.
            IXmlLineInfo lineInfo = passEl;
            this.fileLine = string.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            foreach (XElement childEl in passEl.Elements())
            {
                string tagName = childEl.Name.LocalName;
                switch (tagName)
                {
                    case "tagLists":
                        this.TagLists.DoLoadXML(childEl);
                        break;

                    case "projectParamList":
                        this.projectParamList.DoLoadXML(childEl);
                        break;

                    case "context":
                        // The UID read last, from the root element two steps below, is the one
                        // kept.
                        this.UID = DiffHelper.GetUIDFromXml(childEl, this);
                        this.ParallelGroupPrefix = childEl.GetAttributeString("parallelGroupPrefix");
                        this.ParallelGroupSuffix = childEl.GetAttributeString("parallelGroupSuffix");
                        this.DTTMFormat = childEl.GetAttributeString("dttmFormat");
                        this.MinimumEngineVersion = childEl.GetAttributeString("minimumEngineVersion");
                        this.MaximumEngineVersion = childEl.GetAttributeString("maximumEngineVersion");
                        int maxBadESigAttempts;
                        // A missing or non-integer attribute falls back to 3.
                        if (!int.TryParse(childEl.GetAttributeString("maximumBadESigAttempts"), out maxBadESigAttempts))
                        {
                            maxBadESigAttempts = 3;
                        }
                        this.MaximumBadESigAttempts = maxBadESigAttempts;
                        this.UID = DiffHelper.GetUIDFromXml(passEl, this);
                        this.ContextEntity.DoLoadXML(childEl);
                        break;

                    case "rulesetEntity":
                        string name = childEl.GetAttributeString("name");

                        IRulesetEntity rulesetEntity = null;

                        // An entity already registered under this name, such as the context
                        // entity, is reused so that existing references stay valid.
                        rulesetEntity = this.IsRulesetEntity(name) ? this.GetRulesetEntity(name) : null;
                    
                        if (rulesetEntity == null)
                        {
                            if (name.Equals("CONTEXT_RULESET_ENTITY"))
                            {
                                rulesetEntity = new ContextRulesetEntity(this);
                            } 
                            else
                            {
                                string systemAssembly = SystemListService.GetSystemAssembly(this.SystemName);
                                // The impl attribute names the type, and the system's assembly
                                // name completes it. Type.GetType returns null for an unresolved
                                // name, which makes CreateInstance throw; the new entity receives
                                // this context.
                                rulesetEntity = (IRulesetEntity)Activator.CreateInstance(Type.GetType(childEl.GetAttributeString("impl") + ", " + systemAssembly), new object[] { this });
                            }
                            this.AddRulesetEntity(rulesetEntity);
                        }

                        // Clearing before loading makes a reload replace the entity's content
                        // rather than add to it.
                        rulesetEntity.Clear();
                        rulesetEntity.DoLoadXML(childEl);
                        break;
                    // Plug-in elements are accepted and skipped.
                    case "PlugIns":
                        break;
                }
            }
        }

        public string FileLine
        {
            get => fileLine;
            private set => fileLine = value;
        }

        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($@"DoSaveXML::writer({writer})  excludeUID({excludeUID})");
            this.DoSaveContext(writer, excludeUID);

            foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values.OrderBy(m => m.Name))
            {
                this.DoSaveEntity(writer, rulesetEntity, excludeUID);
            }
        }

        [ExcludeFromCodeCoverage]
        public void DoSaveContext(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($@"DoSaveContext::writer({writer})  excludeUID({excludeUID})");
            this.TagLists.DoSaveXML(writer, excludeUID);

            this.projectParamList.DoSaveXML(writer, excludeUID);

            writer.WriteStartElement("context");
            writer.WriteAttributeString("parallelGroupPrefix", this.ParallelGroupPrefix);
            writer.WriteAttributeString("parallelGroupSuffix", this.ParallelGroupSuffix);
            writer.WriteAttributeString("dttmFormat", this.DTTMFormat);
            writer.WriteAttributeString("minimumEngineVersion", this.MinimumEngineVersion);
            writer.WriteAttributeString("maximumEngineVersion", this.MaximumEngineVersion);
            writer.WriteAttributeString("maximumBadESigAttempts", this.MaximumBadESigAttempts.ToString());
            writer.WriteAttributeString("uid", this.UID);
            writer.WriteEndElement();
        }

        [ExcludeFromCodeCoverage]
        public void DoSaveEntity(XmlWriter writer, IRulesetEntity rulesetEntity, bool excludeUID)
        {
            _logger.Trace($@"DoSaveEntity::writer({writer})  rulesetEntity({rulesetEntity})  excludeUID({excludeUID})");
            writer.WriteStartElement("rulesetEntity");
            writer.WriteAttributeString("name", rulesetEntity.Name);

            // The class name has moved, so this is how we compensate.
            var fullName = rulesetEntity.GetType().ToString();
            // string.Replace rewrites every occurrence of the prefix in the type name, not only
            // the leading one.
            if (SaveLegacy && fullName.StartsWith("Telsatra."))
            {
                fullName = fullName.Replace("Telsatra.", "BravoTia.");
            }
            writer.WriteAttributeString("impl", fullName);

            rulesetEntity.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Compares this context with another RulesetContext of the same UID and records the result
        /// in IsDiff on this side and, when hashes differ, on the other side too. A null argument
        /// reuses the previous compare object or, without one, marks this context as different.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace($@"DoCompare::passedCompare({passedCompare})  recursive({recursive})");
            if (passedCompare == null)
            {
                if (this.compareObject != null)
                {
                    passedCompare = this.compareObject;
                }
                else
                {
                    this.IsDiff = true;
                    return;
                }
            }

            if (passedCompare is RulesetContext)
            {
                this.IsDiff = true;

                RulesetContext compareToCtx = (RulesetContext)passedCompare;
                this.compareObject = compareToCtx;

                if (!compareToCtx.UID.Equals(this.UID))
                {
                    throw new CantCompareRulesetsException("UID's of RulesetContext's don't match");
                }

                // Both contexts need GenerateDiffHash to have run first, since the hashes are read
                // here; they cover only the scalar settings.
                if (!compareToCtx.DiffHash.Equals(this.DiffHash))
                {
                    this.IsDiff = true;
                    compareToCtx.IsDiff = true;
                }
                else
                {
                    this.IsDiff = false;
                }

                // Only entities of this context are visited; GetRulesetEntity throws if the other
                // context lacks one of them.
                if (recursive)
                {
                    this.TagLists.DoCompare(compareToCtx.TagLists, recursive);
                    this.projectParamList.DoCompare(compareToCtx.projectParamList, recursive);
                    foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
                    {
                        IRulesetEntity cmpRulesetEntity = compareToCtx.GetRulesetEntity(rulesetEntity.Name);
                        rulesetEntity.DoCompare(cmpRulesetEntity, recursive);
                    }
                }
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare RulesetContext to non-RulesetContext");
            }
        }

        public string UID { get; private set; }

        public string DiffHash { get; private set; }

        /// <summary>
        /// Hashes the scalar settings concatenated in a fixed order. UID, PublishDate,
        /// QCScriptVersion and the entity set are not included. When recursive, the children
        /// compute their own hashes.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace($@"GenerateDiffHash::recursive({recursive})");
            StringBuilder sb = new StringBuilder();

            sb.Append(this.ConfigName);
            sb.Append(this.ConfigVersion);
            sb.Append(this.SystemName);
            sb.Append(this.ParallelGroupPrefix);
            sb.Append(this.ParallelGroupSuffix);
            sb.Append(this.DTTMFormat);
            sb.Append(this.MinimumEngineVersion);
            sb.Append(this.MaximumEngineVersion);
            // The integer is appended as decimal text.
            sb.Append(this.MaximumBadESigAttempts);

            this.DiffHash = Telsatra.AgiliProve.Core.API.Helpers.DiffHelper.InitHash(sb);

            if (recursive)
            {
                this.TagLists.GenerateDiffHash(recursive);
                this.projectParamList.GenerateDiffHash(recursive);

                foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
                {
                    rulesetEntity.GenerateDiffHash(recursive);
                }
            }
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns DIFFERENT when this level differs or no comparison has been made. Otherwise it
        /// returns CHILD_DIFF at the first non-SAME child (tag lists, project parameters, then
        /// entities), else SAME.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace($@"GetDiffType::");
            if (this.IsDiff || !this.HasCompareObject())
            {
                return API.Enums.DiffType.DIFFERENT;
            }

            if (this.TagLists.GetDiffType() != API.Enums.DiffType.SAME)
            {
                return API.Enums.DiffType.CHILD_DIFF;
            }

            if (this.projectParamList.GetDiffType() != API.Enums.DiffType.SAME)
            {
                return API.Enums.DiffType.CHILD_DIFF;
            }

            foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
            {
                if (rulesetEntity.GetDiffType() != API.Enums.DiffType.SAME)
                {
                    return API.Enums.DiffType.CHILD_DIFF;
                }
            }

            return API.Enums.DiffType.SAME;
        }

        public virtual IDiff CompareObject
        {
            get => this.compareObject;
        }

        public bool HasCompareObject()
        {
            _logger.Trace($@"HasCompareObject::");
            return this.compareObject != null;
        }

        /// <summary>
        /// Drops the compare object here and in every child, so a later DoCompare(null) marks this
        /// context as different instead of reusing the old target.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace($@"ClearCompareObject::");
            this.compareObject = null;
            this.TagLists.ClearCompareObject();
            this.projectParamList.ClearCompareObject();
            foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
            {
                rulesetEntity.ClearCompareObject();
            }
        }

        /// <summary>
        /// Empties every registered entity but keeps them registered and leaves the context
        /// settings unchanged.
        /// </summary>
        public void New()
        {
            _logger.Trace($@"New::");
            foreach (IRulesetEntity rulesetEntity in this.rulesetEntities.Values)
            {
                rulesetEntity.Clear();
            }
        }
    }
}

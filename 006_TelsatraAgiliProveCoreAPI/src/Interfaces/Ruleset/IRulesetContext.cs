/*
 * Central object of a ruleset. It owns the entities, the condition, consequence and verification
 * helpers, project parameters, tag lists, the plug-in manager and the scripts. Variables are
 * stored by name together with a RulesetVarType. SystemSetup takes the host support along with the
 * global-variable and transaction-parameter dictionaries. Token parsing, post-processing messages,
 * engine version bounds and XML load and save of the whole context or of single entities also go
 * through this object.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Interfaces.Util;
using Microsoft.CodeAnalysis.Scripting;
using System.Xml.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Models;


namespace Telsatra.AgiliProve.Core.API.Interfaces.Ruleset
{
    public interface IRulesetContext : IPersist, IDiff
    {
        bool SaveLegacy { get; set; }
        IRulesetEntity ContextEntity { get; set; }
        ISystemSupport SystemSupport { get; }
        bool IsAttached { get; set; }
        void SystemSetup(ISystemSupport systemSupport, Dictionary<string, string> globalVariables, Dictionary<string, string> transactionParameters);
        IConditionUtil ConditionUtil { get; set; }
        IConsequenceUtil ConsequenceUtil { get; set; }
        IVerificationUtil VerificationUtil { get; set; } 
        void AddRulesetEntity(IRulesetEntity rulesetEntity);
        IRulesetEntity GetRulesetEntity(string name);
        bool IsRulesetEntity(string name);
        IProjectParamList projectParamList { get; set; }
        ITagLists TagLists { get; set; }
        void ResetLocalVariables();
        /// <summary>
        /// Each variable is addressed by both its name and its RulesetVarType, so the same name can
        /// be used under different types.
        /// </summary>
        void SetVariable(string varName, string varValue, RulesetVarType varType);
        bool VariableExists(string varName, RulesetVarType varType);
        /// <summary>
        /// The four GetVariable overloads differ in whether they take a RulesetVarType filter and
        /// whether they take a defaultReturn value.
        /// </summary>
        string GetVariable(string varName);
        string GetVariable(string varName, string defaultReturn );
        string GetVariable(string varName, RulesetVarType varType);
        string GetVariable(string varName, RulesetVarType varType, string defaultReturn);
        string GetVariableNoScriptRun(string varName);
        void RemoveVariable(string varName, RulesetVarType varType);
        List<string> GetVariableNames(RulesetVarType varType);
        /// <summary>
        /// parameters defaults to null, so callers may omit it; the result is a string-to-string
        /// dictionary.
        /// </summary>
        Dictionary<string, string> PullTransactionVariables(Dictionary<string, string> parameters = null);
        string ParseTokens(string origValue);
        /// <summary>
        /// depthAllowed is a caller-given limit for token parsing; the one-argument overload takes
        /// no such limit.
        /// </summary>
        string ParseTokens(string origValue, int depthAllowed);
        /// <summary>
        /// Script&lt;object&gt; is the Microsoft.CodeAnalysis.Scripting type; entries are keyed by
        /// string.
        /// </summary>
        Dictionary<string, Script<object>> Scripts { get; set; }
        /// <summary>
        /// Three nested levels of string keys, ending in string values.
        /// </summary>
        Dictionary<string, Dictionary<string, Dictionary<string, string>>> ExtraParams { get; set; }
        void AddPostProcessingMessage(PostProcessMessage msg);
        int GetPostProcessingMessageCount();
        List<PostProcessMessage> GetPostProcessingMessages();
        string MinimumEngineVersion { get; set; }
        string MaximumEngineVersion { get; set; }
        int MaximumBadESigAttempts { get; set; }
        string ParallelGroupPrefix { get; set; }
        string ParallelGroupSuffix { get; set; }
        string DTTMFormat { get; set; }
        Stream GetPlugInContentStream(string fileName);
        string ConfigVersion { get; set; }
        string ConfigName { get; set; }
        string PublishDate { get; set; }
        string QCScriptVersion { get; set; }
        string SystemName { get; }
        string GetCustomHash();
        IPlugInManager PlugInManager { get; set; }
        /// <summary>
        /// Loads from a parsed XDocument, unlike the XmlElement-based doLoadXML members elsewhere.
        /// ignorePlugInVersions is passed in by the caller, and the bool result reports the
        /// outcome.
        /// </summary>
        bool LoadXMLDoc(bool ignorePlugInVersions, XDocument xmlDocument);
        /// <summary>
        /// SaveXML, DoSaveContext and DoSaveEntity all write to an XmlWriter and take the same
        /// excludeUID flag as the plug-in and manager save methods.
        /// </summary>
        void SaveXML(XmlWriter writer, bool excludeUID);
        void DoSaveContext(XmlWriter writer, bool excludeUID);
        void DoSaveEntity(XmlWriter writer, IRulesetEntity rulesetEntity, bool excludeUID);
    }
}

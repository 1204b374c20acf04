/*
 * Base class for ruleset entities. It holds an entity's executable supports (keyed by name), field
 * mapping, state names, state machines and actions, and gives field values, signatures and token
 * expansion through the abstract SystemEntitySupport. Field names are translated through
 * FieldMapping before the system support reads or writes them. InitAbstract must run before most
 * members, because it creates the field mapping and the state machine list. XML load and save,
 * diff hashing, comparison and diff-type reporting all walk the same four child groups in the same
 * order: executable supports, field mapping, state machines, then actions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Xml;
using System.Xml.Linq;
using System.Text;

using Telsatra.Analyzer.Log;

using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Models;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Helpers;

[assembly: AnalyzeLogging(true)]

namespace Telsatra.AgiliProve.Core.Ruleset
{
    [AnalyzeLogging]
    public abstract class AbstractRulesetEntity : IRulesetEntity, IPersist, IDiff, ISimpleDocumentation
    {
        public abstract string Name
        {
            get;
        }
 
        public abstract string Label
        {
            get;
        }

        public abstract ISystemEntitySupport SystemEntitySupport
        {
            get;
        }

        public abstract void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport);

        public abstract string RulesetEntityType
        {
            get;
        }

        public abstract Boolean ExecuteAction(String actionName);

        public abstract void DoCompare(Object passedCompare, Boolean recursive);

        public abstract Boolean IsDiff
        {
            get;
        }

        public abstract IDiff CompareObject
        {
            get;
        }

        public abstract Boolean HasCompareObject();


        /// <summary>
        /// Leaves FieldMapping, the state machine list and the UID unset; a subclass must call
        /// InitAbstract before using them.
        /// </summary>
        protected AbstractRulesetEntity()
        {
        }

        /// <summary>
        /// Must be called once per instance before the entity is used. It creates a new field
        /// mapping and a state machine list that holds only a machine named "Master", and it gives
        /// the entity a new UID. Loading XML later replaces the UID and can replace the machines.
        /// </summary>
        protected virtual void InitAbstract(IRulesetContext rulesetContext)
        {
            _logger.Trace("InitAbstract::rulesetContext(" + rulesetContext.LogParam() + ")");
            this.rulesetContext = rulesetContext;
            this.FieldMapping = new FieldMapping(this);
            this.stateMachines = new List<IStateMachine>();
            this.stateMachines.Add(new StateMachine(this) { Name = "Master" });
            this.uid = DiffHelper.NewUID();
        }

        /// <summary>
        /// Empties each executable support but keeps it registered under its name. It removes every
        /// state name and every state machine, including "Master". The field mapping and actions
        /// are left as they are.
        /// </summary>
        public void Clear()
        {
            _logger.Trace("Clear::");
            foreach (IExecutableSupport exsupp in this.executableSupports.Values)
                exsupp.Clear();
            this.stateList.Clear();
            this.stateMachines.Clear();
        }

        public IRulesetContext RulesetContext
        {
            get
            {
                return this.rulesetContext;
            }
            set
            {
                this.rulesetContext = value;
            }
        }

        /// <summary>
        /// Keyed by the support's Name. Dictionary.Add throws ArgumentException if a support with
        /// that name is already registered.
        /// </summary>
        public void AddExecutableSupport(IExecutableSupport obj)
        {
            _logger.Trace("AddExecutableSupport::obj(" + obj.LogParam() + ")");
            this.executableSupports.Add(obj.Name, obj);
        }

        /// <summary>
        /// The dictionary indexer throws KeyNotFoundException for an unknown name. DoLoadXML relies
        /// on this exception to decide when to create a new support.
        /// </summary>
        public IExecutableSupport GetExecutableSupport(string name)
        {
            _logger.Trace("GetExecutableSupport::name(" + name.LogParam() + ")");
            IExecutableSupport res = this.executableSupports[name];
            return res;
        }

        public List<String> GetExecutableSupportNames()
        {
            _logger.Trace("GetExecutableSupportNames::");
            return this.executableSupports.Keys.ToList();
        }

        public void AddStateMachine(String name, IStateMachine obj)
        {
            _logger.Trace("AddStateMachine::name(" + name.LogParam() + ")  obj(" + obj.LogParam() + ")");
            // Machines are kept in a list in order of addition, so a lookup by name returns the
            // earliest machine with that name.
            this.stateMachines.Add(obj);
        }

        public IStateMachine GetStateMachine(String stateMachineName)
        {
            _logger.Trace("GetStateMachine::stateMachineName(" + stateMachineName.LogParam() + ")");
            // Returns null when no machine has the name; the comparison is case-sensitive.
            return this.stateMachines.FirstOrDefault(m => m.Name.Equals(stateMachineName));
        }

        public List<String> GetStateMachineNames()
        {
            _logger.Trace("GetStateMachineNames::");
            List<String> names = new List<string>();
            foreach (IStateMachine sm in this.stateMachines)
                names.Add(sm.Name);
            return names;
        }

        /// <summary>
        /// Finds the first machine with the given name and returns null if there is none. Otherwise
        /// it reads that machine's StatusField through the field mapping to get the current state.
        /// The machine then lists the transitions possible from that state.
        /// </summary>
        public List<String> GetAvailableTransitions(String stateMachineName)
        {
            _logger.Trace("GetAvailableTransitions::stateMachineName(" + stateMachineName.LogParam() + ")");
            IStateMachine sm = null;
            foreach( IStateMachine m in stateMachines)
            {
                if( m.Name.Equals(stateMachineName))
                {
                    sm = m;
                    break;
                }
            }
            if (sm == null)
                return null;
            String stateValue = GetFieldValue(sm.StatusField);
            return sm.GetAvailableTransitions(stateValue);
        }

        /// <summary>
        /// Returns the internal list itself, not a copy, so callers' changes alter the entity's
        /// state list.
        /// </summary>
        public List<String> GetStateList()
        {
            _logger.Trace("GetStateList::");
            return this.stateList;
        }

        /// <summary>
        /// Listeners are told before the list changes, so during the callback they still see the
        /// old name in the list. The renamed state is removed at its first occurrence and appended
        /// at the end, so its position is not kept. If the old name is missing, the new name is
        /// still added. Equal names do nothing.
        /// </summary>
        public void RenameState(String origStateName, String newStateName)
        {
            _logger.Trace("RenameState::origStateName(" + origStateName.LogParam() + ")  newStateName(" + newStateName.LogParam() + ")");
            if (origStateName.Equals(newStateName) == false)
            {
                foreach(IStateNameListener listener in this._StateListeners)
                {
                    listener.stateRename(origStateName, newStateName);
                }
                this.stateList.Remove(origStateName);
                this.stateList.Add(newStateName);
            }
        }

        /// <summary>
        /// Listeners are notified even when the state is not in the list; List.Remove then removes
        /// nothing.
        /// </summary>
        public void RemoveState(string stateName)
        {
            _logger.Trace("RemoveState::stateName(" + stateName.LogParam() + ")");
            foreach (IStateNameListener listener in this._StateListeners)
            {
                listener.stateRemove(stateName);
            }
            this.stateList.Remove(stateName);
        }

        public void AddStateNameListener(IStateNameListener obj)
        {
            _logger.Trace("AddStateNameListener::obj(" + obj.LogParam() + ")");
            this._StateListeners.Add(obj);
        }

        public void RemoveStateNameListener(IStateNameListener obj)
        {
            _logger.Trace("RemoveStateNameListener::obj(" + obj.LogParam() + ")");
            this._StateListeners.Remove(obj);
        }

        public IAction GetActionByName(String actionName)
        {
            _logger.Trace("GetActionByName::actionName(" + actionName.LogParam() + ")");
            // Enumerable.First throws InvalidOperationException when no action has the name,
            // unlike GetStateMachine, which returns null.
            return this.ActionList.First(o => o.Name.Equals(actionName));
        }

        public List<IAction> ActionList
        {
            get;
        } = new List<IAction>();

        public IFieldMapping FieldMapping { get; set; }

        /// <summary>
        /// The name is a mapped name. For example, a map name is turned by FieldMapping into the
        /// system's field name, and SystemEntitySupport reads that field, so both must be set.
        /// </summary>
        public String GetFieldValue(String name)
        {
            _logger.Trace("GetFieldValue::name(" + name.LogParam() + ")");
            return this.SystemEntitySupport.GetFieldValue(this.FieldMapping.GetFieldName(name));
        }

        public String GetFieldName(String mapName)
        {
            _logger.Trace("GetFieldName::mapName(" + mapName.LogParam() + ")");
            return this.FieldMapping.GetFieldName(mapName);
        }

        public void SetFieldValue(String name, String value)
        {
            _logger.Trace("SetFieldValue::name(" + name.LogParam() + ")  value(" + value.LogParam() + ")");
            this.SystemEntitySupport.SetFieldValue(this.FieldMapping.GetFieldName(name), value);
        }

        public void AddFieldMappingsListener(IFieldMappingsListener obj)
        {
            _logger.Trace("AddFieldMappingsListener::obj(" + obj.LogParam() + ")");
            this.FieldMapping.AddFieldMappingsListener(obj);
        }

        public void RemoveFieldMappingsListener(IFieldMappingsListener obj)
        {
            _logger.Trace("RemoveFieldMappingsListener::obj(" + obj.LogParam() + ")");
            this.FieldMapping.RemoveFieldMappingsListener(obj);
        }

        public List<String> GetFieldMappingList()
        {
            _logger.Trace("GetFieldMappingList::");
            // A new list of the mapped names, so changing it does not change the mapping.
            return new List<string>(this.FieldMapping.Mappings.Keys);
        }

        public List<ISignatureSimple> PerformSignature(String meaning)
        {
            _logger.Trace("PerformSignature::meaning(" + meaning.LogParam() + ")");
            return this.SystemEntitySupport.DoSignature(meaning);
        }

        public List<ISignatureSimple> DeactivateSignatures(String ignoreMeaning)
        {
            _logger.Trace("DeactivateSignatures::ignoreMeaning(" + ignoreMeaning.LogParam() + ")");
            return this.SystemEntitySupport.DeactivateSignatures(ignoreMeaning);
        }

        public Boolean UserHasSignature(String signingUser, Boolean active, String ignoreMeaning)
        {
            _logger.Trace("UserHasSignature::signingUser(" + signingUser.LogParam() + ")  active(" + active.LogParam() + ")  ignoreMeaning(" + ignoreMeaning.LogParam() + ")");
            return SystemEntitySupport.HasSignature(signingUser, active, ignoreMeaning);
        }

        public Boolean VerifySignature(Boolean lastSigOnly, String excludeMeanings)
        {
            _logger.Trace("VerifySignature::lastSigOnly(" + lastSigOnly.LogParam() + ")  excludeMeanings(" + excludeMeanings.LogParam() + ")");
            return SystemEntitySupport.VerifyEntitySignature(lastSigOnly, excludeMeanings);
        }

        /// <summary>
        /// Replaces each [[name]] marker with the value of mapped field name. The scan starts at
        /// startPos and ends when no "[[" remains or no closing "]]" follows one; in that case
        /// endPos is -1, which ends the loop.
        /// </summary>
        public String ParseTokens(String origValue)
        {
            _logger.Trace("ParseTokens::origValue(" + origValue.LogParam() + ")");
            String retval = origValue;
            if (retval.Contains("[["))
            {
                Int32 startPos = 0;
                Int32 endPos = retval.Length;
                while (endPos > 0)
                {
                    Int32 tokStart = retval.IndexOf("[[", startPos);
                    if (tokStart < 0)
                        break;
                    endPos = retval.IndexOf("]]", tokStart + 2);
                    String tok = "";
                    // An empty marker "[[]]" gives an empty token. It is left in place, and the
                    // scan moves on to the "]]" position.
                    if( endPos > (tokStart + 2))
                        tok = retval.Substring(tokStart + 2, endPos - (tokStart + 2));

                    if (tok.Length > 0)
                    {
                        String val = GetFieldValue(tok);
                        retval = retval.Substring(0, tokStart) + val + retval.Substring(endPos + 2);
                        // Resumes the scan right after the inserted value, so brackets inside a
                        // value are not expanded again. Example: "A [[x]] B" with x = "42" gives
                        // tokStart 2 and endPos 5, so tok is "x" and the result is "A 42 B". Then
                        // startPos = 5 - (1 + 2) + 2 = 4, the index just past "42".
                        startPos = endPos - (tok.Length + 2) + val.Length;
                    }
                    else
                    {
                        startPos = endPos;
                    }
                }
            }
            // The ruleset context first substitutes its own tokens in origValue. Any [[name]]
            // markers it leaves are then resolved against this entity's fields by the same scan as
            // above.
            retval = RulesetContext.ParseTokens(origValue);
            if (retval.Contains("[["))
            {
                Int32 startPos = 0;
                Int32 endPos = retval.Length;
                while (endPos > 0)
                {
                    Int32 tokStart = retval.IndexOf("[[", startPos);
                    if (tokStart < 0)
                        break;
                    endPos = retval.IndexOf("]]", tokStart + 2);
                    String tok = "";
                    if (endPos > (tokStart + 2))
                        tok = retval.Substring(tokStart + 2, endPos - (tokStart + 2));

                    if (tok.Length > 0)
                    {
                        String val = GetFieldValue(tok);
                        retval = retval.Substring(0, tokStart) + val + retval.Substring(endPos + 2);
                        startPos = endPos - (tok.Length + 2) + val.Length;
                    }
                    else
                    {
                        startPos = endPos;
                    }
                }
            }
            return retval;
        }

        /// <summary>
        /// Only the known child element names are handled; any other element is ignored. State
        /// names and actions are appended to what the entity already holds. The state machine list
        /// is emptied first, which also drops "Master", and supports with a matching name are
        /// reused but cleared.
        /// </summary>
        public virtual void DoLoadXML(XElement xmlElement)
        {
            _logger.Trace("DoLoadXML::xmlElement(" + xmlElement.LogParam() + ")");
            uid = DiffHelper.GetUIDFromXml(xmlElement, this);
            // The line and position are 0 when the XML was loaded without line information.
            IXmlLineInfo li = xmlElement;
            this.FileLine = $"{li.LineNumber} : {li.LinePosition}";
            foreach (XElement el in xmlElement.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "executableSupport":
                        String name = el.GetAttributeString("name");
                        IExecutableSupport sup = null;
                        // A missing name makes the dictionary lookup throw, and that exception is
                        // swallowed so the support is created and registered here.
                        try
                        {
                            sup = GetExecutableSupport(name);
                        }
                        catch { }
                        if (sup == null)
                        {
                            sup = new ExecutableSupport(name, this);
                            AddExecutableSupport(sup);
                        }
                        sup.Clear();
                        sup.DoLoadXML(el);
                        break;
                    case "fieldMapping":
                        this.FieldMapping.DoLoadXML(el);
                        break;
                    case "stateList":
                        DoLoadXML_stateList(el);
                        break;
                    case "stateMachines":
                        this.stateMachines.Clear();
                        PersistHelper.LoadStateMachines(el, stateMachines, this);
                        break;
                    case "actions":
                        PersistHelper.LoadActions(el, ActionList, this);
                        break;
                }
            }
        }

        public string FileLine
        {
            get
            {
                return fileLine;
            }

            private set
            {
                fileLine = value;
            }
        }

        [ExcludeFromCodeCoverage] 
        protected void DoLoadXML_stateList(XElement el)
        {
            _logger.Trace("DoLoadXML_stateList::el(" + el.LogParam() + ")");
            foreach (XElement child in el.Elements())
            {
                if (child.Name.LocalName.Equals("state"))
                {
                    stateList.Add(child.GetAttributeString("id"));
                }
            }
        }

        /// <summary>
        /// The caller must already have opened this entity's element. XmlWriter accepts attributes
        /// only before child content, so the uid attribute has to be written first. The child
        /// elements are written in the order DoLoadXML reads them.
        /// </summary>
        public virtual void DoSaveXML(System.Xml.XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + writer.LogParam() + ")  excludeUID(" + excludeUID.LogParam() + ")");
            if (!excludeUID)
                writer.WriteAttributeString("uid", this.UID);
            foreach (IExecutableSupport support in executableSupports.Values)
            {
                writer.WriteStartElement("executableSupport");
                writer.WriteAttributeString("name", support.Name);
                support.DoSaveXML(writer, excludeUID);
                writer.WriteEndElement(); // ExecutableSupport
            }

            FieldMapping.DoSaveXML(writer, excludeUID);

            writer.WriteStartElement("stateList");
            foreach (String item in stateList)
            {
                writer.WriteStartElement("state");
                writer.WriteAttributeString("id", item);
                writer.WriteEndElement(); // state
            }
            writer.WriteEndElement(); // stateList

            writer.WriteStartElement("stateMachines");
            foreach (IStateMachine machine in stateMachines)
            {
                machine.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement(); // stateMachines

            writer.WriteStartElement("actions");
            foreach (IAction action in ActionList)
            {
                action.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement(); // actions
        }

        /// <summary>
        /// Children are paired by UID, not by name, and each matched pair is compared with the same
        /// recursive flag. The result is true when any executable support, state machine or action
        /// of this entity has no partner with the same UID. Children present only in compareTo are
        /// not looked for. A compare target that is not an AbstractRulesetEntity throws
        /// CantCompareRulesetsException.
        /// </summary>
        protected virtual Boolean HelpBaseCompare(Object passedCompare, Boolean recursive = true)
        {
            _logger.Trace("HelpBaseCompare::passedCompare(" + passedCompare.LogParam() + ")  recursive(" + recursive.LogParam() + ")");
            Boolean hasExtraValues = false;
            if (passedCompare is AbstractRulesetEntity) {
                AbstractRulesetEntity compareTo = (AbstractRulesetEntity)passedCompare;
                foreach (IExecutableSupport exsupp in this.executableSupports.Values)
                {
                    IExecutableSupport compTo = compareTo.executableSupports.Values.FirstOrDefault(m => m.UID.Equals(exsupp.UID));

                    if (compTo != null)
                    {
                        exsupp.DoCompare(compTo, recursive);
                    }
                    else
                    {
                        hasExtraValues = true;
                    }
                }
                // The field mappings are always compared directly, as each entity has exactly one
                // after InitAbstract.
                FieldMapping.DoCompare(compareTo.FieldMapping, recursive);
                foreach (IStateMachine sm in stateMachines)
                {
                    IStateMachine compTo = compareTo.stateMachines.FirstOrDefault(m => m.UID.Equals(sm.UID));
                    if (compTo != null)
                    {
                        sm.DoCompare(compTo, recursive);
                    }
                    else
                    {
                        hasExtraValues = true;
                    }
                }
                foreach (IAction action in ActionList)
                {
                    IAction compTo = compareTo.ActionList.FirstOrDefault(m => m.UID.Equals(action.UID));
                    if (compTo != null)
                    {
                        action.DoCompare(compTo, recursive);
                    }
                    else 
                    {
                            hasExtraValues = true;
                    }
                }
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare AbstractRulesetEntity to non-AbstractRulesetEntity");
            }
            return hasExtraValues;
        }


        /// <summary>
        /// Keyed by support name. Internal so that HelpBaseCompare can read another entity's
        /// supports, and so can other code in this assembly.
        /// </summary>
        internal Dictionary<String, IExecutableSupport> executableSupports = new Dictionary<string, IExecutableSupport>();
        private List<string> stateList = new List<string>();
        /// <summary>
        /// Notified by RenameState and RemoveState before the state list changes.
        /// </summary>
        protected List<IStateNameListener> _StateListeners= new List<IStateNameListener>();

        public string UID
        {
            get
            {
                return uid;
            }
        }

        /// <summary>
        /// Set only by GenerateDiffHash, so it stays null until that has run.
        /// </summary>
        public string DiffHash
        {
            get;
            private set;
        }

        /// <summary>
        /// The entity's own hash comes from its Name alone, so entities with the same name get the
        /// same hash. When recursive, each child group builds its own hash too.
        /// </summary>
        public virtual void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + recursive.LogParam() + ")");
            StringBuilder str = new StringBuilder();
            str.Append(this.Name);
            this.DiffHash = DiffHelper.InitHash(str);
            if (recursive)
            {
                foreach (IExecutableSupport o in this.executableSupports.Values)
                {
                    o.GenerateDiffHash(recursive);
                }
                this.FieldMapping.GenerateDiffHash(recursive);
                foreach (IStateMachine sm in this.stateMachines)
                {
                    sm.GenerateDiffHash(recursive);
                }
                foreach (IAction action in this.ActionList)
                {
                    action.GenerateDiffHash(recursive);
                }
            }
        }

        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            // The entity itself is reported first: a direct difference, or having no compare
            // object at all, counts as DIFFERENT. Only after that is a difference in any child
            // reported as CHILD_DIFF.
            if ((IsDiff) || (HasCompareObject() == false))
                return DiffType.DIFFERENT;
            // Checks stop at the first child that is not SAME, so later children are not
            // evaluated.
            foreach (IExecutableSupport o in this.executableSupports.Values)
            {
                if (o.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }
            if (this.FieldMapping.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;
            foreach (IStateMachine sm in this.stateMachines)
            {
                if (sm.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }
            foreach (IAction action in this.ActionList)
            {
                if (action.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }
            // SAME is reached only when the entity and every child report SAME.
            return DiffType.SAME;
        }

        /// <summary>
        /// Clears the compare objects of the children only; this method does not touch the entity's
        /// own compare object.
        /// </summary>
        public virtual void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            foreach (IExecutableSupport o in this.executableSupports.Values)
            {
                o.ClearCompareObject();
            }
            this.FieldMapping.ClearCompareObject();
            foreach (IStateMachine sm in this.stateMachines)
            {
                sm.ClearCompareObject();
            }
            foreach (IAction action in this.ActionList)
            {
                action.ClearCompareObject();
            }
        }

        /// <summary>
        /// Writes a plain-text outline with one indented line per executable support, field,
        /// action, transition and target state. Each line ends with an MD5 value from
        /// SimpleDocumentationHelper, so two outlines can be compared line by line. A null Name
        /// prints as an empty line, and the headings then show empty brackets.
        /// </summary>
        public virtual void WriteDocumentation(System.IO.TextWriter tw)
        {
            _logger.Trace("WriteDocumentation::tw(" + tw.LogParam() + ")");
            tw.WriteLine(Name == null ? "" : Name);

            tw.WriteLine("    Entity Items");
            foreach (String name in GetExecutableSupportNames())
            {
                IExecutableSupport exsup = GetExecutableSupport(name);
                tw.WriteLine("         " + exsup.Name + " : "+ SimpleDocumentationHelper.GetMd5(exsup));
            }
            tw.WriteLine("    Fields [" + Name + "]");
            foreach (KeyValuePair<string, IField> pair in this.FieldMapping.Fields)
            {
                tw.WriteLine("        " + pair.Value.MapName + " : " + SimpleDocumentationHelper.GetMd5(pair.Value));
            }
            tw.WriteLine("    Actions [" + Name + "]");
            foreach (IAction action in ActionList)
            {
                tw.WriteLine("        " + action.Name + " : " + SimpleDocumentationHelper.GetMd5(action));
            }
            tw.WriteLine("    State Transitions [" + Name + "]");
            foreach( IStateMachine sm in this.stateMachines)
            {
                tw.WriteLine("        " + sm.Name);
                foreach (ITransition transition in sm.transitions)
                {
                    tw.WriteLine("            From: " + transition.FromStatus + " : " + SimpleDocumentationHelper.GetMd5(transition));
                    foreach (IToState ts in transition.ToStates)
                    {
                        tw.WriteLine("                To: " + ts.ToStatus + " : " + SimpleDocumentationHelper.GetMd5(ts));
                    }
                }
            }
        }
        /// <summary>
        /// Empty until InitAbstract creates a UID or DoLoadXML reads one.
        /// </summary>
        protected string uid = "";
        private IRulesetContext rulesetContext;
        /// <summary>
        /// Null until InitAbstract runs, so Clear and the state machine lookups throw
        /// NullReferenceException before that call.
        /// </summary>
        private List<IStateMachine> stateMachines;
        /// <summary>
        /// Resolved in a static initializer of this class, so the logger is named after
        /// AbstractRulesetEntity and shared by all subclasses.
        /// </summary>
        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
        /// <summary>
        /// Holds the "line : position" text recorded by DoLoadXML; null until XML is loaded.
        /// </summary>
        private string fileLine;
    }
}

/*
 * Holds one state machine of a ruleset entity: a list of transitions keyed by their from-status,
 * plus pre- and post-transition executable supports that wrap every run. Callers look up the
 * transition whose FromStatus matches the current status, then list its targets, fetch a to-state,
 * verify a move or run it. Before listing or running, the machine's name is published as a global
 * ruleset variable so messages can use it. The same object saves itself to and loads itself from a
 * stateMachine XML element. It takes part in ruleset diffing through UID-matched compare objects
 * and hashes, and follows field renames and removals so its field references stay in step.
 */
using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset
{
    /// <summary>
    /// Registered in the constructor as a field mappings listener of its own ruleset entity, so
    /// StatusField, ParallelAppliedField and ParallelPendingField track renamed or removed fields.
    /// </summary>
    [AnalyzeLogging]
    public class StateMachine : IStateMachine, IPersist, IDiff, IFieldMappingsListener
    {
        /// <summary>
        /// One log4net logger for the class, named after this type's full name.
        /// </summary>
        private static readonly ILog _logger = log4net.LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Key of the global ruleset variable that GetAvailableTransitions and RunStateMachine set
        /// to Name before doing their work, so messages evaluated during a transition can refer to
        /// the machine's name.
        /// </summary>
        public const string STATE_MACHINE_NAME = "@StateMachineName@";
        /// <summary>
        ///  The ruleset entity this state machine belongs to
        /// </summary>
        public IRulesetEntity RulesetEntity { get; set; }

        /// <summary>
        ///  Used to setup/teardown before/after the transaction
        /// </summary>
        private IExecutableSupport preTransition_ExecutableSupport;
        /// <summary>
        /// Both executable supports are created once in the constructor and never replaced.
        /// DoLoadXML loads into these same instances, and DoCompare, GenerateDiffHash and
        /// ClearCompareObject use them directly rather than through the properties.
        /// </summary>
        private IExecutableSupport postTransition_ExecutableSupport;

        /// <summary>
        /// StateMachine transitions defineing change in status
        /// </summary>
        private List<ITransition> _transitions = new List<ITransition>();

        public StateMachine(IRulesetEntity rulesetEntity)
        {
            _logger.Trace("<constructor>StateMachine::rulesetEntity(" + Log4NetExtensions.LogParam(rulesetEntity) + ")");

            RulesetEntity = rulesetEntity;
            // Registering here means the entity can call FieldRename and FieldRemove on this
            // machine. Those methods call Equals on the field strings, which is why the fields are
            // set to empty strings just below instead of being left null.
            RulesetEntity.AddFieldMappingsListener(this);

            Name = "";
            StatusField = "";
            SupportsParallel = true;
            ParallelAppliedField = "";
            ParallelPendingField = "";
            NoTransitionTitle = "";
            NoTransitionMessage = "";

            preTransition_ExecutableSupport = new ExecutableSupport("PreTransition_ExecutableSupport", rulesetEntity);
            postTransition_ExecutableSupport = new ExecutableSupport("PostTransition_ExecutableSupport", rulesetEntity);

            _transitions = new List<ITransition>();

            // A fresh UID is only a default. DoLoadXML replaces it with the one read from XML, and
            // DoCompare refuses to compare machines whose UIDs differ.
            UID = DiffHelper.NewUID();
        }

        /// <summary>
        ///  Used to setup before transition
        /// </summary>
        public IExecutableSupport PreTransition_ExecutableSupport { get => preTransition_ExecutableSupport; }

        /// <summary>
        ///  Used to teardown after transition
        /// </summary>
        public IExecutableSupport PostTransition_ExecutableSupport { get => postTransition_ExecutableSupport; }

        public string Name { get; set; }
        public string StatusField { get; set; }
        public bool SupportsParallel { get; set; }
        public string ParallelPendingField { get; set; }
        public string ParallelAppliedField { get; set; }
        public string NoTransitionTitle { get; set; }
        public string NoTransitionMessage { get; set; }

        /// <summary>
        /// StateMachine transitions defineing change in status
        /// </summary>
        public List<ITransition> transitions { get => _transitions; }

        /// <summary>
        /// Return the list of current available transitions that can be indireclty changed 
        ///   using RunStateMachine
        /// </summary>
        /// <returns></returns>
        public List<String> GetAvailableTransitions(string currentStatus)
        {
            _logger.Trace("GetAvailableTransitions::currentStatus(" + Log4NetExtensions.LogParam(currentStatus) + ")");

            //
            //  Setup the statemachine name in the context so it can be used in Messages
            //
            RulesetEntity.RulesetContext.SetVariable(STATE_MACHINE_NAME, this.Name, RulesetVarType.Global);

            // Only the first transition whose FromStatus equals currentStatus (ordinal,
            // case-sensitive) is used. null comes back when no transition starts from that status.
            foreach (ITransition transition in transitions)
            {
                if (transition.FromStatus.Equals(currentStatus))
                {
                    return transition.GetAvailableTransitions();
                }
            }

            return null;
        }

        /// <summary>
        /// Return the ToState object for the passed tranition fromStatus with the passed toStatus
        /// </summary>
        /// <param name="fromStatus"></param>
        /// <param name="toStatus"></param>
        /// <returns></returns>
        public IToState GetToState(string fromStatus, string toStatus)
        {
            _logger.Trace("GetToState::fromStatus(" + Log4NetExtensions.LogParam(fromStatus) + ")  toStatus(" + Log4NetExtensions.LogParam(toStatus) + ")");

            // Uses the same first-match lookup as GetAvailableTransitions but does not set the
            // name variable. null is returned when no transition starts from fromStatus; otherwise
            // the matching transition's own answer for toStatus is passed through.
            foreach (ITransition transition in transitions)
            {
                if (transition.FromStatus.Equals(fromStatus))
                {
                    return transition.GetToState(toStatus);
                }
            }

            return null;
        }

        /// <summary>
        /// Verify if passed state allows transition to newState
        /// </summary>
        /// <param name="newState"></param>
        /// <returns></returns>
        public bool VerifyTransitionAllowed(string currentStatus, string newState)
        {
            _logger.Trace("VerifyTransitionAllowed::currentStatus(" + Log4NetExtensions.LogParam(currentStatus) + ")  newState(" + Log4NetExtensions.LogParam(newState) + ")");

            IToState toState = GetToState(currentStatus, newState);

            // The result of ExecuteVerifications is not checked. Once a to-state exists and the
            // verifications return, the move counts as allowed; false only means GetToState found
            // no path from currentStatus to newState.
            if (toState != null)
            {
                toState.ToStateExecutableSupport.ExecuteVerifications();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Run the machine against the passed current and selected states
        /// </summary>
        /// <param name="currentStatus"></param>
        /// <param name="selectedStatus"></param>
        /// <exception cref="System.ArgumentException"></exception>
        public void RunStateMachine(string currentStatus, string selectedStatus)
        {
            _logger.Trace("RunStateMachine::currentStatus(" + Log4NetExtensions.LogParam(currentStatus) + ")  selectedStatus(" + Log4NetExtensions.LogParam(selectedStatus) + ")");

            //
            //  Setup the statemachine name in the context so it can be used in Messages
            //
            RulesetEntity.RulesetContext.SetVariable(STATE_MACHINE_NAME, this.Name, RulesetVarType.Global);

            _logger.DebugFormat("RunStateMachine : {0} Id({1}) Current Status({2}) selectedStatus({3}) PreTransitionCount ({4})",
                    new object[] {
                         RulesetEntity.Name,
                         RulesetEntity.SystemEntitySupport.Id,
                         currentStatus,
                         selectedStatus,
                         preTransition_ExecutableSupport.Consequences.Count});

            // Pre-transition consequences run before the try block, so if they throw, neither the
            // transition nor the post-transition consequences run.
            PreTransition_ExecutableSupport.ExecuteConsequences();

            try
            {
                // The first transition from currentStatus handles the move and the method returns.
                // Falling through means no transition starts there: for example, currentStatus
                // "Closed" when only an "Open" transition exists leads to the ArgumentException
                // below.
                foreach (ITransition transition in transitions)
                {
                    if (transition.FromStatus.Equals(currentStatus))
                    {
                        transition.RunStateMachine(selectedStatus);
                        return;
                    }
                }
                _logger.DebugFormat("RunStateMachine : ArgumentException : Current Status({0}) selectedStatus({1})",
                        currentStatus,
                        selectedStatus);
                throw new ArgumentException("No transition found from <" + currentStatus + ">.", "currentStatus");
            }
            finally
            {
                _logger.DebugFormat("RunStateMachine : PostTranstion_ExecutableSupport.ExecuteConsequences(): Count({0})",
                        postTransition_ExecutableSupport.Consequences.Count);
                // Runs in finally, so post-transition consequences execute after a successful run,
                // after a failing transition, and also after the ArgumentException for an unknown
                // current status.
                PostTransition_ExecutableSupport.ExecuteConsequences();
            }
        }

        #region Persist
        /// <summary>
        ///  Load this object from the passed XML
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace("DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");

            IXmlLineInfo lineInfo = (IXmlLineInfo)passEl;
            // Line and position are only meaningful when the document was loaded with line info,
            // as RulesetHelper.LoadFile does with LoadOptions.SetLineInfo; otherwise both are 0.
            FileLine = String.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            Name = passEl.GetAttributeString("name");
            StatusField = passEl.GetAttributeString("statusField");
            // true is passed with the attribute name, the same value the constructor assigns to
            // SupportsParallel.
            SupportsParallel = PersistHelper.GetBoolAttribute(passEl, "supportsParallel", true);
            ParallelPendingField = passEl.GetAttributeString("parallelPendingField");
            ParallelAppliedField = passEl.GetAttributeString("parallelAppliedField");
            NoTransitionTitle = passEl.GetAttributeString("noTransitionTitle");
            NoTransitionMessage = passEl.GetAttributeString("noTransitionMessage");
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            // Child elements are dispatched by local name and unknown names are skipped. Loaded
            // transitions are appended to the current list rather than replacing it.
            foreach (XElement xElement in passEl.Elements())
            {
                switch (xElement.Name.LocalName)
                {
                    case "transition":
                        Transition transition = new Transition(RulesetEntity);
                        // The back reference to this machine is set before the transition loads
                        // its own XML.
                        transition.StateMachine = this;
                        transition.DoLoadXML(xElement);
                        transitions.Add(transition);
                        break;
                    case "preTransition":
                        preTransition_ExecutableSupport.DoLoadXML(xElement);
                        break;
                    case "postTransition":
                        postTransition_ExecutableSupport.DoLoadXML(xElement);
                        break;
                }
            }
        }

        /// <summary>
        /// The file line where this element was declared
        /// </summary>
        public string FileLine { get; private set; }

        /// <summary>
        ///  Save this object to the passed XML
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");

            // The write order is attributes, then preTransition, then postTransition, then each
            // transition. The preTransition and postTransition elements are always written.
            writer.WriteStartElement("stateMachine");
            writer.WriteAttributeString("name", Name);
            writer.WriteAttributeString("statusField", StatusField);
            // bool.ToString gives "True" or "False".
            writer.WriteAttributeString("supportsParallel", SupportsParallel.ToString());
            writer.WriteAttributeString("parallelPendingField", ParallelPendingField);
            writer.WriteAttributeString("parallelAppliedField", ParallelAppliedField);
            writer.WriteAttributeString("noTransitionTitle", NoTransitionTitle);
            writer.WriteAttributeString("noTransitionMessage", NoTransitionMessage);
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }

            writer.WriteStartElement("preTransition");
            writer.WriteAttributeString("name", preTransition_ExecutableSupport.Name);
            preTransition_ExecutableSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteStartElement("postTransition");
            writer.WriteAttributeString("name", postTransition_ExecutableSupport.Name);
            postTransition_ExecutableSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            // The loop variable is the concrete Transition type, so every entry in transitions
            // must be a Transition or the cast throws InvalidCastException.
            foreach (Transition transition in transitions)
            {
                transition.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region Diff
        /// <summary>
        /// Do a recursive compare and set the IsDiff flag
        /// </summary>
        /// <param name="passedCompare"></param>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");

            // A null argument reuses the counterpart bound by an earlier call. If none is bound,
            // this machine has no counterpart and is marked different.
            if (passedCompare == null)
            {
                if (compareObject != null)
                    passedCompare = compareObject;
                else
                {
                    //
                    //  This is the only one
                    //
                    IsDiff = true;
                    return;
                }
            }

            if (passedCompare is StateMachine)
            {
                IsDiff = true;
                StateMachine compareSM = (StateMachine)passedCompare;
                compareObject = compareSM;
                // compareObject is bound before this check, so a UID mismatch throws with the
                // binding already in place and IsDiff left true.
                if (!compareSM.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of StateMachine's don't match");
                // The DiffHash on both sides must already be filled in by GenerateDiffHash. A
                // differing hash flags both machines, so either side reports DIFFERENT.
                if (!compareSM.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    compareSM.IsDiff = true;
                }
                else
                    IsDiff = false;

                if (recursive)
                {
                    //
                    //  For each of old transitions, call its doCompare
                    //    Since recursive, each of the Transitions will DoCompare
                    //      against their new counterpart
                    //
                    foreach (ITransition transition in transitions)
                    {
                        // Counterparts are matched by UID, not by position, and a transition with
                        // no counterpart marks this machine different. Transitions that exist only
                        // in compareSM are not visited here, but their UIDs feed the other
                        // machine's hash, so the hash check above already catches them.
                        ITransition compareTransition = compareSM.transitions.FirstOrDefault(m => m.UID.Equals(transition.UID));
                        if (compareTransition != null)
                            transition.DoCompare(compareTransition, recursive);
                        else
                            IsDiff = true;
                    }

                    // Each machine owns exactly one pre-transition and one post-transition
                    // support, so these are always paired directly with the other machine's.
                    preTransition_ExecutableSupport.DoCompare(compareSM.preTransition_ExecutableSupport, recursive);
                    postTransition_ExecutableSupport.DoCompare(compareSM.postTransition_ExecutableSupport, recursive);
                }
            }
            else
                throw new CantCompareRulesetsException("Trying to compare StateMachine to non-StateMachine object");
        }

        /// <summary>
        /// Counterpart bound by DoCompare and reused when DoCompare is called with null;
        /// ClearCompareObject resets it. GetDiffType treats its absence as DIFFERENT.
        /// </summary>
        private StateMachine compareObject;

        /// <summary>
        ///  Internally set and externally get UID
        /// </summary>
        public string UID { get; private set; }

        /// <summary>
        ///  Internally set and externally get IsDiff
        /// </summary>
        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns the XOR hash of the object, recursive as per the flag
        /// </summary>
        public string DiffHash { get; private set; }

        /// <summary>
        /// Generate a hash containing all fields concatenated XOR'd with the
        ///   UID of each of objects child objects
        /// </summary>
        /// <param name="recursive"></param>
        /// <returns></returns>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");

            StringBuilder HASH = new StringBuilder();

            // Fields are concatenated in a fixed order with no separators; SupportsParallel
            // appends as "True" or "False".
            HASH.Append(Name);
            HASH.Append(StatusField);
            HASH.Append(SupportsParallel);
            HASH.Append(ParallelAppliedField);
            HASH.Append(ParallelPendingField);
            HASH.Append(NoTransitionTitle);
            HASH.Append(NoTransitionMessage);

            // The supports' hashes are always regenerated and folded in, so a change inside either
            // support changes this machine's own hash.
            preTransition_ExecutableSupport.GenerateDiffHash(recursive);
            HASH.Append(preTransition_ExecutableSupport.DiffHash);

            postTransition_ExecutableSupport.GenerateDiffHash(recursive);
            HASH.Append(postTransition_ExecutableSupport.DiffHash);

            // Only each transition's UID enters this hash. Editing a transition's content
            // therefore leaves the machine's hash unchanged and shows up as CHILD_DIFF through
            // GetDiffType, while adding, removing or reordering transitions changes the hash.
            // Transitions regenerate their own hashes only when recursive is true.
            foreach (ITransition transition in transitions)
            {
                HASH.Append(transition.UID);
                if (recursive)
                    transition.GenerateDiffHash(recursive);
            }

            DiffHash = DiffHelper.InitHash(HASH);
        }

        /// <summary>
        /// Returns DIFFERENT if there is no CompareObject or this hash and the CompareObject hash differ
        /// Returns CHILD_DIFF if only a child differs
        /// Returns SAME otherwise
        /// </summary>
        /// <returns></returns>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");

            // IsDiff already covers a changed own hash, so that case is reported as DIFFERENT as well;
            // CHILD_DIFF comes only from a changed child.
            if (IsDiff || !this.HasCompareObject())
                return DiffType.DIFFERENT;

            // Children are checked in the order transitions, preTransition, postTransition, and
            // the first one that is not SAME gives CHILD_DIFF.
            foreach (Transition transition in transitions)
            {
                if (transition.GetDiffType() != DiffType.SAME)
                    return DiffType.CHILD_DIFF;
            }

            if (preTransition_ExecutableSupport.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;

            if (postTransition_ExecutableSupport.GetDiffType() != DiffType.SAME)
                return DiffType.CHILD_DIFF;

            return DiffType.SAME;
        }

        /// <summary>
        /// Return the object this is bound to for comparison
        /// </summary>
        public virtual IDiff CompareObject { get => compareObject; }

        /// <summary>
        /// True if this object has a compare object
        /// </summary>
        /// <returns></returns>
        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");

            return this.compareObject != null;
        }

        /// <summary>
        /// Clear the compareObject assigned to this
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");

            // Clearing cascades to both supports and all transitions, so a later comparison starts
            // unbound at every level. IsDiff flags are left as they are.
            this.compareObject = null;

            preTransition_ExecutableSupport.ClearCompareObject();
            postTransition_ExecutableSupport.ClearCompareObject();
            foreach (ITransition transition in transitions)
            {
                transition.ClearCompareObject();
            }
        }
        #endregion

        #region FieldMappingsListener
        public void FieldRename(string origName, string newName)
        {
            _logger.Trace("FieldRename::origName(" + Log4NetExtensions.LogParam(origName) + ")  newName(" + Log4NetExtensions.LogParam(newName) + ")");

            // These are separate checks, so a field name that fills more than one role is renamed
            // in each. For example, FieldRename("State", "Status") with StatusField and
            // ParallelPendingField both "State" sets both to "Status".
            if (StatusField.Equals(origName))
                StatusField = newName;
            if (ParallelAppliedField.Equals(origName))
                ParallelAppliedField = newName;
            if (ParallelPendingField.Equals(origName))
                ParallelPendingField = newName;
        }

        public void FieldRemove(string name)
        {
            _logger.Trace("FieldRemove::name(" + Log4NetExtensions.LogParam(name) + ")");

            // A removed field leaves the role empty, the same value the constructor uses for an
            // unset field.
            if (StatusField.Equals(name))
                StatusField = "";
            if (ParallelAppliedField.Equals(name))
                ParallelAppliedField = "";
            if (ParallelPendingField.Equals(name))
                ParallelPendingField = "";
        }
        #endregion
    }
}

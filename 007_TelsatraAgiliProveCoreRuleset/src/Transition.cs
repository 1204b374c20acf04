/*
 * Models the transitions out of one source state (FromStatus) of a ruleset state machine, holding
 * an ordered list of IToState targets. DoLoadXML builds the targets from a transition element, and
 * DoSaveXML writes them back out. GetAvailableTransitions, GetToState and RunStateMachine hand
 * status queries on to the first matching targets. Diffing runs in a set order: GenerateDiffHash
 * sets DiffHash, DoCompare matches transitions and their children by UID, and GetDiffType
 * summarises the result. The instance registers with its ruleset entity as a state-name listener
 * so that FromStatus follows state renames and removals.
 */
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using System.Collections.Generic;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Telsatra.AgiliProve.Core.API.Enums;
using System;
using System.Text;
using System.Reflection;
using log4net;
using System.Xml;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;

namespace Telsatra.AgiliProve.Core.Ruleset
{
    [AnalyzeLogging]
    public class Transition : ITransition, IPersist, IDiff, IStateNameListener
    {

        /// <summary>
        /// Shared with every ToState and ParallelToState created in DoLoadXML, so all children
        /// report to the same entity.
        /// </summary>
        private IRulesetEntity rulesetEntity;

        /// <summary>
        /// Holds "line : position" of the source element. XElements loaded without line info report
        /// 0 for both values, which gives "0 : 0".
        /// </summary>
        private string fileLine;

        /// <summary>
        /// DoLoadXML copies this to each child it creates, so it must be assigned before loading or
        /// the children receive null.
        /// </summary>
        public IStateMachine StateMachine { get; set;  }

        /// <summary>
        /// The Transition last passed to DoCompare. DoCompare(null) reuses it and
        /// ClearCompareObject resets it.
        /// </summary>
        private Transition compareObject;

        public Transition(IRulesetEntity rulesetEntity)
        {
            _logger.Trace("<constructor>Transition::rulesetEntity("+ LogParam(rulesetEntity)+")");
            this.rulesetEntity = rulesetEntity;
            ToStates = new List<IToState>();
            Comments = "";
            // Registers this instance so the entity can call stateRename and stateRemove when
            // states change.
            rulesetEntity.AddStateNameListener(this);
            // Gives a new object a fresh UID. DoLoadXML overwrites it with the UID read from the
            // XML.
            UID = DiffHelper.NewUID();
        }

        public IRulesetEntity RulesetEntity
        {
            get { return rulesetEntity; }
        }


        public string FromStatus { get; set; }
        public List<IToState> ToStates { get; set; }
        public string Comments { get; set; }

        /// <summary>
        /// Loops through the ToStates and tests to see if they are allowed
        /// It adds the possible transitions and returns the list
        /// </summary>
        /// <returns>List of available transitions</returns>
        public List<string> GetAvailableTransitions()
        {
            _logger.Trace("GetAvailableTransitions::");
            // loops through the transitions and collects the states of those that are allowed
            List<string> passOut = new List<string>();
            // Targets are visited in list order and each allowed target adds all of its states, so
            // a state named by two allowed targets appears twice.
            foreach (IToState toState in this.ToStates)
            {
                if (toState.IsAllowed())
                {
                    // adds them to the passout
                    passOut.AddRange(toState.GetNewStateList());
                }
            }
            _logger.DebugFormat("GetAvailableTransitions : [{0}]", string.Join(",", passOut));
            return passOut;
        }

        /// <summary>
        /// Gets the ToState given the status passed in, returns null if not found
        /// </summary>
        /// <param name="toStatus"></param>
        /// <returns></returns>
        public IToState GetToState(string toStatus)
        {
            _logger.Trace("GetToState::toStatus("+LogParam(toStatus)+")");
            foreach (IToState toState in this.ToStates)
            {
                // Returns the first target that claims the status. Later targets with the same
                // status are never reached.
                if (toState.IsToStatus(toStatus))
                {
                    return toState;
                }
            }
            return null;
        }

        /// <summary>
        /// Executes the state machine evaluation by passing data to the ToState object
        /// </summary>
        /// <param name="selectedStatus"></param>
        public void RunStateMachine(string selectedStatus)
        {
            _logger.Trace("RunStateMachine::selectedStatus("+LogParam(selectedStatus)+")");
            _logger.DebugFormat("RunStateMachine : selectedStatus({0})", selectedStatus);
            // Only the first matching target runs. If no target matches, the loop ends and the
            // ArgumentException below reports both states.
            foreach (IToState toState in this.ToStates)
            {
                if (toState.IsToStatus(selectedStatus))
                {
                    toState.RunStateMachine(selectedStatus);
                    return;
                }
            }
            throw new System.ArgumentException("No transition found from <" + FromStatus + "> to <" + selectedStatus + ">.", "selectedStatus");
        }


        /// <summary>
        /// Load the XML state machine file
        /// </summary>
        /// <param name="passEl">XML element to parse</param>
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace("DoLoadXML::passEl(" + LogParam(passEl) + ")");
            // XElement implements IXmlLineInfo, so the element gives its own position without a
            // cast.
            IXmlLineInfo xmlLineInfo = passEl;
            fileLine = $"{xmlLineInfo.LineNumber} : {xmlLineInfo.LinePosition}";

            // Clears any earlier targets so that loading a second time replaces the list rather
            // than appending to it.
            ToStates = new List<IToState>();

            this.FromStatus = passEl.GetAttributeString("fromStatus");
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            foreach (XElement childEl in passEl.Elements())
            {
                switch (childEl.Name.LocalName)
                {
                    case "toState":
                        // Each child gets the same entity and state machine before its own
                        // DoLoadXML runs, so it can use them while loading.
                        ToState oToState = new ToState(this.RulesetEntity);
                        oToState.StateMachine = this.StateMachine;
                        oToState.DoLoadXML(childEl);
                        ToStates.Add(oToState);
                        break;

                    case "parallelToState":
                        ParallelToState oPToState = new ParallelToState(this.RulesetEntity);
                        oPToState.StateMachine = this.StateMachine;
                        oPToState.DoLoadXML(childEl);
                        ToStates.Add(oPToState);
                        break;

                    case "comments":
                        // Expects the first child node to be text; CDATA also qualifies because
                        // XCData derives from XText. Bare newlines become CRLF, so "a\nb" is
                        // stored as "a\r\nb".
                        this.Comments = (childEl.FirstNode as XText).Value.Replace("\n", "\r\n");
                        break;

                    // Unrecognised child elements are skipped without error.
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// gets and sets the line and position in the XML file this transition was loaded from.
        /// </summary>
        public string FileLine
        {
            get => fileLine;
            private set
            {
                fileLine = value;
            }
        }

        /// <summary>
        /// Save this object as XML
        /// </summary>
        /// <param name="writer">XMLWriter to save to</param>
        /// <param name="excludeUID">true to leave out the uid attributes</param>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(System.Xml.XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + LogParam(writer) + ")  excludeUID("+LogParam(excludeUID)+")");
            writer.WriteStartElement("transition");
            writer.WriteAttributeString("fromStatus", this.FromStatus);
            // With excludeUID true no uid attribute is written, so reloading gives new UIDs and
            // the output cannot be diffed by UID.
            if (excludeUID == false)
            {
                writer.WriteAttributeString("uid", this.UID);
            }
            //Write comments
            if (Comments.Length > 0)
            {
                writer.WriteStartElement("comments");
                writer.WriteCData(Comments);
                writer.WriteEndElement();
            }

            // start writing tostates
            foreach (ToState oState in this.ToStates)
            {
                oState.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement();
        }


        /// <summary>
        /// Compares this transition with another Transition of the same UID and records the partner
        /// for later GetDiffType calls. With recursive true it also compares each child with the
        /// partner's child of the same UID.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace("DoCompare::passedCompare(" + LogParam(passedCompare) + ")  recursive("+LogParam(recursive)+")");
            // A null argument falls back to the stored partner. With no stored partner the
            // transition counts as different, because it has nothing to match.
            if (passedCompare == null)
            {
                // if a compare object is already set on this object then use it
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
            if (passedCompare is Transition tran)
            {
                // Marks the transition different and stores the partner before the checks below.
                // If the UIDs do not match, the exception leaves both of these in place.
                this.IsDiff = true;
                this.compareObject = tran;

                if (tran.UID.Equals(UID) == false)
                {
                    throw new CantCompareRulesetsException("UID's of Transition's don't match");
                }
                // Compares stored hashes directly, so GenerateDiffHash must run on both objects
                // first. On a mismatch both sides are flagged, but on a match only this side is
                // cleared.
                if (tran.DiffHash.Equals(DiffHash) == false)
                {
                    this.IsDiff = true;
                    tran.IsDiff = true;
                }
                else
                {
                    this.IsDiff = false;
                }

                if (recursive)
                {
                    // Only children of this transition are searched for. A child that exists only
                    // in the partner is not noticed from this side, while a child missing from the
                    // partner marks this transition different.
                    foreach (IToState toState in this.ToStates)
                    {
                        var matchingObj = tran.ToStates.FirstOrDefault(m => m.UID.Equals(toState.UID));
                        if (matchingObj != null)
                        {
                            toState.DoCompare(matchingObj, recursive);
                        }
                        else
                        {
                            this.IsDiff = true;
                        }
                    }
                }
                return;
            }
            throw new CantCompareRulesetsException("Trying to compare Transition to non-Transition object");
        }

        public string UID { get; private set; }
        public string DiffHash { get; private set; }

        /// <summary>
        /// Hashes FromStatus, then Comments, then each child's UID in order. For example, "Open",
        /// "" and children "a" and "b" hash "Openab". A child's content changes only its own hash
        /// and leaves this one untouched, while reordering, adding or removing children changes
        /// this hash.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + LogParam(recursive) + ")");
            StringBuilder sb = new StringBuilder();
            sb.Append(FromStatus);
            sb.Append(Comments);
            foreach (IToState toState in this.ToStates)
            {
                sb.Append(toState.UID);
                if (recursive)
                {
                    toState.GenerateDiffHash(recursive);
                }
            }
            DiffHash = DiffHelper.InitHash(sb);
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns DIFFERENT when this level differs or has never been compared, CHILD_DIFF when
        /// any child is not SAME, and otherwise SAME. The order of the checks means DIFFERENT takes
        /// precedence.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            if (this.IsDiff == true || HasCompareObject() == false)
            {
                return DiffType.DIFFERENT;
            }
            foreach (IToState state in ToStates)
            {
                if (state.GetDiffType() != DiffType.SAME)
                {
                    return DiffType.CHILD_DIFF;
                }
            }
            return DiffType.SAME;
        }

        public virtual IDiff CompareObject
        {
            get
            {
                return this.compareObject;
            }
        }

        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");
            return this.compareObject != null;
        }

        /// <summary>
        /// Clears the partner through the whole subtree so that later GetDiffType calls report
        /// DIFFERENT until the next compare.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            this.compareObject = null;
            foreach (IToState state in ToStates)
            {
                state.ClearCompareObject();
            }
        }

        #region Implementation of IStateNameListener

        public void stateRename(string origName, string newName)
        {
            _logger.Trace("stateRename::origName("+LogParam(origName)+")  newName("+LogParam(newName) + ")");
            // Uses an exact, case-sensitive match against FromStatus. Only the source state is
            // renamed here.
            if (FromStatus.Equals(origName))
            {
                FromStatus = newName;
            }
        }

        public void stateRemove(string name)
        {
            _logger.Trace("stateRemove::name(" + LogParam(name) + ")");
            if (FromStatus.Equals(name))
            {
                // Removing the source state leaves an empty FromStatus rather than deleting the
                // transition.
                FromStatus = "";
            }
        }

        #endregion

        /// <summary>
        /// The logger is named after this class's full type name.
        /// </summary>
        private static readonly ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

    }
}

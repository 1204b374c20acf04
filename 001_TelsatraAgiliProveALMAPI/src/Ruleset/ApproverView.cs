/*
 * Describes one approver view: a set of string settings read from and written to an approverView
 * XML element. The settings are turned into a field-to-condition filter and passed to the entity's
 * IALMSystemEntitySupport to fetch or count matching items. Seven entity types ("Req", "Resource",
 * "Component", "Test", "TestSet", "Run", "Defect") get quoted, asterisk-wildcard conditions; any
 * other type gets SQL-style fragments. A "#@#" placeholder in ApprovalSelection and
 * OverrideDisplay expands once per parallel group. The view also takes part in diffing through a
 * hash and a remembered compare partner, and keeps its status and pending values in step when
 * states or group tags are renamed or removed.
 */
#region Namespaces

using log4net;
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.Ruleset;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

#endregion Namespaces

namespace Telsatra.AgiliProve.ALM.API.Ruleset
{
    [AnalyzeLogging]
    public class ApproverView : IApproverView, ISearchable, IPersist, IDiff, ITagListener, IStateNameListener
    {
        /// <summary>
        /// Holds "line : position" of the XML element this view was loaded from; it stays null
        /// until DoLoadXML runs.
        /// </summary>
        string fileLine = null;
        static readonly ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        #region Structure and Construction
        /// <summary>
        /// Creates a default VisibleSupport bound to the same entity and a fresh UID; DoLoadXML
        /// later replaces both with the values stored in the XML.
        /// </summary>
        public ApproverView(IRulesetEntity rulesetEntity)
        {
            _logger.Trace("<constructor>ApproverView::rulesetEntity(" + Log4NetExtensions.LogParam(rulesetEntity) + ")");
            RulesetEntity = rulesetEntity;

            VisibleSupport = new ExecutableSupport("ALM", rulesetEntity);

            UID = DiffHelper.NewUID();
        }

        /// <summary>
        /// Entity that supplies the state machine, field names, token parsing and the system
        /// support that every query method here depends on.
        /// </summary>
        public IRulesetEntity RulesetEntity { get; set; }

        /// <summary>
        /// May contain the "#@#" placeholder, which is replaced by a group name when listing
        /// selections and when reading the pending group back out of an approval type.
        /// </summary>
        public string ApprovalSelection { get; set; }

        /// <summary>
        /// Comma-separated group list; it is run through RulesetEntity.ParseTokens before
        /// splitting, and empty entries are dropped.
        /// </summary>
        public string ParallelGroups { get; set; }

        public string StateMachine { get; set; }

        public string ActionName { get; set; }

        public string OverrideDisplay { get; set; }

        /// <summary>
        /// Either a single state, a comma-separated list of states, or (for non-listed entity
        /// types) the literal "NULL". Empty means no status condition.
        /// </summary>
        public string CurrentStatus { get; set; }

        public string CurrentPending { get; set; }

        /// <summary>
        /// Semicolon-separated "field~value" entries; each value is token-parsed and ANDed onto any
        /// existing condition for that field.
        /// </summary>
        public string AddlFieldFilter { get; set; }

        public string Comments { get; set; }

        public IExecutableSupport VisibleSupport { get; set; }

        #endregion Structure and Construction

        #region Methods

        /// <summary>
        /// Visibility is decided entirely by the rules in VisibleSupport.
        /// </summary>
        public bool IsVisible()
        {
            _logger.Trace("IsVisible::");
            return (VisibleSupport.CheckRules(false));
        }

        #region Searchable Interface

        /// <summary>
        /// Only SearchType.TEXT can match, using a case-insensitive substring test. Comments is the
        /// only field checked for null, so the other six must be non-null when this runs.
        /// </summary>
        public bool search(SearchType oSearchType, string sSearch)
        {
            _logger.Trace("search::oSearchType(" + Log4NetExtensions.LogParam(oSearchType) + ")  sSearch(" + Log4NetExtensions.LogParam(sSearch) + ")");

            if (oSearchType == SearchType.TEXT)
            {
                if (ActionName.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (OverrideDisplay.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (ApprovalSelection.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (StateMachine.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (CurrentPending.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (CurrentStatus.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
                if (Comments != null && Comments.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) return (true);
            }

            return (false);
        }

        #endregion Searchable Interface

        /// <summary>
        /// Builds the field-to-condition map used by both query methods. Caller filters go in
        /// first. The status and pending conditions then overwrite any caller entry for those field
        /// names. AddlFieldFilter entries are combined last. Example: with CurrentStatus
        /// "Open,Review", a "Req" view maps the status field to "\"Open\" or \"Review\"", while an
        /// unlisted type maps it to " in ('Open', 'Review')". The split does not trim, so "Open,
        /// Review" keeps the leading space in the second value.
        /// </summary>
        private Dictionary<string, string> GetFilterFieldValues(string approvalType, Dictionary<string, string> filter)
        {
            _logger.Trace("GetFilterFieldValues::approvalType(" + Log4NetExtensions.LogParam(approvalType) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");
            // The state machine named by StateMachine supplies which entity fields hold status and
            // parallel-pending values.
            IStateMachine oStateMachine = RulesetEntity.GetStateMachine(StateMachine);
            string sStatusFieldName = RulesetEntity.GetFieldName(oStateMachine.StatusField);
            string sPendingFieldName = RulesetEntity.GetFieldName(oStateMachine.ParallelPendingField);
            Dictionary<string, string> oFilterValues = new Dictionary<string, string>();

            if (filter != null)
            {
                foreach (KeyValuePair<string, string> oKvp in filter)
                {
                    switch (RulesetEntity.RulesetEntityType)
                    {
                        case "Req":
                        case "Resource":
                        case "Component":
                        case "Test":
                        case "TestSet":
                        case "Run":
                        case "Defect":
                            oFilterValues.Add(oKvp.Key, oKvp.Value);
                            break;

                        default:
                            // For unlisted entity types the caller's value becomes a like clause
                            // with '*' turned into '%'; for example "ab*" becomes "like 'ab%'".
                            oFilterValues.Add(oKvp.Key, "like '" + oKvp.Value.Replace('*', '%') + "'");
                            break;
                    }
                }
            }

            switch (RulesetEntity.RulesetEntityType)
            {
                case "Req":
                case "Resource":
                case "Component":
                case "Test":
                case "TestSet":
                case "Run":
                case "Defect":
                    // Length requires CurrentStatus to be non-null; an empty value adds no status
                    // condition at all.
                    if (CurrentStatus.Length > 0)
                    {
                        if (CurrentStatus.Contains(","))
                        {
                            string sList = "";
                            string sSep = "";

                            foreach (string sStatus in CurrentStatus.Split(",".ToCharArray()))
                            {
                                sList += sSep + "\"" + sStatus + "\"";
                                sSep = " or ";
                            }
                            // Uses the indexer rather than Add, so this replaces any status
                            // condition the caller supplied.
                            oFilterValues[sStatusFieldName] = sList;
                        }
                        else
                        {
                            oFilterValues[sStatusFieldName] = "\"" + CurrentStatus + "\"";
                        }
                    }
                    // With a placeholder, the pending group comes from approvalType rather than
                    // CurrentPending. The text before and after "#@#" is used as bounds; for
                    // ApprovalSelection "Approve #@# items" the bounds passed are "Approve " and "
                    // items".
                    if (ApprovalSelection.Contains("#@#"))
                    {
                        string sPendingGroup = approvalType.GetTextBetween(ApprovalSelection.GetTextBefore("#@#"), 
                            ApprovalSelection.GetTextAfter("#@#"));
                        // Asterisks on both sides let the pending field match when the group
                        // appears anywhere within the field's value.
                        oFilterValues[sPendingFieldName] = "\"*" + sPendingGroup + "*\"";
                    }
                    else
                    {
                        // CurrentPending is only used when ApprovalSelection has no placeholder.
                        if (CurrentPending.Length > 0)
                        {
                            oFilterValues[sPendingFieldName] = "\"*" + CurrentPending + "*\"";
                        }
                    }
                    break;

                default:
                    if (CurrentStatus.Length > 0)
                    {
                        if (CurrentStatus.Contains(","))
                        {
                            string sList = "";
                            foreach (string sStatus in CurrentStatus.Split(",".ToCharArray()))
                            {
                                sList += (sList.Length > 0 ? ", " : "") + "'" + sStatus + "'";
                            }
                            oFilterValues[sStatusFieldName] = " in (" + sList + ")";
                        }
                        else
                        {
                            // The exact literal "NULL" is the only way to ask for an empty status
                            // in the SQL-style branch.
                            if (CurrentStatus.Equals("NULL"))
                            {
                                oFilterValues[sStatusFieldName] = "IS NULL ";
                            }
                            else
                            {
                                oFilterValues[sStatusFieldName] = " = '" + CurrentStatus + "'";
                            }
                        }
                    }
                    // This branch ignores the "#@#" placeholder. It uses Add, so a caller filter
                    // that already holds the pending field name makes this throw
                    // ArgumentException.
                    if (CurrentPending.Length > 0)
                    {
                        oFilterValues.Add(sPendingFieldName, "like '%" + CurrentPending + "%'");
                    }
                    break;
            }

            // Example: if the status field already maps to "\"Open\"" and an entry for that field
            // parses to X, the result is "(\"Open\") and (X)". A new field is simply added.
            if (!string.IsNullOrEmpty(AddlFieldFilter))
            {
                foreach (string sAddl in AddlFieldFilter.Split(";".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
                {
                    string sField = sAddl.GetTextBefore("~");
                    string sValue = RulesetEntity.ParseTokens(sAddl.GetTextAfter("~"));
                    if (oFilterValues.ContainsKey(sField))
                    {
                        string sCurrentValue = oFilterValues[sField];

                        oFilterValues[sField] = "(" + sCurrentValue + ") and (" + sValue + ")";
                    }
                    else
                    {
                        oFilterValues.Add(sField, sValue);
                    }
                }
            }

            return (oFilterValues);
        }

        /// <summary>
        /// Every listed entity type goes through the same GetApproverList call with the filter from
        /// GetFilterFieldValues. SystemEntitySupport must implement IALMSystemEntitySupport or the
        /// cast throws InvalidCastException.
        /// </summary>
        public List<IApproverViewEntityItem> GetApproverViewEntityList(string approvalType, List<string> fields,
            Dictionary<string, string> filter, int perPage, int pageNumber)
        {
            _logger.Trace("GetApproverViewEntityList::approvalType(" + Log4NetExtensions.LogParam(approvalType) + ")  fields(" + Log4NetExtensions.LogParam(fields) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")  perPage(" + Log4NetExtensions.LogParam(perPage) + ")  pageNumber(" + Log4NetExtensions.LogParam(pageNumber) + ")");
            IStateMachine oStateMachine = RulesetEntity.GetStateMachine(StateMachine);
            string pendingFieldName = RulesetEntity.GetFieldName(oStateMachine.ParallelPendingField);
            string statusFieldName = RulesetEntity.GetFieldName(oStateMachine.StatusField);
            switch (RulesetEntity.RulesetEntityType)
            {
                case "Req":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName, 
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "Component":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "Resource":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "Test":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "TestSet":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "Run":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

                case "Defect":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverList(fields, pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter), perPage, pageNumber, ActionName);

            }

            // Any unlisted entity type yields null instead of a list.
            return (null);
        }

        /// <summary>
        /// Mirrors GetApproverViewEntityList but asks for a count; unlisted entity types return -1.
        /// </summary>
        public int GetApproverViewEntityCount(string approvalType, Dictionary<string, string> filter)
        {
            _logger.Trace("GetApproverViewEntityCount::approvalType(" + Log4NetExtensions.LogParam(approvalType) + ")  filter(" + Log4NetExtensions.LogParam(filter) + ")");
            IStateMachine oStateMachine = RulesetEntity.GetStateMachine(StateMachine);
            string pendingFieldName = RulesetEntity.GetFieldName(oStateMachine.ParallelPendingField);
            string statusFieldName = RulesetEntity.GetFieldName(oStateMachine.StatusField);
            switch (RulesetEntity.RulesetEntityType)
            {
                case "Req":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "Component":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "Resource":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "Test":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "TestSet":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "Run":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

                case "Defect":
                    return ((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).GetApproverListCount(pendingFieldName,
                        statusFieldName, GetFilterFieldValues(approvalType, filter));

            }

            return (-1);
        }

        /// <summary>
        /// Returns (Value, Display) pairs. With ParallelGroups parsing to "QA,Dev" and
        /// ApprovalSelection "Approve #@#", it yields ("Approve QA", …) and ("Approve Dev", …), but
        /// only for groups where IsInGroup is true. Without a placeholder it returns the single raw
        /// pair with no group check.
        /// </summary>
        public List<(string, string)> ApproverViewSelections()
        {
            _logger.Trace("ApproverViewSelections::");
            List<(string Value, string Display)> oList = new List<(string Value, string Display)>();

            if (ApprovalSelection.Contains("#@#"))
            {
                string sGroupParsed = RulesetEntity.ParseTokens(ParallelGroups);
                string[] sGroups = sGroupParsed.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string sGroup in sGroups)
                {
                    if (RulesetEntity.SystemEntitySupport.IsInGroup(sGroup))
                        oList.Add((ApprovalSelection.Replace("#@#", sGroup), OverrideDisplay.Replace("#@#", sGroup)));
                }
            }
            else
            {
                oList.Add((ApprovalSelection, OverrideDisplay));
            }

            return (oList);
        }

        /// <summary>
        /// Accepts selText if it exactly and case-sensitively equals the display or selection text,
        /// either as written or expanded for any parsed group. Unlike ApproverViewSelections, no
        /// IsInGroup check is made. The display and selection placeholders are tested
        /// independently.
        /// </summary>
        public bool IsApproverViewSelect(string selText)
        {
            _logger.Trace("IsApproverViewSelect::selText(" + Log4NetExtensions.LogParam(selText) + ")");

            if (OverrideDisplay.Contains("#@#"))
            {
                string sGroupParsed = RulesetEntity.ParseTokens(ParallelGroups);
                string[] sGroups = sGroupParsed.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string sGroup in sGroups)
                {
                    if (OverrideDisplay.Replace("#@#", sGroup).Equals(selText)) return (true);
                }
            }

            if (OverrideDisplay.Equals(selText)) return (true);

            if (ApprovalSelection.Contains("#@#"))
            {
                string sGroupParsed = RulesetEntity.ParseTokens(ParallelGroups);
                string[] sGroups = sGroupParsed.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);

                foreach (string sGroup in sGroups)
                {
                    if (ApprovalSelection.Replace("#@#", sGroup).Equals(selText)) return (true);
                }
            }

            if (ApprovalSelection.Equals(selText)) return (true);

            return (false);
        }

        #region IPersist Interface

        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace("DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");
            // The element must come from XML loaded with line info; otherwise both numbers read as
            // 0.
            IXmlLineInfo lineInfo = passEl;
            fileLine = string.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);
            ActionName = passEl.GetAttributeString("actionName");
            ParallelGroups = passEl.GetAttributeString("parallelGroups");
            ApprovalSelection = passEl.GetAttributeString("approvalSelection");
            OverrideDisplay = passEl.GetAttributeString("overrideDisplay");
            StateMachine = passEl.GetAttributeString("stateMachine");
            CurrentStatus = passEl.GetAttributeString("currentStatus");
            CurrentPending = passEl.GetAttributeString("currentPending");
            AddlFieldFilter = passEl.GetAttributeString("addlFieldFilter");
            // The UID is taken from the XML through DiffHelper, replacing the one made in the
            // constructor.
            UID = DiffHelper.GetUIDFromXml(passEl, this);
            // Only "comments" and "visibleSupport" children are read; any other child element is
            // ignored.
            foreach (XElement itemEl in passEl.Elements())
            {
                switch (itemEl.Name.LocalName)
                {
                    case "comments":
                        // The first child node must be text. CDATA works because XCData derives
                        // from XText, and DoSaveXML writes it that way. Bare line feeds are
                        // widened to CR LF.
                        Comments = (itemEl.FirstNode as XText).Value.Replace("\n", "\r\n");
                        break;

                    case "visibleSupport":
                        // A new ExecutableSupport is built so the loaded rules replace the
                        // constructor's default instance.
                        VisibleSupport = new ExecutableSupport("ALM", RulesetEntity);
                        VisibleSupport.DoLoadXML(itemEl);
                        break;
                }
            }
        }

        public string FileLine
        {
            get { return (fileLine); }
            private set { fileLine = value; }
        }

        /// <summary>
        /// Writes the same attribute names that DoLoadXML reads, so a save-then-load round trip
        /// restores the settings. The uid attribute is left out when excludeUID is true.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(System.Xml.XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");
            writer.WriteStartElement("approverView");
            writer.WriteAttributeString("actionName", ActionName);
            writer.WriteAttributeString("parallelGroups", ParallelGroups);
            writer.WriteAttributeString("approvalSelection", ApprovalSelection);
            writer.WriteAttributeString("overrideDisplay", OverrideDisplay);
            writer.WriteAttributeString("stateMachine", StateMachine);
            writer.WriteAttributeString("currentStatus", CurrentStatus);
            writer.WriteAttributeString("currentPending", CurrentPending);
            writer.WriteAttributeString("addlFieldFilter", AddlFieldFilter);
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }

            // Empty or null comments produce no element, which loads back as a null Comments.
            if (Comments != null && Comments.Length > 0)
            {
                writer.WriteStartElement("comments");
                writer.WriteCData(Comments);
                writer.WriteEndElement();
            }

            // The wrapper element is written here, while VisibleSupport writes only its own
            // content inside it.
            writer.WriteStartElement("visibleSupport");
            VisibleSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        #endregion IPersist Interface

        #region IDiff Interface

        /// <summary>
        /// Last ApproverView passed to DoCompare; it is reused when DoCompare is later called with
        /// null.
        /// </summary>
        ApproverView compareObject = null;

        /// <summary>
        /// A null argument falls back to the remembered partner; with none, the view is just marked
        /// different. Both views need GenerateDiffHash called first, since DiffHash is compared
        /// with Equals. Their UIDs must match, or CantCompareRulesetsException is thrown.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");

            if (passedCompare == null)
            {
                if (compareObject != null) passedCompare = compareObject;
                else
                {
                    IsDiff = true;
                    return;
                }
            }

            _logger.Trace("DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
            
            if (passedCompare is ApproverView)
            {
                // Set before the UID check, so a thrown mismatch still leaves this view marked
                // different.
                IsDiff = true;
                ApproverView compareView = (ApproverView)passedCompare;
                compareObject = compareView;

                if (!compareView.UID.Equals(UID)) throw new CantCompareRulesetsException("UID's of ApproverView's don't match");

                if (!compareView.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    // Only a difference is pushed to the partner; on a match the partner's flag is
                    // left as it was.
                    compareView.IsDiff = true;
                }
                else
                {
                    IsDiff = false;
                }
                // The child comparison always runs here, whatever the value of recursive; the flag
                // is only passed on.
                VisibleSupport.DoCompare(compareView.VisibleSupport, recursive);
            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare ApproverView to non-ApproverView");
            }
        }

        public string UID { get; private set; }

        public string DiffHash { get; private set; }

        /// <summary>
        /// The hash input is the eight settings strings appended in a fixed order. Comments is not
        /// included, so editing comments alone never makes two views differ. VisibleSupport is
        /// hashed only when recursive is true.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
            var builder = new StringBuilder();
            builder.Append(ActionName);
            builder.Append(ApprovalSelection);
            builder.Append(OverrideDisplay);
            builder.Append(ParallelGroups);
            builder.Append(StateMachine);
            builder.Append(CurrentStatus);
            builder.Append(CurrentPending);
            builder.Append(AddlFieldFilter);

            DiffHash = DiffHelper.InitHash(builder);

            if (recursive)
            {
                VisibleSupport.GenerateDiffHash(recursive);
            }
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// A view never compared counts as DIFFERENT. CHILD_DIFF means this view's own hash
        /// matched, but its VisibleSupport did not come back SAME.
        /// </summary>
        public DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            if (IsDiff || !HasCompareObject()) return (DiffType.DIFFERENT);
            if (VisibleSupport.GetDiffType() != DiffType.SAME) return (DiffType.CHILD_DIFF);
            return (DiffType.SAME);
        }

        public virtual IDiff CompareObject
        {
            get
            {
                return (compareObject);
            }
        }

        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");
            return (compareObject != null);
        }

        /// <summary>
        /// IsDiff is not reset, and with no partner left, GetDiffType reports DIFFERENT until the
        /// next DoCompare.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            compareObject = null;
            VisibleSupport.ClearCompareObject();
        }

        #endregion IDiff Interface

        #region ITagListener Interface

        /// <summary>
        /// Tag list renames and removals only trace; no setting here changes.
        /// </summary>
        public void TagListRename(string origTagListName, string newTagListName)
        {
            _logger.Trace("TagListRename::origTagListName(" + Log4NetExtensions.LogParam(origTagListName) + ")  newTagListName(" + Log4NetExtensions.LogParam(newTagListName) + ")");
        }

        public void TagListRemove(string tagListName)
        {
            _logger.Trace("TagListRemove::tagListName(" + Log4NetExtensions.LogParam(tagListName) + ")");
        }

        /// <summary>
        /// Only the "Groups" tag list matters, and only an exact match of the whole CurrentPending
        /// value is renamed; ParallelGroups is left unchanged.
        /// </summary>
        public void TagRename(string tagListName, string origTagValue, string newTagValue)
        {
            _logger.Trace("TagRename::tagListName(" + Log4NetExtensions.LogParam(tagListName) + ")  origTagValue(" + Log4NetExtensions.LogParam(origTagValue) + ")  newTagValue(" + Log4NetExtensions.LogParam(newTagValue) + ")");

            if (tagListName.Equals("Groups"))
            {
                if (CurrentPending.Equals(origTagValue)) CurrentPending = newTagValue;
            }
        }

        /// <summary>
        /// Clearing to "" removes the pending condition from the filters GetFilterFieldValues
        /// builds.
        /// </summary>
        public void TagRemove(string tagListName, string tagValue)
        {
            _logger.Trace("TagRemove::tagListName(" + Log4NetExtensions.LogParam(tagListName) + ")  tagValue(" + Log4NetExtensions.LogParam(tagValue) + ")");

            if (tagListName.Equals("Groups"))
            {
                if (CurrentPending.Equals(tagValue)) CurrentPending = "";
            }
        }

        #endregion ITagListener Interface

        #region IStateListener Interface

        /// <summary>
        /// The match is on the whole value, so a list such as "Open,Review" is not updated when
        /// "Open" is renamed.
        /// </summary>
        public void stateRename(string origStateName, string newStateName)
        {
            _logger.Trace("stateRename::origStateName(" + Log4NetExtensions.LogParam(origStateName) + ")  newStateName(" + Log4NetExtensions.LogParam(newStateName) + ")");
            if (CurrentStatus.Equals(origStateName))
            {
                CurrentStatus = newStateName;
            }
        }

        /// <summary>
        /// An empty CurrentStatus drops the status condition from later filters.
        /// </summary>
        public void stateRemove(string stateName)
        {
            _logger.Trace("stateRemove::stateName(" + Log4NetExtensions.LogParam(stateName) + ")");
            if (CurrentStatus.Equals(stateName))
            {
                CurrentStatus = "";
            }
        }
        #endregion IStateListener Interface

        #endregion Methods
    }
}

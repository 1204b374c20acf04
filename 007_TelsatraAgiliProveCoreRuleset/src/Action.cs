/*
 * Represents one named action of a ruleset entity, holding its name, display text, comments and
 * entity-exclusive flag, and handing rule checks, verifications and consequences to an
 * IExecutableSupport. It reads itself from an XElement and writes itself as an "action" element,
 * and the nested "executableSupport" element is passed to the support in both directions. For
 * diffing, GenerateDiffHash has to run on both sides before DoCompare, because DoCompare compares
 * DiffHash strings. DoCompare stores the counterpart, and GetDiffType and HasCompareObject then
 * read it. ClearCompareObject drops the counterpart here and in the support.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset {
    [AnalyzeLogging]
    public class Action : IAction, IPersist, IDiff, ISearchable {
        /// <summary>
        /// The constructor either creates this support or takes it as an argument, and it is
        /// attached to the same entity as the action.
        /// </summary>
        protected IExecutableSupport executableSupport;
        /// <summary>
        /// Filled only by DoLoadXML as "line : position", for example "12 : 5"; it stays null for
        /// actions built in code.
        /// </summary>
        private string fileLine;
        /// <summary>
        /// The counterpart from the last DoCompare, reused when DoCompare is called again with
        /// null.
        /// </summary>
        private Action compareObject;
        public string Name { get; set; }
        public string Comments { get; set; }
        public string DisplayText { get; set; }
        public bool EntityExclusive { get; set; }
        public IRulesetEntity RulesetEntity { get; private set; }
        public IExecutableSupport ExecutableSupport { get {
                return executableSupport;
            } }

        public Action(IRulesetEntity rulesetEntity) : base() {
            _logger.Trace("<constructor>Action::rulesetEntity(" + rulesetEntity.LogParam() + ")");
            this.Name = "";
            this.Comments = "";
            this.DisplayText = "";
            this.RulesetEntity = rulesetEntity;
            executableSupport = new ExecutableSupport("Action", rulesetEntity);
            // A fresh UID for actions built in code; DoLoadXML replaces it with the one read from
            // the element.
            UID = DiffHelper.NewUID();
        }
        public Action(IRulesetEntity rulesetEntity, IExecutableSupport executableSupport) : base() {
            _logger.Trace("<constructor>Action::rulesetEntity(" + rulesetEntity.LogParam() + ")  executableSupport(" + executableSupport.LogParam() + ")");
            this.Name = "";
            this.Comments = "";
            this.DisplayText = "";
            this.RulesetEntity = rulesetEntity;
            this.executableSupport = executableSupport;
            // The supplied support is re-pointed at this action's entity, so the caller's object
            // is changed.
            executableSupport.RulesetEntity = rulesetEntity;
            UID = DiffHelper.NewUID();
        }
        public bool CheckRules() {
            _logger.Trace("CheckRules::");
            return this.executableSupport.CheckRules(false);
        }
        public void ExecuteVerifications() {
            _logger.Trace("ExecuteVerifications::");
            this.executableSupport.ExecuteVerifications();
        }
        public void ExecuteConsequences() {
            _logger.Trace("ExecuteConsequences::");
            this.executableSupport.ExecuteConsequences();
        }
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl) {
            _logger.Trace("DoLoadXML::passEl(" + passEl.LogParam() + ")");
            // XElement implements IXmlLineInfo; both numbers are 0 unless the document was loaded
            // with line info.
            IXmlLineInfo xmlLineInfo = passEl;
            fileLine = xmlLineInfo.LineNumber + " : " + xmlLineInfo.LinePosition;
            this.Name = passEl.GetAttributeString("name");
            this.DisplayText = passEl.GetAttributeString("displayText");
            string entityExclusiveString = passEl.GetAttributeString("entityExclusive");
            bool temp = false;
            // Any value bool.TryParse rejects leaves the flag false; the "True"/"False" written by
            // DoSaveXML parses back.
            bool.TryParse(entityExclusiveString, out temp);
            EntityExclusive = temp;
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            // Child elements other than the two below are ignored.
            foreach (XElement obj in passEl.Elements()) {
                switch (obj.Name.LocalName) {
                    case "comments":
                        // CDATA read back as XCData still matches XText. XML parsing turns line
                        // breaks into "\n", so a saved "a\r\nb" reads as "a\nb" and is restored
                        // here to "a\r\nb".
                        this.Comments = (obj.FirstNode as XText).Value.Replace("\n", "\r\n");
                        break;
                    case "executableSupport":
                        // Loads into the support that already exists instead of replacing it.
                        this.executableSupport.DoLoadXML(obj);
                        break;
                }
            }
        }
        public string FileLine { get => fileLine; private set => fileLine = value; }
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID) {
            _logger.Trace("DoSaveXML::writer(" + writer.LogParam() + ")  excludeUID(" + excludeUID.LogParam() + ")");
            writer.WriteStartElement("action");
            writer.WriteAttributeString("name", this.Name);
            writer.WriteAttributeString("displayText", this.DisplayText);
            // excludeUID also goes down to the support, so no uid attributes are written anywhere
            // in the subtree.
            if (!excludeUID) {
                writer.WriteAttributeString("uid", UID);
            }
            writer.WriteAttributeString("entityExclusive", EntityExclusive.ToString());
            // The comments element is written only when non-empty; on load, a missing element
            // leaves Comments unchanged.
            if (this.Comments.Length > 0) {
                writer.WriteStartElement("comments");
                writer.WriteCData(this.Comments);
                writer.WriteEndElement();
            }
            // The wrapper element is opened here and the support writes only its contents, which
            // mirrors DoLoadXML handing that element to the support.
            writer.WriteStartElement("executableSupport");
            this.executableSupport.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        public void DoCompare(object passedCompare, bool recursive = true) {
            _logger.Trace("DoCompare::passedCompare(" + passedCompare.LogParam() + ")  recursive(" + recursive.LogParam() + ")");
            // A null argument reuses the stored counterpart; without one, the action is marked
            // different and nothing is compared.
            if (passedCompare == null) {
                if (compareObject != null) {
                    passedCompare = this.compareObject;
                } else {
                    IsDiff = true;
                    return;
                }
            }
            if (passedCompare is Action) {
                // Set before the UID check, so a UID mismatch leaves this action marked different
                // and the counterpart already stored.
                IsDiff = true;
                Action a2 = (Action)passedCompare;
                compareObject = a2;
                if (!a2.UID.Equals(UID)) {
                    throw new CantCompareRulesetsException("UID's of Action's don't match");
                }
                // On a mismatch both sides are flagged; on a match only this side is cleared, and
                // the counterpart's flag is left as it was.
                if (!a2.DiffHash.Equals(DiffHash)) {
                    IsDiff = true;
                    a2.IsDiff = true;
                } else {
                    IsDiff = false;
                }
                if (recursive) {
                    this.ExecutableSupport.DoCompare(a2.ExecutableSupport, recursive);
                }
            } else {
                throw new CantCompareRulesetsException("Trying to compare Action to non-Action object");
            }
        }
        public string UID { get; private set; }
        public string DiffHash { get; private set; }

        public void GenerateDiffHash(bool recursive) {
            _logger.Trace("GenerateDiffHash::recursive(" + recursive.LogParam() + ")");
            StringBuilder sb= new StringBuilder();
            // Only these four fields feed the hash; UID and the support are left out, and the
            // support gets its own hash when recursive is true.
            sb.Append(Name);
            sb.Append(DisplayText);
            sb.Append(EntityExclusive.ToString());
            sb.Append(Comments);
            DiffHash = DiffHelper.InitHash(sb);
            if (recursive) {
                this.ExecutableSupport.GenerateDiffHash(recursive);
            }
        }
        public bool IsDiff { get; private set; }
        public virtual DiffType GetDiffType() {
            _logger.Trace("GetDiffType::");
            // An action never compared counts as DIFFERENT; CHILD_DIFF means only the support
            // differs.
            if (IsDiff || !HasCompareObject()) {
                return DiffType.DIFFERENT;
            }
            if (this.ExecutableSupport.GetDiffType() != DiffType.SAME) {
                return DiffType.CHILD_DIFF;
            }
            return DiffType.SAME;
        }
        public virtual IDiff CompareObject {
            get { return compareObject; }
        }
        public bool HasCompareObject() {
            _logger.Trace("HasCompareObject::");
            return compareObject != null;
        }
        public void ClearCompareObject() {
            _logger.Trace("ClearCompareObject::");
            // IsDiff keeps its last value; only the counterpart links are removed.
            this.compareObject = null;
            this.executableSupport.ClearCompareObject();
        }
        [ExcludeFromCodeCoverage]
        public bool search(SearchType oSearchType, string sSearch) {
            _logger.Trace("search::oSearchType(" + oSearchType.LogParam() + ")  sSearch(" + sSearch.LogParam() + ")");
            bool bRet = false;
            // Matching is case-insensitive across the three text fields; other search types return
            // false.
            if (oSearchType == SearchType.TEXT) {
                if (Name.Contains(sSearch, System.StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                if (Comments.Contains(sSearch, System.StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
                if (DisplayText.Contains(sSearch, System.StringComparison.OrdinalIgnoreCase)) {
                    return true;
                }
            }
            return bRet;
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}

/*
 * Implements the context-level ruleset entity, which holds a set of named executable supports and
 * supports no entity actions. Loading clears the supports and rebuilds one per "executableSupport"
 * child. Saving writes the uid and those children into an element the caller has already opened.
 * DoCompare pairs supports with the other entity's by UID and flags both sides when one has no
 * match, and GetDiffType then reports the result. The system entity support is kept in a
 * thread-static field, so setting it through any instance affects every instance on the same
 * thread.
 */
using Telsatra.Analyzer.Log;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using System;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset {
    [AnalyzeLogging]
    public class ContextRulesetEntity : AbstractRulesetEntity {
        public const string NAME = "CONTEXT_RULESET_ENTITY";
        /// <summary>
        /// Each thread has its own copy, which is null on that thread until SetSystemEntitySupport
        /// is called there.
        /// </summary>
        [ThreadStatic]
        private static ISystemEntitySupport systemEntitySupport = null;
        private string fileLine;
        private bool isDiff;
        private ContextRulesetEntity compareObject;

        public ContextRulesetEntity(IRulesetContext rulesetContext) : base() {
            _logger.Trace("<constructor>ContextRulesetEntity::rulesetContext(" + rulesetContext.LogParam() + ")");
            InitAbstract(rulesetContext);
        }
        public override string Name => NAME;
        public override string Label => "Context Ruleset Entity";
        public override string RulesetEntityType => NAME;
        public override ISystemEntitySupport SystemEntitySupport {
            get {
                return systemEntitySupport;
            }
        }
        public override void SetSystemEntitySupport(ISystemEntitySupport systemEntitySupport) {
            _logger.Trace("SetSystemEntitySupport::systemEntitySupport(" + systemEntitySupport.LogParam() + ")");
            ContextRulesetEntity.systemEntitySupport = systemEntitySupport;
        }
        public override bool ExecuteAction(String actionName) {
            _logger.Trace("ExecuteAction::actionName(" + actionName.LogParam() + ")");
            // Context entities have no actions, so every call throws.
            throw new NotSupportedException("ContextRulesetEntity does not support entity actions.");
        }

        public override void DoLoadXML(XElement passEl) {
            _logger.Trace("DoLoadXML::passEl(" + passEl.LogParam() + ")");
            IXmlLineInfo xmlLineInfo = passEl;
            fileLine = xmlLineInfo.LineNumber + " : " + xmlLineInfo.LinePosition;

            // Clearing first makes a reload replace the supports instead of adding to them.
            executableSupports.Clear();
            uid = DiffHelper.GetUIDFromXml(passEl, this);
            
            foreach (XElement obj in passEl.Elements()) {
                switch (obj.Name.LocalName) {
                    case "executableSupport":
                        // The support name comes from the "name" attribute that DoSaveXML writes,
                        // so names round-trip.
                        IExecutableSupport es = new ExecutableSupport(obj.GetAttributeString("name"), this);
                        es.DoLoadXML(obj);
                        AddExecutableSupport(es);
                        break;
                }
            }
        }
        public string FileLine { get => fileLine; private set => fileLine = value; }
        /// <summary>
        /// No start element is written here; the caller must have one open so that the uid
        /// attribute can be written before the child elements.
        /// </summary>
        public override void DoSaveXML(XmlWriter writer, bool excludeUID) {
            _logger.Trace("DoSaveXML::writer(" + writer.LogParam() + ")  excludeUID(" + excludeUID.LogParam() + ")");
            if (!excludeUID) {
                writer.WriteAttributeString("uid", UID);
            }
            foreach (IExecutableSupport x in executableSupports.Values) {
                writer.WriteStartElement("executableSupport");
                writer.WriteAttributeString("name", x.Name);
                x.DoSaveXML(writer, excludeUID);
                writer.WriteEndElement();
            }
        }
        public override void DoCompare(object passedCompare, bool recursive = true) {
            _logger.Trace("DoCompare::passedCompare(" + passedCompare.LogParam() + ")  recursive(" + recursive.LogParam() + ")");
            // A null argument reuses the stored counterpart; without one, the entity is marked
            // different and nothing is compared.
            if (passedCompare == null) {
                if (compareObject != null) {
                    passedCompare = this.compareObject;
                } else {
                    this.isDiff = true;
                    return;
                }
            }
            if (passedCompare is ContextRulesetEntity) {
                // Set before the UID check, so a mismatch throws with this entity already marked
                // different and c2 already stored.
                this.isDiff = true;
                ContextRulesetEntity c2 = (ContextRulesetEntity)passedCompare;
                this.compareObject = c2;
                if (!c2.UID.Equals(this.UID)) {
                    throw new CantCompareRulesetsException("UID's of ContextRulesetEntity's don't match");
                }
                if (!c2.DiffHash.Equals(DiffHash)) {
                    this.isDiff = true;
                    c2.isDiff = true;
                } else {
                    this.isDiff = false;
                }
                if (recursive) {
                    // Only this entity's supports are walked and each looks up a counterpart with
                    // the same UID, so a support that exists only in c2 is not visited by this
                    // loop.
                    foreach (var sup in this.executableSupports.Values) {
                        var ces = c2.executableSupports.Values.FirstOrDefault(m => m.UID.Equals(sup.UID));
                        if (ces != null) {
                            sup.DoCompare(ces, recursive);
                        } else {
                            // If a support has no counterpart, this entity is marked different
                            // and the other side is marked different as well.
                            this.isDiff = true;
                            // compareObject is c2 here, assigned above.
                            this.compareObject.isDiff = true;
                        }
                    }
                }
            } else {
                throw new CantCompareRulesetsException("Trying to compare ContextRulesetEntity to non-ContextRulesetEntity");
            }
        }
        public override bool IsDiff {
            get {
                return isDiff;
            }
        }

        public override DiffType GetDiffType() {
            _logger.Trace("GetDiffType::");
            if (IsDiff || !HasCompareObject()) {
                return DiffType.DIFFERENT;
            }

            // The first support that is not SAME makes the result CHILD_DIFF.
            foreach (IExecutableSupport x in executableSupports.Values) {
                if (x.GetDiffType() != DiffType.SAME) {
                    return DiffType.CHILD_DIFF;
                }
            }

            return DiffType.SAME;
        }
        public override IDiff CompareObject {
            get { return compareObject; }
        }
        public override bool HasCompareObject() {
            _logger.Trace("HasCompareObject::");
            return compareObject != null;
        }
        public override void ClearCompareObject() {
            _logger.Trace("ClearCompareObject::");
            // IsDiff keeps its last value; only the counterpart links are removed.
            this.compareObject = null;
            foreach (IExecutableSupport x in executableSupports.Values) {
                x.ClearCompareObject();
            }
        }
        public override void WriteDocumentation(TextWriter tw) {
            _logger.Trace("WriteDocumentation::tw(" + tw.LogParam() + ")");
            tw.WriteLine("Context Entity");
            foreach (var sup in GetExecutableSupportNames()) {
                var es = this.GetExecutableSupport(sup);
                // PadLeft(30) right-aligns each name in 30 characters, so "Init" becomes 26 spaces
                // plus "Init : " and then the digest; longer names are not cut.
                tw.WriteLine(es.Name.PadLeft(30) + " : " + SimpleDocumentationHelper.GetMd5(es));
            }
            // The project parameters of the ruleset context get their own digest line after the
            // supports.
            tw.WriteLine("Project Parameters".PadLeft(30) + " : " + SimpleDocumentationHelper.GetMd5(this.RulesetContext.projectParamList));
        }

        private static log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}

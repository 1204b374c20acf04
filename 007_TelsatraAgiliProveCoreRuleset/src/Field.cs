/*
 * Models one field entry of a ruleset. It reads and writes a "field" XML element holding map and
 * field names, a use-default-rules flag, comments and four ExecutableSupport children, and it
 * answers whether the field is visible or editable. The constructor builds default children and a
 * fresh UID, and DoLoadXML then replaces whatever values and children the element contains.
 * Diffing runs in steps: GenerateDiffHash on both sides, then DoCompare, which links the
 * counterpart and sets IsDiff, then GetDiffType, which rolls up the children's results.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.Core.Ruleset {
    [AnalyzeLogging]
    public class Field : IField, IPersist, IDiff {
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);
        public const string XMLRef = "field";
        /// <summary>
        /// Handed to each ExecutableSupport at the moment it is created, so a child keeps whatever
        /// value this field held then; nothing in this class assigns it.
        /// </summary>
        public IRulesetEntity RulesetEntity;
        /// <summary>
        /// Holds "line : position" of the source element, set by DoLoadXML; null for a field that
        /// was never loaded.
        /// </summary>
        private string fileLine;
        /// <summary>
        /// Counterpart from the last DoCompare, reused when DoCompare is later called with null.
        /// </summary>
        private Field compareObject;
        private IFieldMapping fieldMapping;

        public string MapName { get; set; }

        public string FieldName { get; set; }

        public string Comments { get; set; }

        public bool VisibleDefault { get; set; }

        public IExecutableSupport Visible { get; set; }

        public bool UseDefaultRules { get; set; }

        public bool EditableDefault { get; set; }

        public IExecutableSupport Editable { get; set; }

        public IExecutableSupport FieldCanChange { get; set; }

        public IExecutableSupport FieldChange { get; set; }
        
        /// <summary>
        /// Builds default children so a field can be saved, evaluated and diffed even when its XML
        /// lacks some of the child elements.
        /// </summary>
        public Field(IFieldMapping fieldMapping) {
            Log4NetExtensions.Trace(_logger, "<constructor>Field::fieldMapping(" + Log4NetExtensions.LogParam(fieldMapping) + ")");
            VisibleDefault = true;
            EditableDefault = true;
            UseDefaultRules = false;
            this.fieldMapping = fieldMapping;
            Visible = new ExecutableSupport("FIELD_VISIBLE", RulesetEntity) {
                DoVerifications = false,
                DoConsequences = false
            };
            Editable = new ExecutableSupport("FIELD_EDITABLE", RulesetEntity) {
                DoVerifications = false,
                DoConsequences = false
            };
            FieldCanChange = new ExecutableSupport("FIELD_CANCHANGE", RulesetEntity) {
                DoRules = false
            };
            FieldChange = new ExecutableSupport("FIELD_Change", RulesetEntity) {
                DoVerifications = false,
                DoRules = false
            };
            UID = DiffHelper.NewUID();
        }

        /// <summary>
        /// Passes null, so when UseDefaultRules is on the field mapping decides.
        /// </summary>
        public bool isEditable() {
            Log4NetExtensions.Trace(_logger, "isEditable::");
            return isEditable(null);
        }

        /// <summary>
        /// With UseDefaultRules on, the caller's value wins and null falls back to the mapping, so
        /// isEditable(false) gives false whatever the Editable rules say. Otherwise EditableDefault
        /// is handed to Editable.CheckRules.
        /// </summary>
        public bool isEditable(bool? defaultEditable) {
            Log4NetExtensions.Trace(_logger, "isEditable::defaultEditable(" + Log4NetExtensions.LogParam(defaultEditable) + ")");
            if (UseDefaultRules) {
                if (!defaultEditable.HasValue) return fieldMapping.isEditable();
                return defaultEditable.Value;
            }
            return Editable.CheckRules(EditableDefault);
        }

        /// <summary>
        /// Unlike isEditable, this ignores UseDefaultRules and always goes through the Visible
        /// rules.
        /// </summary>
        public bool isVisible() {
            Log4NetExtensions.Trace(_logger, "isVisible::");
            return Visible.CheckRules(VisibleDefault);
        }

        [SuppressMessage("ReSharper", "MethodTooLong")]
        [SuppressMessage("ReSharper", "CyclomaticComplexity")]
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl) {
            Log4NetExtensions.Trace(_logger, "DoLoadXML::passEl(" + Log4NetExtensions.LogParam(passEl) + ")");
            // XElement implements IXmlLineInfo; both numbers are 0 unless the document was loaded
            // with line info.
            IXmlLineInfo lineInfo = passEl;
            fileLine = $"{lineInfo.LineNumber} : {lineInfo.LinePosition}";
            MapName = passEl.GetAttributeString("mapName");
            FieldName = passEl.GetAttributeString("fieldName");

            var useDefaultRulesValue = passEl.GetAttributeString("useDefaultRules");
            // An empty attribute means false; any other text that is not "true"/"false"
            // (case-insensitive) makes Boolean.Parse throw.
            UseDefaultRules = !useDefaultRulesValue.Equals("") && Boolean.Parse(useDefaultRulesValue);

            // Replaces the UID generated in the constructor, so loaded fields keep identities that
            // DoCompare can match.
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            // Reset first so a missing comments element yields an empty string rather than a
            // previous value.
            Comments = "";
            // Unknown child names are skipped; if a name repeats, the later element overwrites the
            // earlier one.
            foreach (XElement el in passEl.Elements()) {
                switch (el.Name.LocalName) {
                    case "comments":
                        // The first node must be text or CDATA (XCData derives from XText); lone
                        // "\n" line ends become "\r\n".
                        Comments = (el.FirstNode as XText).Value.Replace("\n", "\r\n");
                        break;

                    case "visible":
                        // The "default" attribute is required here; a missing or non-boolean value
                        // throws.
                        VisibleDefault = Boolean.Parse(el.GetAttributeString("default"));
                        // A fresh child is built rather than reloading the existing one, so no
                        // state from the constructor's default carries over.
                        Visible = new ExecutableSupport("FIELD_VISIBLE", RulesetEntity) {
                            DoVerifications = false,
                            DoConsequences = false
                        };
                        Visible.DoLoadXML(el);
                        break;

                    case "editable":
                        EditableDefault = Boolean.Parse(el.GetAttributeString("default"));
                        Editable = new ExecutableSupport("FIELD_EDITABLE", RulesetEntity) {
                            DoVerifications = false,
                            DoConsequences = false
                        };
                        Editable.DoLoadXML(el);
                        break;

                    case "fieldCanChange":
                        FieldCanChange = new ExecutableSupport("FIELD_CANCHANGE", RulesetEntity) {
                            DoRules = false
                        };
                        FieldCanChange.DoLoadXML(el);
                        break;

                    case "fieldChange":
                        FieldChange = new ExecutableSupport("FIELD_Change", RulesetEntity) {
                            DoVerifications = false,
                            DoRules = false
                        };
                        FieldChange.DoLoadXML(el);
                        break;
                }
            }
        }

        public string FileLine {
            get { return fileLine; }
            private set { fileLine = value; }
        }

        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID) {
            Log4NetExtensions.Trace(_logger, "DoSaveXML::writer(" + Log4NetExtensions.LogParam(writer) + ")  excludeUID(" + Log4NetExtensions.LogParam(excludeUID) + ")");
            // Child elements are written in the order DoLoadXML recognises, and all four are
            // always written, so a saved field reloads with the same children.
            writer.WriteStartElement(XMLRef);

            writer.WriteAttributeString("mapName", MapName);

            writer.WriteAttributeString("fieldName", FieldName );
            // bool.ToString gives "True"/"False", which Boolean.Parse accepts on load.
            writer.WriteAttributeString("useDefaultRules", UseDefaultRules.ToString());
            if (!excludeUID) {
                writer.WriteAttributeString("uid", UID);
            }


            // Written as CDATA and only when non-empty; on reload an absent element becomes "".
            if (Comments != null && Comments.Length > 0) {
                writer.WriteStartElement("comments");
                writer.WriteCData(Comments);
                writer.WriteEndElement();
            }

            writer.WriteStartElement("visible");
            writer.WriteAttributeString("default", VisibleDefault.ToString());
            Visible.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteStartElement("editable");
            writer.WriteAttributeString("default", EditableDefault.ToString());
            Editable.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteStartElement("fieldCanChange");
            FieldCanChange.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteStartElement("fieldChange");
            FieldChange.DoSaveXML(writer, excludeUID);
            writer.WriteEndElement();

            writer.WriteEndElement();
        }

        /// <summary>
        /// Expects GenerateDiffHash to have run on both fields, since only the stored hashes are
        /// compared. Null reuses the remembered counterpart, or marks this field different if there
        /// is none.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true) {
            Log4NetExtensions.Trace(_logger, "DoCompare::passedCompare(" + Log4NetExtensions.LogParam(passedCompare) + ")  recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
            if (passedCompare == null) {
                if (compareObject != null) {
                    passedCompare = compareObject;
                } else {
                    IsDiff = true;
                    return;
                }
            }

            if (passedCompare is Field) {
                // Set before the UID check, so a mismatch that throws still leaves this field
                // marked different.
                IsDiff = true;
                Field compare = (Field)passedCompare;
                compareObject = compare;
                // Fields are paired by UID; comparing two unrelated fields is an error, not a
                // difference.
                if (!compare.UID.Equals(UID)) throw new CantCompareRulesetsException("UID's of Field's don't match");
                // Only the counterpart's flag is raised here; a match never clears its IsDiff.
                if (!compare.DiffHash.Equals(DiffHash)) {
                    IsDiff = true;
                    compare.IsDiff = true;
                } else {
                    IsDiff = false;
                }
                // Children are compared pairwise, each with the matching child of the counterpart.
                if (recursive) {
                    Visible.DoCompare(compare.Visible, recursive);
                    Editable.DoCompare(compare.Editable, recursive);
                    FieldCanChange.DoCompare(compare.FieldCanChange, recursive);
                    FieldChange.DoCompare(compare.FieldChange, recursive);
                }
            } else {
                throw new CantCompareRulesetsException("Trying to compare Field to non-Field object");
            }
        }

        public string UID { get; private set; }
        public string DiffHash { get; private set; }

        /// <summary>
        /// The hash covers only this field's own values, not child content; child changes show up
        /// through GetDiffType as CHILD_DIFF. Booleans append as "True"/"False" and null strings
        /// append nothing, so a null and an empty Comments hash alike.
        /// </summary>
        public void GenerateDiffHash(bool recursive) {
            Log4NetExtensions.Trace(_logger, "GenerateDiffHash::recursive(" + Log4NetExtensions.LogParam(recursive) + ")");
            StringBuilder sb = new StringBuilder();
            sb.Append(MapName);
            sb.Append(FieldName);
            sb.Append(UseDefaultRules);
            sb.Append(EditableDefault);
            sb.Append(VisibleDefault);
            sb.Append(Comments);
            DiffHash = DiffHelper.InitHash(sb);
            if (recursive) {
                Visible.GenerateDiffHash(recursive);
                Editable.GenerateDiffHash(recursive);
                FieldCanChange.GenerateDiffHash(recursive);
                FieldChange.GenerateDiffHash(recursive);
            }
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// A field never compared counts as DIFFERENT; otherwise the first child that is not SAME,
        /// checked in fixed order, gives CHILD_DIFF.
        /// </summary>
        public virtual DiffType GetDiffType() {
            Log4NetExtensions.Trace(_logger, "GetDiffType::");
            if (IsDiff || !HasCompareObject()) {
                return DiffType.DIFFERENT;
            }

            if (Visible.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            if (Editable.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            if (FieldCanChange.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            if (FieldChange.GetDiffType() != DiffType.SAME) return DiffType.CHILD_DIFF;
            return DiffType.SAME;
        }

        public virtual IDiff CompareObject {
            get { return compareObject; }
        }

        public bool HasCompareObject() {
            Log4NetExtensions.Trace(_logger, "HasCompareObject::");
            return compareObject != null;
        }

        /// <summary>
        /// Unlinks the whole subtree; IsDiff flags are left as they were.
        /// </summary>
        public void ClearCompareObject() {
            Log4NetExtensions.Trace(_logger, "ClearCompareObject::");
            compareObject = null;
            Visible.ClearCompareObject();
            Editable.ClearCompareObject();
            FieldCanChange.ClearCompareObject();
            FieldChange.ClearCompareObject();
        }

        public override string ToString() {
            Log4NetExtensions.Trace(_logger, "ToString::");
            // Falls back to an empty string when MapName is null.
            return  MapName ?? "";
        }

    }
}

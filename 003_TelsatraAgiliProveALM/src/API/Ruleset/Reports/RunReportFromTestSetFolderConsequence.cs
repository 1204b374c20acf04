/*
 * Defines a test-set ruleset consequence that holds settings for a run report and builds that
 * report on commit: watermark and PDF flags, a last-run-only choice, header and footer lines, and
 * extra run and step field names. The constructor registers the parameters. The four list-valued
 * ones are edited through modal dialogs in delegateFunction, and populateControlValueDelegate
 * shows the same summary text without a dialog. DoSaveAddlXML and DoLoadAddlXML round-trip those
 * lists, so their element names must stay in step. Commit acts only for the HPINTEGRATION client
 * type: it asks a data extension for a file path and opens that file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports {
    class RunReportFromTestSetFolderConsequence : AbstractConsequence {
        public const String SHORT_DESC = "Run Report From Test Set Folder";

        public const string LONG_DESC = "Create a Run Report\r\n";
        public const bool OBSOLETE = true;
        
        public const string PARAM_Watermark = "watermark";
        public const string PARAM_PDF = "pdf";
        public const string PARAM_LastRunOnly = "lastRunOnly";
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// The comparisons are exact and case-sensitive, so only "ALM" with "TestSet" enables the
        /// module; a null system throws rather than returning false.
        /// </summary>
        public static bool IsModuleEnabled(String system, string rulesetEntityType) {
            return system.Equals("ALM") && rulesetEntityType.Equals("TestSet");
        }
        /// <summary>
        /// The ITM_ names are both parameter names and delegate tags. The run and step names are
        /// also reused as XML element names, while header and footer lines are saved under
        /// "HeaderLines" and "FooterLines".
        /// </summary>
        private const string ITM_HeaderLines = "headerLines";
        public List<CHeaderFooterLine> _lstHeaderLines;
        private const string ITM_FooterLines = "footerLines";
        public List<CHeaderFooterLine> _lstFooterLines;
        private const string ITM_AddlRunFields = "AddlRunFields";
        public List<String> _lstAddlRunFields;
        private const string ITM_AddlStepFields = "AddlStepFields";
        public List<String> _lstAddlStepFields;

        public RunReportFromTestSetFolderConsequence()
            : base() {
            this._lstHeaderLines = new List<CHeaderFooterLine>();
            this._lstFooterLines = new List<CHeaderFooterLine>();
            this._lstAddlRunFields = new List<string>();
            this._lstAddlStepFields = new List<string>();

            // The checkbox defaults are stored as the string form of false, "False".
            base.RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(PARAM_PDF, false.ToString(), "As PDF File", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            // The combobox starts on "#LastRunOnly#" and offers that or "#AllRuns#"; a blank value
            // raises a warning instead of being ignored.
            base.RegisterParam(PARAM_LastRunOnly, "#LastRunOnly#", "Last Run Only", ParamEditorType.COMBOBOX, ParamBlankAction.WarnOnBlank, "#LastRunOnly#","#AllRuns#");

            // These delegate parameters have empty defaults because their real values live in the
            // four lists; the editor's text comes from delegateFunction.
            base.RegisterParam(ITM_HeaderLines, "", "Header Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(ITM_FooterLines, "", "Footer Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(ITM_AddlRunFields, "", "Additional Run Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            base.RegisterParam(ITM_AddlStepFields, "", "Additional Step Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString() {
            return SHORT_DESC;
        }

        public override void PreCommit() {
        }
        public override void Commit() {
            String path;

            // The cast throws if the system support is not IALMAgiliProveSupport. AGILIPROVE and
            // any client type without a case do nothing.
            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    // The extension is named by its full type name and receives this consequence
                    // as its only argument. Its result must be a string, or the cast throws.
                    path = (String)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReportFromTestSetFolderOtaExtension", new object[] { this });

                    try {
                        // Process.Start is given the returned path as-is. A failure is rethrown as
                        // a plain Exception carrying the path and the original message, without
                        // the original as inner exception.
                        Process.Start(path);
                    } catch (Exception e) {
                        throw new Exception("Couldn't start file '" + path + "'. \r\n\r\n" + e.Message);
                    }
                    break;
                case ALMClientType.AGILIPROVE:
                    break;
            }
        }

        /// <summary>
        /// The editor's Tag picks which list to edit, and the returned text becomes the editor's
        /// summary; an unmatched tag gives "Unknown".
        /// </summary>
        public override string delegateFunction(ICtlDelegateEditor ed) {
            if (ed.Tag.Equals(ITM_AddlRunFields)) {
                // Run fields and step fields are both offered from the "Run" entity's field
                // mapping and are told apart only by the "RN_" or "ST_" prefix.
                AbstractRulesetEntity entity = (AbstractRulesetEntity)this.RulesetEntity.RulesetContext.GetRulesetEntity("Run");
                DlgAddlFields dlg = new DlgAddlFields(entity.FieldMapping, this._lstAddlRunFields, "RN_");
                dlg.Text = "Additional Run Fields";
                // The dialog result is not checked here. The count is read from the same list
                // instance that was passed to the dialog, unlike header and footer lines, whose
                // list is replaced only on OK.
                DialogResult rslt = dlg.ShowDialog();
                return this._lstAddlRunFields.Count + " Fields Defined.";
            } else if (ed.Tag.Equals(ITM_AddlStepFields)) {
                AbstractRulesetEntity entity = (AbstractRulesetEntity)this.RulesetEntity.RulesetContext.GetRulesetEntity("Run");
                DlgAddlFields dlg = new DlgAddlFields(entity.FieldMapping, this._lstAddlStepFields, "ST_");
                dlg.Text = "Additional Step Fields";
                DialogResult rslt = dlg.ShowDialog();
                return this._lstAddlStepFields.Count + " Fields Defined.";
            } else if(ed.Tag.Equals(ITM_HeaderLines)) {
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Header Lines", this._lstHeaderLines);
                DialogResult rslt = dlg.ShowDialog();
                // On OK the list is replaced by the dialog's list; on Cancel the previous list and
                // its count stay as they were.
                if (rslt == DialogResult.OK)
                    this._lstHeaderLines = dlg.getList();
                return this._lstHeaderLines.Count + " Items Defined.";
            } else if (ed.Tag.Equals(ITM_FooterLines)) {
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Footer Lines", this._lstFooterLines);
                DialogResult rslt = dlg.ShowDialog();
                if (rslt == DialogResult.OK)
                    this._lstFooterLines = dlg.getList();
                return this._lstFooterLines.Count + " Items Defined.";
            } 

            return "Unknown";
        }

        /// <summary>
        /// Gives the same summary strings as delegateFunction without opening a dialog, so the two
        /// methods must keep matching wording.
        /// </summary>
        public override string populateControlValueDelegate(string sName, Control ctrl) {
            if (sName.Equals(ITM_AddlRunFields)) {
                return this._lstAddlRunFields.Count + " Fields Defined.";
            } else if (sName.Equals(ITM_AddlStepFields)) {
                return this._lstAddlStepFields.Count + " Fields Defined.";
            } else if (sName.Equals(ITM_HeaderLines)) {
                return this._lstHeaderLines.Count + " Items Defined.";
            } else if (sName.Equals(ITM_FooterLines)) {
                return this._lstFooterLines.Count + " Items Defined.";
            }
            return "Unknown";
        }

        /// <summary>
        /// Writes four wrapper elements in a fixed order, and each list is written even when empty.
        /// For example, run fields ["A","B"] become AddlRunFields holding two FldInfo elements with
        /// FieldName "A" and "B"; an empty list gives just an empty AddlRunFields element.
        /// </summary>
        protected override void DoSaveAddlXML(XmlWriter writer) {
            writer.WriteStartElement(ITM_AddlRunFields);
            foreach (String fld in this._lstAddlRunFields) {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", fld);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement(ITM_AddlStepFields);
            foreach (String fld in this._lstAddlStepFields) {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", fld);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("HeaderLines");
            // Each header or footer line becomes one HeaderFooterLine element with Left, Center
            // and Right attributes. The same element name is used inside both wrappers, so only
            // the wrapper tells the two lists apart.
            foreach (CHeaderFooterLine line in this._lstHeaderLines) {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", line._sLeft);
                writer.WriteAttributeString("Center", line._sCenter);
                writer.WriteAttributeString("Right", line._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("FooterLines");
            foreach (CHeaderFooterLine line in this._lstFooterLines) {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", line._sLeft);
                writer.WriteAttributeString("Center", line._sCenter);
                writer.WriteAttributeString("Right", line._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            // The base content is written after the four lists, and DoLoadAddlXML likewise calls
            // the base class last.
            base.DoSaveAddlXML(writer);
        }

        protected override void DoLoadAddlXML(XElement passEl) {

            // All four lists are reset before reading, so loading replaces the current state. A
            // missing wrapper element leaves its list empty instead of keeping old entries.
            this._lstHeaderLines = new List<CHeaderFooterLine>();
            this._lstFooterLines = new List<CHeaderFooterLine>();
            this._lstAddlRunFields = new List<string>();
            this._lstAddlStepFields = new List<string>();

            if (passEl.Elements(ITM_AddlRunFields).Count() > 0) {
                // Element returns the first matching wrapper, so if the XML held two AddlRunFields
                // elements only the first would be read.
                XElement fldListEl = passEl.Element(ITM_AddlRunFields);
                foreach (XElement fldEl in fldListEl.Elements("FldInfo")) {
                    String fld = fldEl.GetAttributeString("FieldName");
                    this._lstAddlRunFields.Add(fld);
                }
            }

            if (passEl.Elements(ITM_AddlStepFields).Count() > 0) {
                XElement fldListEl = passEl.Element(ITM_AddlStepFields);
                foreach (XElement fldEl in fldListEl.Elements("FldInfo")) {
                    String fld = fldEl.GetAttributeString("FieldName");
                    this._lstAddlStepFields.Add(fld);
                }
            }

            if (passEl.Elements("HeaderLines").Count() > 0) {
                XElement lineListEl = passEl.Element("HeaderLines");
                foreach (XElement lineEl in lineListEl.Elements("HeaderFooterLine")) {
                    // A new CHeaderFooterLine is made for each element so that list entries never
                    // share an instance.
                    CHeaderFooterLine line = new CHeaderFooterLine();
                    line._sLeft = lineEl.GetAttributeString("Left");
                    line._sCenter = lineEl.GetAttributeString("Center");
                    line._sRight = lineEl.GetAttributeString("Right");
                    this._lstHeaderLines.Add(line);
                }
            }
            // Footer lines are parsed exactly like header lines and differ only in the wrapper
            // name read.
            if (passEl.Elements("FooterLines").Count() > 0) {
                XElement lineListEl = passEl.Element("FooterLines");
                foreach (XElement lineEl in lineListEl.Elements("HeaderFooterLine")) {
                    CHeaderFooterLine line = new CHeaderFooterLine();
                    line._sLeft = lineEl.GetAttributeString("Left");
                    line._sCenter = lineEl.GetAttributeString("Center");
                    line._sRight = lineEl.GetAttributeString("Right");
                    this._lstFooterLines.Add(line);
                }
            }


            base.DoLoadAddlXML(passEl);
        }
    }
}

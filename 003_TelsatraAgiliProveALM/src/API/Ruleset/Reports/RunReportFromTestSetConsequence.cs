/*
 * Holds the settings for a report on the runs of an ALM Test Set and, on commit, produces that
 * report and opens the resulting file. Beside the watermark and PDF checkboxes it has a
 * lastRunOnly text parameter and four DELEGATE parameters whose content sits in public lists.
 * Those lists are edited through dialogs in delegateFunction, summarised for the UI by
 * populateControlValueDelegate, and round-tripped through the ruleset XML by DoSaveAddlXML and
 * DoLoadAddlXML. Commit acts only for the HPINTEGRATION client, passing this object to a data
 * extension found by type name and opening the file name it returns. Field choices are taken from
 * the context's Run entity, not from the Test Set.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Prepare a Run Report consequence for the runs of a Test Set using Telsatra Reporting
    /// </summary>
    class RunReportFromTestSetConsequence : AbstractConsequence
    {
        /// <summary>
        /// Logger keyed on this class's full name, resolved through reflection when the type is
        /// initialised.
        /// </summary>
        static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        // ITM_ for code - no defaults initialized here
        // Parameter Names
        public const string SHORT_DESC  = "Run Report From Test Set";
        public const string LONG_DESC   = "Create a Run Report\r\n";
        public const bool OBSOLETE      = true;


        // Strings used in OTA Definition   + ITM_<xx> elsewhere
        public const string PARAM_Watermark     = "watermark";
        public const string PARAM_PDF           = "pdf";
        /// <summary>
        /// Parameter key for the last-run option; unlike watermark and pdf, it is registered as a
        /// text box.
        /// </summary>
        public const string PARAM_LastRunOnly   = "lastRunOnly";


        /// <summary>
        /// Keys for the four DELEGATE parameters; each is paired with the public list that follows
        /// it and holds that parameter's content, since the registered default is empty.
        /// </summary>
        private const string ITM_HeaderLines    = "headerLines";
        public List<CHeaderFooterLine> _lstHeaderLines;

        private const string ITM_FooterLines    = "footerLines";
        public List<CHeaderFooterLine> _lstFooterLines;

        /// <summary>
        /// Run field names picked in the dialog; the key doubles as the XML element name.
        /// </summary>
        private const string ITM_AddlRunFields    = "AddlRunFields";
        public List<string> _lstAddlRunFields;

        private const string ITM_AddlStepFields    = "AddlStepFields";
        public List<string> _lstAddlStepFields;

        public static bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            // True only for system "ALM" with entity type "TestSet", compared ordinally and
            // case-sensitively; a null system throws NullReferenceException.
            return (system.Equals("ALM") && rulesetEntityType.Equals("TestSet"));
        }

        public RunReportFromTestSetConsequence() : base()
        {
            // Lists begin empty so that Count and enumeration work for the UI summaries and for
            // saving before any load; a new instance shows "0 Items Defined." for headers.
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlRunFields = new List<String>();
            _lstAddlStepFields = new List<String>();

            // IParametrizable and IConfigurable basic data elements - customers can edit the RS Definition for these Param/Config items
            RegisterParam(PARAM_Watermark, false.ToString(),        "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            // Checkbox defaults are false.ToString(), the string "False".
            RegisterParam(PARAM_PDF, false.ToString(),              "As PDF File", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);
            // The default is the literal "#LastRunOnly#", stored as text like any other text-box
            // value.
            RegisterParam(PARAM_LastRunOnly, "#LastRunOnly#",       "Last Run Only", ParamEditorType.TEXTBOX, ParamBlankAction.IgnoreBlank);

            // These four have no text value; editing goes through delegateFunction with the key in
            // ed.Tag.
            RegisterParam(ITM_HeaderLines, "", "Header Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            RegisterParam(ITM_FooterLines, "", "Footer Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            RegisterParam(ITM_AddlRunFields, "", "Additional Run Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            RegisterParam(ITM_AddlStepFields, "", "Additional Step Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }
        
        /// <summary>
        /// No preparation step; the report is produced in Commit.
        /// </summary>
        public override void PreCommit()
        {
        }

        public override void Commit()
        {
            // Only HPINTEGRATION does any work; AGILIPROVE and every other client type fall
            // through to break. The cast to IALMSystemSupport throws if the system support is of
            // another type.
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    {
                        // The Test Set extension is found by its full type name and given this
                        // consequence as its only argument, so it receives every setting,
                        // including lastRunOnly and the lists; the returned object is cast to
                        // string and treated as the report's file path.
                        string filename = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RunReportFromTestSetOtaExtension", new object[] { this });

                        try
                        {
                            // With a bare path, Process.Start uses the shell, which opens the file
                            // in the program associated with its extension.
                            System.Diagnostics.Process.Start(filename);
                        }
                        catch (System.Exception ex)
                        {
                            // A launch failure becomes a plain Exception whose message quotes the
                            // file name, then a blank line, then the cause's message.
                            throw new Exception("Couldn't start file '" + filename + "'. \r\n\r\n" + ex.Message);
                        }
                    }

                    break;

                case ALMClientType.AGILIPROVE:
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Handles the button of each DELEGATE parameter; ed.Tag is the key, and the returned
        /// string becomes the summary beside the button. An unmatched key yields "Unknown".
        /// </summary>
        public override string delegateFunction(ICtlDelegateEditor ed)
        {
            if (ed.Tag.Equals(ITM_AddlRunFields))
            {
                // RulesetDefinition tree
                AbstractRulesetEntity re = (AbstractRulesetEntity)this.RulesetEntity.RulesetContext.GetRulesetEntity("Run");

                // The entity here is a Test Set, so the field mapping is fetched from the
                // context's "Run" entity instead; the cast fails if that entity is not an
                // AbstractRulesetEntity. The dialog gets the live run list and "RN_", and the
                // count is read after it closes, regardless of the dialog result.
                DlgAddlFields dlg = new DlgAddlFields(re.FieldMapping, _lstAddlRunFields, "RN_");
                dlg.Text = "Additional Run Fields";
                DialogResult dr = dlg.ShowDialog();
                return (_lstAddlRunFields.Count.ToString() + " Fields Defined.");
            }

            else if (ed.Tag.Equals(ITM_AddlStepFields))
            {
                // RulesetDefinition tree
                AbstractRulesetEntity re = (AbstractRulesetEntity)this.RulesetEntity.RulesetContext.GetRulesetEntity("Run");

                // Step fields use the same Run entity mapping, with the step list and "ST_".
                DlgAddlFields dlg = new DlgAddlFields(re.FieldMapping, _lstAddlStepFields, "ST_");
                dlg.Text = "Additional Step Fields";
                DialogResult dr = dlg.ShowDialog();
                return (_lstAddlStepFields.Count.ToString() + " Fields Defined.");
            }

            else if (ed.Tag.Equals(ITM_HeaderLines))
            {
                // The header list is swapped for the dialog's list only when the result is OK, so
                // Cancel keeps the old lines. Two lines and OK returns "2 Items Defined.".
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Header Lines", _lstHeaderLines);
                DialogResult dr = dlg.ShowDialog();
                if (dr == DialogResult.OK)
                    _lstHeaderLines = dlg.getList();

                return (_lstHeaderLines.Count.ToString() + " Items Defined.");
            }

            else if (ed.Tag.Equals(ITM_FooterLines))
            {
                // Same as the header branch, applied to footer lines.
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Footer Lines", _lstFooterLines);
                DialogResult dr = dlg.ShowDialog();
                if (dr == DialogResult.OK)
                    _lstFooterLines = dlg.getList();

                return (_lstFooterLines.Count.ToString() + " Items Defined.");
            }

            return "Unknown";
        }

        /// <summary>
        /// Return data for DELEGATE UI elements.  
        /// Printed next to the button on initial UI - white space present if nothing special with 'sName'
        /// </summary>
        public override string populateControlValueDelegate(string sName, System.Windows.Forms.Control ctrl)
        {
            // Returns the texts that delegateFunction produces after editing, so the first display
            // matches later ones; other names give "Unknown".
            if (sName.Equals(ITM_AddlRunFields))
                return _lstAddlRunFields.Count.ToString() + " Fields Defined.";
            else if (sName.Equals(ITM_AddlStepFields))
                return _lstAddlStepFields.Count.ToString() + " Fields Defined.";


            else if (sName.Equals(ITM_HeaderLines))
                return _lstHeaderLines.Count.ToString() + " Items Defined.";

            else if (sName.Equals(ITM_FooterLines))
                return _lstFooterLines.Count.ToString() + " Items Defined.";

            return "Unknown";
        }

        protected override void DoSaveAddlXML(XmlWriter writer)
        {
            // Writes each run field as a FldInfo child carrying a FieldName attribute; an empty
            // list still writes the empty AddlRunFields element, and duplicate names are kept.
            writer.WriteStartElement(ITM_AddlRunFields);
            foreach (string sStepField in _lstAddlRunFields)
            {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", sStepField);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement(ITM_AddlStepFields);
            foreach (string sStepField in _lstAddlStepFields)
            {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", sStepField);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Header and footer lines go under "HeaderLines" and "FooterLines", whose case differs
            // from the parameter keys; DoLoadAddlXML reads these exact names. Each line stores its
            // Left, Center and Right texts as attributes.
            writer.WriteStartElement("HeaderLines");
            foreach (CHeaderFooterLine cLine in _lstHeaderLines)
            {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", cLine._sLeft);
                writer.WriteAttributeString("Center", cLine._sCenter);
                writer.WriteAttributeString("Right", cLine._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("FooterLines");
            foreach (CHeaderFooterLine cLine in _lstFooterLines)
            {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", cLine._sLeft);
                writer.WriteAttributeString("Center", cLine._sCenter);
                writer.WriteAttributeString("Right", cLine._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Base data follows the four elements written above.
            base.DoSaveAddlXML(writer);
        }

        protected override void DoLoadAddlXML(XElement passEl)
        {
            // Resetting all four lists before reading means a section absent from the XML ends up
            // empty rather than holding earlier entries.
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlRunFields = new List<String>();
            _lstAddlStepFields = new List<String>();

            // Checking Count first keeps Element from returning null; only the first matching
            // element is read if several exist.
            if (passEl.Elements(ITM_AddlRunFields).Count() > 0)
            {
                XElement xEl = passEl.Element(ITM_AddlRunFields);
                foreach (XElement el in xEl.Elements("FldInfo"))
                {
                    string sTemp = el.GetAttributeString("FieldName");
                    _lstAddlRunFields.Add(sTemp);
                }
            }

            if (passEl.Elements(ITM_AddlStepFields).Count() > 0)
            {
                XElement xEl = passEl.Element(ITM_AddlStepFields);
                foreach (XElement el in xEl.Elements("FldInfo"))
                {
                    string sTemp = el.GetAttributeString("FieldName");
                    _lstAddlStepFields.Add(sTemp);
                }
            }

            if (passEl.Elements("HeaderLines").Count() > 0)
            {
                XElement xEl = passEl.Element("HeaderLines");
                foreach (XElement el in xEl.Elements("HeaderFooterLine"))
                {
                    // Each line is rebuilt from the same three attribute names that DoSaveAddlXML
                    // writes.
                    CHeaderFooterLine c = new CHeaderFooterLine();
                    c._sLeft = el.GetAttributeString("Left");
                    c._sCenter = el.GetAttributeString("Center");
                    c._sRight = el.GetAttributeString("Right");
                    _lstHeaderLines.Add(c);
                }
            }

            if (passEl.Elements("FooterLines").Count() > 0)
            {
                XElement xEl = passEl.Element("FooterLines");
                foreach (XElement el in xEl.Elements("HeaderFooterLine"))
                {
                    CHeaderFooterLine c = new CHeaderFooterLine();
                    c._sLeft = el.GetAttributeString("Left");
                    c._sCenter = el.GetAttributeString("Center");
                    c._sRight = el.GetAttributeString("Right");
                    _lstFooterLines.Add(c);
                }
            }

            // Base data is loaded last, in the same order as it was saved.
            base.DoLoadAddlXML(passEl);
        }
    }
}

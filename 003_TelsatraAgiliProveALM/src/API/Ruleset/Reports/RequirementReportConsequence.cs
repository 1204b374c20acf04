/*
 * Defines a report step that, on commit, asks an ALM data extension to build a requirement report
 * and then opens the file path it returns. Its layout settings are three lists: header lines,
 * footer lines and additional requirement field names. Delegate-editor dialogs edit these lists,
 * populateControlValueDelegate summarizes them as counts, and DoSaveAddlXML and DoLoadAddlXML
 * write them to extra XML and rebuild them from it. The extension receives this object itself as
 * its only argument. In Commit, only the HP integration client type does any work.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Windows.Forms;

using System.Xml;
using System.Xml.Linq;

using log4net;

using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;

using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;


namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    class RequirementReportConsequence : AbstractConsequence
    {
            #region Constants

            public const String SHORT_DESC = "Requirement Report";
            public const String LONG_DESC =
                "Create a Requirement Report" + "\r\n";

            public const Boolean OBSOLETE = true;

            const String PARAM_HeadingData = "headingData";
            public const String PARAM_Watermark = "watermark";

            /// <summary>
            /// The ITM_ constants are parameter names for the delegate editors. Only
            /// ITM_AddlReqFields is also used as an XML element name. Header and footer lines are
            /// saved under the literals HeaderLines and FooterLines, whose case differs from these
            /// keys.
            /// </summary>
            const String ITM_HeaderLines = "headerLines";
            /// <summary>
            /// The lists are public and handed by reference to the dialogs. The constructor and
            /// DoLoadAddlXML both set them to fresh empty lists before anything fills them.
            /// </summary>
            public List<CHeaderFooterLine> _lstHeaderLines;

            const String ITM_FooterLines = "footerLines";
            public List<CHeaderFooterLine> _lstFooterLines;

            const String ITM_AddlReqFields = "AddlReqFields";
            public List<String> _lstAddlReqFields;

            #endregion

            #region Public Interface

            #region Properties
            /// <summary>
            /// The check is ordinal and case-sensitive: it returns true only for system "ALM" with
            /// entity type "Req". Null arguments throw instead of returning false.
            /// </summary>
            public static Boolean IsModuleEnabled(string system, string rulesetEntityType)
            {
                return system.Equals("ALM") && rulesetEntityType.Equals("Req");
            }
            #endregion

            #region Constructors

        /// <summary>
        /// The lists start empty, so the summaries read "0 Items Defined." and "0 Fields Defined."
        /// until a dialog or a load fills them.
        /// </summary>
        public RequirementReportConsequence()
            : base()
        {
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlReqFields = new List<string>();

            RegisterParam(PARAM_HeadingData, "", "Heading Data"
                        , ParamEditorType.TEXTBOX, ParamBlankAction.WarnOnBlank);
            // The checkbox starts as "False", the string that (false).ToString() produces.
            RegisterParam(PARAM_Watermark, (false).ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_HeaderLines, "", "Header Lines",
                        ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_FooterLines, "", "Footer Lines",
                        ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_AddlReqFields, "", "Additional Requirement Fields",
                                                ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
        }

            #endregion

            #region Overrides
        public override String ToString()
        {
            return SHORT_DESC;
        }

        /// <summary>
        /// There is nothing to prepare here; all the work happens in Commit.
        /// </summary>
        public override void PreCommit()
        {
        }

        public override void Commit()
        {
            // The system support object must implement IALMAgiliProveSupport, or this cast throws
            // InvalidCastException.
            ALMClientType clientType = ((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType;

            switch (clientType)
            {
                case ALMClientType.HPINTEGRATION:
                    // The extension is chosen by this type-name string and gets this consequence
                    // as its single argument. Its result is cast to String, so a return value of
                    // any other type throws InvalidCastException.
                    String strPDF = (String)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.RequirementReportOtaExtension", new object[] { this });

                    try
                    {
                        // Any failure to start the returned path is rethrown as a plain Exception.
                        // Its message carries the path and the original message, but the original
                        // is not attached as an inner exception.
                        System.Diagnostics.Process.Start(strPDF);
                    }
                    catch (Exception exc)
                    {
                        throw new Exception("Couldn't start file '" + strPDF + "'. \r\n\r\n" + exc.Message);
                    }
                    break;
                // AgiliProve and every other client type finish the commit without producing a
                // report.
                case ALMClientType.AGILIPROVE:
                    break;
                default:
                    break;
            }
        }

            /// <summary>
            /// Dispatches on the editor's Tag, and the returned text becomes the editor's summary.
            /// Header and footer lists are replaced only when their dialog returns OK. The
            /// additional-fields count is read from _lstAddlReqFields whatever the dialog result,
            /// so it shows what the dialog left in the list it was given.
            /// </summary>
            public override String delegateFunction(ICtlDelegateEditor ed)
            {
                if (ed.Tag.Equals(ITM_AddlReqFields))
                {
                    AbstractRulesetEntity r = (AbstractRulesetEntity)RulesetEntity;
                    DlgAddlFields dlgAddlFields = new DlgAddlFields(r.FieldMapping, _lstAddlReqFields, "RQ_");
                    dlgAddlFields.Text = "Additional Requirement Fields";
                    DialogResult dialogResult = dlgAddlFields.ShowDialog();

                    return _lstAddlReqFields.Count.ToString() + " Fields Defined.";
                }
                else if (ed.Tag.Equals(ITM_HeaderLines))
                {
                    DlgHeaderFooterLine dlgHeaderLines = new DlgHeaderFooterLine("Header Lines", _lstHeaderLines);
                    DialogResult dialogResult = dlgHeaderLines.ShowDialog();
                    if (dialogResult == DialogResult.OK)
                        _lstHeaderLines = dlgHeaderLines.getList();
                    return _lstHeaderLines.Count.ToString() + " Items Defined.";
                }
                else if (ed.Tag.Equals(ITM_FooterLines))
                {
                    DlgHeaderFooterLine dlgFooterLines = new DlgHeaderFooterLine("Footer Lines", _lstFooterLines);
                    DialogResult dialogResult = dlgFooterLines.ShowDialog();
                    if (dialogResult == DialogResult.OK)
                        _lstFooterLines = dlgFooterLines.getList();
                    return _lstFooterLines.Count.ToString() + " Items Defined.";
                }
                else
                    return "Unknown";
            }

            /// <summary>
            /// Gives the same summaries as delegateFunction, keyed by parameter name and without
            /// opening a dialog. With two header lines it returns "2 Items Defined.", and any other
            /// name gives "Unknown".
            /// </summary>
            public override String populateControlValueDelegate(String sName, System.Windows.Forms.Control ctrl)
            {
                if (sName.Equals(ITM_AddlReqFields))
                    return _lstAddlReqFields.Count.ToString() + " Fields Defined.";
                else if (sName.Equals(ITM_HeaderLines))
                    return _lstHeaderLines.Count.ToString() + " Items Defined.";
                else if (sName.Equals(ITM_FooterLines))
                    return _lstFooterLines.Count.ToString() + " Items Defined.";
                else
                    return "Unknown";
            }

        /// <summary>
        /// Writes three containers in a fixed order, each one present even when its list is empty,
        /// and then lets the base class add its own XML. For one field F and no lines, the output
        /// is an AddlReqFields element holding FldInfo FieldName="F", followed by empty HeaderLines
        /// and FooterLines. These element and attribute names must match the ones DoLoadAddlXML
        /// reads.
        /// </summary>
        protected override void DoSaveAddlXML(XmlWriter writer)
        {
            writer.WriteStartElement(ITM_AddlReqFields);
            foreach (String sTemp in _lstAddlReqFields)
            {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", sTemp);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("HeaderLines");
            foreach (CHeaderFooterLine lProf in _lstHeaderLines)
            {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", lProf._sLeft);
                writer.WriteAttributeString("Center", lProf._sCenter);
                writer.WriteAttributeString("Right", lProf._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("FooterLines");
            foreach (CHeaderFooterLine lProf in _lstFooterLines)
            {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", lProf._sLeft);
                writer.WriteAttributeString("Center", lProf._sCenter);
                writer.WriteAttributeString("Right", lProf._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            base.DoSaveAddlXML(writer);
        }

        /// <summary>
        /// The lists are replaced before reading, so a load discards earlier contents instead of
        /// appending to them. A missing container leaves its list empty, and Element reads only the
        /// first container with each name.
        /// </summary>
        protected override void DoLoadAddlXML(XElement passEl)
        {
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlReqFields = new List<string>();
            if (passEl.Elements(ITM_AddlReqFields).Count() > 0)
            {
                XElement addlEl = passEl.Element(ITM_AddlReqFields);
                foreach (XElement el in addlEl.Elements("FldInfo"))
                {
                    String sFieldName = el.GetAttributeString("FieldName");
                    _lstAddlReqFields.Add(sFieldName);
                }
            }

            if (passEl.Elements("HeaderLines").Count() > 0)
            {
                XElement subEl = passEl.Element("HeaderLines");
                foreach (XElement el in subEl.Elements("HeaderFooterLine"))
                {
                    CHeaderFooterLine lProf = new CHeaderFooterLine();
                    lProf._sLeft = el.GetAttributeString("Left");
                    lProf._sCenter = el.GetAttributeString("Center");
                    lProf._sRight = el.GetAttributeString("Right");
                    _lstHeaderLines.Add(lProf);
                }
            }

            if (passEl.Elements("FooterLines").Count() > 0)
            {
                XElement subEl = passEl.Element("FooterLines");
                foreach (XElement el in subEl.Elements("HeaderFooterLine"))
                {
                    CHeaderFooterLine lProf = new CHeaderFooterLine();
                    lProf._sLeft = el.GetAttributeString("Left");
                    lProf._sCenter = el.GetAttributeString("Center");
                    lProf._sRight = el.GetAttributeString("Right");
                    _lstFooterLines.Add(lProf);
                }
            }
            // The base class loads its part after the lists, in the same order DoSaveAddlXML
            // writes them.
            base.DoLoadAddlXML(passEl);
        }
        
            #endregion
            #endregion

            /// <summary>
            /// Class-wide log4net logger named after this type's full name, taken by reflection
            /// from the declaring type of the static initializer.
            /// </summary>
            static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}

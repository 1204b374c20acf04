using log4net;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data.Enums;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.CoreSpirePdfReporting;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using System.Reflection;
using System.Xml.Linq;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.AgiliProve.Core.API.Extensions;
using System.Diagnostics;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports {

    /// <summary>
    /// Older report consequence, flagged OBSOLETE, that keeps header and footer lines and extra
    /// field lists in its saved XML.
    /// </summary>
    internal class TestPlanReportConsequence : AbstractConsequence {

        /// <summary>
        /// SHORT_DESC must stay unique because it is the key the module is registered under.
        /// </summary>
        public const string SHORT_DESC = "Test Plan Report"; // make it unique so can be registered with the support engine
        public const string LONG_DESC = "Create a Test Plan Report\r\n";
        public const bool OBSOLETE = true;

        /****** Parameters *******/

        public const String PARAM_Watermark = "watermark";             // true gives you a watermark
        public const string PARAM_PDF = "pdf";

        /*********ITEMS ********/

        public List<CHeaderFooterLine> _lstHeaderLines = null;        /* ! Deprecated */
        private const string ITM_HeaderLines = "headerLines";       /* ! Deprecated */
        public List<CHeaderFooterLine> _lstFooterLines = null;        /* ! Deprecated */
        private const string ITM_FooterLines = "footerLines";       /* ! Deprecated */

        public List<string> _lstAddlTestFields = null;
        private const string ITM_AddlTestFields = "AddlTestFields";

        public List<string> _lstAddlStepFields = null;
        private const string ITM_AddlStepFields = "AddlStepFields";

        public static bool IsModuleEnabled(string system, string rulesetEntityType) {
            return system.Equals("ALM") && rulesetEntityType.Equals("Test");
        }

        public TestPlanReportConsequence()
            : base() {

            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlTestFields = new List<string>();
            _lstAddlStepFields = new List<string>();

            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(PARAM_PDF, false.ToString(), "As PDF File", ParamEditorType.CHECKBOX, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_HeaderLines, "", "Header Lines", ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_FooterLines, "", "Footer Lines", ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_AddlTestFields, "", "Additional Test Fields", ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
            RegisterParam(ITM_AddlStepFields, "", "Additional Step Fields", ParamEditorType.DELEGATE, ParamBlankAction.WarnOnBlank);
        }

        public override string ToString() {
            return (SHORT_DESC);
        }

        /// <summary>
        /// Called on scenario level to perform any verifications, 
        /// gives you the ability to change any variables before they are 
        /// committed, if you need to change anything specified on the called
        /// modules then do it here.  In any event you must be done changing things, 
        /// once you leave this call any changes you make will be lost.
        /// </summary>
        public override void PreCommit() {

        }

        private static log4net.ILog _logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType.FullName);

        public override void Commit() {

            // Client types not listed in this switch do nothing.
            switch (((IALMSystemSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType) {
                case ALMClientType.HPINTEGRATION:
                    // what we need to do is call the IntegrationData object, create and pass it to the OTA extension, have it set up the info using the passed in info, and then commit it.
                    string reportPath = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanReportOtaExtension", new object[] { this });
                    try {
                        // Opens the report with the program registered for its file type; failure
                        // is rethrown with the path in the message.
                        Process.Start(reportPath);
                    }
                    catch (Exception ex) {
                        throw new Exception("Couldn't start file '" + reportPath + "'. \r\n\r\n" + ex.Message);
                    }

                    break;

                case ALMClientType.AGILIPROVE:
                    // nothing here, this should never happen  :)  !!
                    break;
            }
        }

        /// <summary>
        /// Called by the RuleEngine when a value editor button is pressed.
        /// </summary>
        /// <param name="ed"></param>
        /// <returns></returns>
        public override string delegateFunction(ICtlDelegateEditor ed) {
            if (ed.Tag.Equals(ITM_AddlTestFields)) {

                AbstractRulesetEntity ruleEntity = (AbstractRulesetEntity)RulesetEntity;

                // The dialog works on the list passed in and is limited to fields with the "TS_"
                // prefix, so the count below reflects edits whatever button the user pressed.
                DlgAddlFields dlg = new DlgAddlFields(ruleEntity.FieldMapping, _lstAddlTestFields, "TS_");
                dlg.Text = "Additional Test Fields";
                DialogResult nDlgRes = dlg.ShowDialog();

                return _lstAddlTestFields.Count.ToString() + " Fields Defined.";
            }
            else if (ed.Tag.Equals(ITM_AddlStepFields)) {

                AbstractRulesetEntity ruleEntity = (AbstractRulesetEntity)RulesetEntity;

                DlgAddlFields dlg = new DlgAddlFields(ruleEntity.FieldMapping, _lstAddlStepFields, "DS_");
                dlg.Text = "Additional Step Fields";
                DialogResult nDlgRes = dlg.ShowDialog();

                return _lstAddlStepFields.Count.ToString() + " Fields Defined.";
            }
            else if (ed.Tag.Equals(ITM_HeaderLines)) {
                // Header and footer lines are replaced only when the dialog returns OK; cancel
                // keeps the previous list.
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Header Lines", _lstHeaderLines);

                DialogResult nDlgRes = dlg.ShowDialog();

                if (nDlgRes == DialogResult.OK) _lstHeaderLines = (dlg.getList());

                return _lstHeaderLines.Count.ToString() + " Items Defined.";
            }
            else if (ed.Tag.Equals(ITM_FooterLines)) {
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Footer Lines", _lstFooterLines);

                DialogResult nDlgRes = dlg.ShowDialog();

                if (nDlgRes == DialogResult.OK) _lstFooterLines = (dlg.getList());

                return _lstFooterLines.Count.ToString() + " Items Defined.";
            }
            else
                return "Unknown";
        }

        /// <summary>
        /// Called by the instance of the RulesEngine when building the UI.  When paramName is one of the
        /// the delegate parameters the use of this method is to populate the text.
        /// </summary>
        /// <param name="sName"></param>
        /// <param name="ctrl"></param>
        /// <returns></returns>
        public override string populateControlValueDelegate(string sName, Control ctrl) {
            // Returned texts must match those from delegateFunction so the button label stays the
            // same before and after editing.
            if (sName.Equals(ITM_AddlTestFields))
                return (_lstAddlTestFields.Count.ToString() + " Fields Defined.");
            else if (sName.Equals(ITM_AddlStepFields))
                return (_lstAddlStepFields.Count.ToString() + " Fields Defined.");
            else if (sName.Equals(ITM_HeaderLines))
                return (_lstHeaderLines.Count.ToString() + " Items Defined.");
            else if (sName.Equals(ITM_FooterLines))
                return (_lstFooterLines.Count.ToString() + " Items Defined.");
            else
                return ("Unknown");
        }

        /// <summary>
        /// Called automatically when saving xml, gives the class the opportunity to work with the passed in XmlWriter object.
        /// Use in conjunction with DoLoadAddlXML to add items that are specific to this class.
        /// </summary>
        /// <param name="writer"></param>
        protected override void DoSaveAddlXML(XmlWriter writer) {
            // Add XML items specific to this class, once opening tag is written the base class will write the base items
            // and then do the closing tag of this class, again using the same writer object.

            writer.WriteStartElement(ITM_AddlTestFields);
            foreach (string sAddlFld in _lstAddlTestFields) {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", sAddlFld);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement(ITM_AddlStepFields);
            foreach (string sAddlFld in _lstAddlStepFields) {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", sAddlFld);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // Element names here must match the ones read in DoLoadAddlXML, or saved lines are
            // lost on reload.
            writer.WriteStartElement("HeaderLines");
            foreach (CHeaderFooterLine line in _lstHeaderLines) {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", line._sLeft);
                writer.WriteAttributeString("Center", line._sCenter);
                writer.WriteAttributeString("Right", line._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            writer.WriteStartElement("FooterLines");
            foreach (CHeaderFooterLine line in _lstFooterLines) {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", line._sLeft);
                writer.WriteAttributeString("Center", line._sCenter);
                writer.WriteAttributeString("Right", line._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // calls the base class writing, MUST be the last line of this function.
            base.DoSaveAddlXML(writer);
        }

        /// <summary>
        /// Called automatically at the end of LoadXML in the base class.  Use this method in conjunction with DoSaveAddlXML.  Use it to
        /// load additional xml items that were added as a result of the DoSaveAddlXML call.
        /// </summary>
        /// <param name="passEl"></param>
        protected override void DoLoadAddlXML(XElement passEl) {

            // Lists are reset first so a reload never appends to earlier contents; missing
            // elements leave them empty.
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlTestFields = new List<string>();
            _lstAddlStepFields = new List<string>();

            // if we have no info we want to set our configuration to the default.
            if (passEl.Elements(ITM_AddlTestFields).Count() > 0) {
                XElement pAddlFld = passEl.Element(ITM_AddlTestFields);
                foreach (var pFld in pAddlFld.Elements("FldInfo")) {
                    string sFieldName = pFld.GetAttributeString("FieldName");

                    _lstAddlTestFields.Add(sFieldName);
                }
            }

            if (passEl.Elements(ITM_AddlStepFields).Count() > 0) {
                XElement pAddlFld = passEl.Element(ITM_AddlStepFields);
                foreach (var pFld in pAddlFld.Elements("FldInfo")) {
                    string sFieldName = pFld.GetAttributeString("FieldName");

                    _lstAddlStepFields.Add(sFieldName);
                }
            }

            if (passEl.Elements("HeaderLines").Count() > 0) {
                XElement pHeaderLines = passEl.Element("HeaderLines");

                foreach (XElement pHFLine in pHeaderLines.Elements("HeaderFooterLine")) {
                    CHeaderFooterLine line = new CHeaderFooterLine();

                    line._sLeft = pHFLine.GetAttributeString("Left");
                    line._sCenter = pHFLine.GetAttributeString("Center");
                    line._sRight = pHFLine.GetAttributeString("Right");

                    _lstHeaderLines.Add(line);
                }
            }

            if (passEl.Elements("FooterLines").Count() > 0) {
                XElement pFooterLines = passEl.Element("FooterLines");

                foreach (XElement pHFLine in pFooterLines.Elements("HeaderFooterLine")) {
                    CHeaderFooterLine line = new CHeaderFooterLine();

                    line._sLeft = pHFLine.GetAttributeString("Left");
                    line._sCenter = pHFLine.GetAttributeString("Center");
                    line._sRight = pHFLine.GetAttributeString("Right");

                    _lstFooterLines.Add(line);
                }
            }

            // Always start off in the derived class, this tells the base class to complete the reading and ends with the closing of the Module elements.
            // If you put this function call anywhere else the loader will pick up the wrong close module elements, throwing the wrong position
            // in the xml file in this case.
            base.DoLoadAddlXML(passEl);
        }
    }

    /// <summary>
    /// One header or footer row with left, center and right text; new rows start with placeholder
    /// labels.
    /// </summary>
    public class CHeaderFooterLine {
        public string _sLeft;
        public string _sCenter;
        public string _sRight;

        public CHeaderFooterLine() {
            _sLeft = "Left";
            _sCenter = "Center";
            _sRight = "Right";
        }

        public override string ToString() {
            // Joined with "~~", for example "Left~~Center~~Right".
            return _sLeft + "~~" + _sCenter + "~~" + _sRight;
        }
    }

    /// <summary>
    /// Option bag for the older report; header and footer lists stay null unless assigned.
    /// </summary>
    internal class TestReportOptions {
        public TDConnection otaTDConn;

        public ITestSystemEntitySupport almTestSystemEntitySupport;
        public AbstractRulesetEntity rulesetEntity = null;
        public List<CHeaderFooterLine> lstHeaderLines = null;
        public List<CHeaderFooterLine> lstFooterLines = null;

        public bool watermark = false;

        public List<string> lstAddlTestFields = new List<string>();
        public List<string> lstAddlStepFields = new List<string>();

        public AttachmentHelper attachmentHelper = null;

        public TestReportOptions() {
        }
    }
}

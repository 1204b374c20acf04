/*
 * Defines a rule consequence that builds a Word report of a test-plan folder. In the integration
 * client it does not build the report itself: Commit asks the entity's system support to run a
 * data extension, named by its full type name, passing this consequence. It then opens the file
 * path that the extension returns. The consequence holds four lists: header lines, footer lines,
 * additional test fields and additional step fields. The user edits them through delegate editor
 * dialogs, DoSaveAddlXML and DoLoadAddlXML persist them as extra XML elements, and the extension
 * reads them directly through the public fields.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.API.Models.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset;
using Telsatra.AgiliProve.Core.Ruleset.Consequences;
using Telsatra.AgiliProve.ALM.API;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using log4net;
using Telsatra.AgiliProve.ALM.Data.Enums;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    /// <summary>
    /// Registers two checkbox params plus four delegate params whose real values are the lists
    /// below, not the stored param strings.
    /// </summary>
    class TestPlanFolderReportConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Test Plan Folder Report";

        public const String LONG_DESC = "Create a Test Plan Folder Report\r\n";
        
        public const bool OBSOLETE = true;




       
        /// <summary>
        /// The match is exact and case-sensitive, so "alm" or "test" is rejected; a null system
        /// throws a NullReferenceException.
        /// </summary>
        static public bool IsModuleEnabled(String system, String rulesetEntityType)
        {
            return system.Equals("ALM") && rulesetEntityType.Equals("Test");
        }

        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);

        public const String PARAM_Watermark       = "watermark";
        public const String PARAM_PDF = "pdf";

        /// <summary>
        /// Each ITM_ constant is used as a param name and also as the editor tag compared in
        /// delegateFunction. The test and step field constants double as XML element names; header
        /// and footer lines are saved under "HeaderLines" and "FooterLines" instead.
        /// </summary>
        private const String ITM_HeaderLines = "headerLines";
        /// <summary>
        /// Public so the report extension can read the lists without copying them; DoLoadAddlXML
        /// and an OK from the header dialog replace the instance.
        /// </summary>
        public List<CHeaderFooterLine> _lstHeaderLines;
        private const String ITM_FooterLines = "footerLines";
        public List<CHeaderFooterLine> _lstFooterLines;

        private const string ITM_AddlTestFields = "AddlTestFields";
        public List<string> _lstAddlTestFields;

        private const string ITM_AddlStepFields = "AddlStepFields";
        public List<string> _lstAddlStepFields;


        public TestPlanFolderReportConsequence()
        {

            // The lists are created before any load so populateControlValueDelegate can always
            // count them; a fresh consequence shows "0 Items Defined.".
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlTestFields = new List<string>();
            _lstAddlStepFields = new List<string>();


            // Defaults are stored as the string form of false, "False", so they can be read back
            // as booleans.
            RegisterParam(PARAM_Watermark, false.ToString(), "Do Watermark", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);

            RegisterParam(PARAM_PDF, false.ToString(), "As PDF File", ParamEditorType.CHECKBOX, ParamBlankAction.IgnoreBlank);

            // DELEGATE params keep an empty default. Their real values live in the lists and are
            // stored through DoSaveAddlXML, not in the param value.
            RegisterParam(ITM_HeaderLines, "", "Header Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            RegisterParam(ITM_FooterLines, "", "Footer Lines", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);

            RegisterParam(ITM_AddlTestFields, "", "Additional Test Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);
            RegisterParam(ITM_AddlStepFields, "", "Additional Step Fields", ParamEditorType.DELEGATE, ParamBlankAction.IgnoreBlank);


        }

        public override string ToString()
        {
            return SHORT_DESC;
        }


        public override void PreCommit()
        {
        }

        /// <summary>
        /// Only the integration client produces a file here; for any other client type the switch
        /// does nothing.
        /// </summary>
        public override void Commit()
        {

            switch (((IALMAgiliProveSupport)RulesetEntity.RulesetContext.SystemSupport).ClientType)
            {
                case ALMClientType.HPINTEGRATION:
                    // The extension is resolved by its full type name string and receives this
                    // consequence as its single parameter. Its result is cast to string, so it
                    // must return the output file path.
                    string testFolderReportOutputFile = (string)((IALMSystemEntitySupport)RulesetEntity.SystemEntitySupport).RunDataExtension("Telsatra.AgiliProve.ALM.API.Ruleset.Reports.TestPlanFolderReportOtaExtension", new object[] { this });

                    try
                    {
                        // Opens the finished document with whatever application the shell
                        // associates with its extension.
                        System.Diagnostics.Process.Start(testFolderReportOutputFile);
                    }
                    catch (System.Exception e)
                    {
                        // Wraps any launch failure in a plain Exception whose message carries the
                        // path and the inner message, so the user sees which file failed.
                        throw new System.Exception("Couldn't start file '" + testFolderReportOutputFile + "'. \r\n\r\n" + e.Message);
                    }

                    break;
                case ALMClientType.AGILIPROVE:
                    //Already handled
                    break;

            }
        }

      

        
        /// <summary>
        /// Called when the user activates a delegate editor. It dispatches on the editor's tag,
        /// shows the matching dialog and returns the summary text the editor displays.
        /// </summary>
        public override string delegateFunction(ICtlDelegateEditor ed)
        {

            if (ed.Tag.Equals(ITM_AddlTestFields))
            {
                AbstractRulesetEntity are = (AbstractRulesetEntity)RulesetEntity;

                // The entity's field mapping and the "TS_" prefix go to the dialog together with
                // the current test field list.
                DlgAddlFields dlg = new DlgAddlFields(are.FieldMapping, _lstAddlTestFields, "TS_");

                dlg.Text = "Additional Test Fields";

                DialogResult dr = dlg.ShowDialog();

                // The count is read from _lstAddlTestFields after the dialog closes. Unlike the
                // header and footer branches, the dialog result is not checked and the field is
                // not reassigned.
                return _lstAddlTestFields.Count.ToString() + " Fields Defined.";
            }
            else
            if (ed.Tag.Equals(ITM_AddlStepFields))
            {
                AbstractRulesetEntity are = (AbstractRulesetEntity)RulesetEntity;

                // Same dialog as for test fields, but with the step field list and the "DS_"
                // prefix.
                DlgAddlFields dlg = new DlgAddlFields(are.FieldMapping, _lstAddlStepFields, "DS_" );

                dlg.Text = "Additional Step Fields";


                DialogResult dr = dlg.ShowDialog();

                return _lstAddlStepFields.Count.ToString() + " Fields Defined.";
            }
            else
            if (ed.Tag.Equals(ITM_HeaderLines))
            {
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Header Lines", _lstHeaderLines);

                DialogResult dr = dlg.ShowDialog();
                // The list is replaced only on OK, so cancelling keeps the previous header lines
                // and their count.
                if (dr == DialogResult.OK) _lstHeaderLines = dlg.getList();

                return _lstHeaderLines.Count.ToString() + " Items Defined.";
            }
            else
            if (ed.Tag.Equals(ITM_FooterLines))
            {
                DlgHeaderFooterLine dlg = new DlgHeaderFooterLine("Footer Lines", _lstFooterLines);

                DialogResult dr = dlg.ShowDialog();
                // As for headers, a cancelled dialog leaves _lstFooterLines unchanged.
                if (dr == DialogResult.OK) _lstFooterLines = dlg.getList();

                return _lstFooterLines.Count.ToString() + " Items Defined.";
            }

            // Returned for any tag that matches none of the four delegate params.
            return "Unknown";
        }

        /// <summary>
        /// Produces the same summary texts as delegateFunction without opening a dialog, so the
        /// editor shows the current state on load; with three header lines it returns "3 Items
        /// Defined.".
        /// </summary>
        public override String populateControlValueDelegate(String sName, System.Windows.Forms.Control ctrl)
        {
            if (sName.Equals(ITM_AddlTestFields)) return _lstAddlTestFields.Count.ToString() + " Fields Defined.";
            else
            if (sName.Equals(ITM_AddlStepFields)) return _lstAddlStepFields.Count.ToString() + " Fields Defined.";
            else
            if (sName.Equals(ITM_HeaderLines)) return _lstHeaderLines.Count.ToString() + " Items Defined.";
            else
            if (sName.Equals(ITM_FooterLines)) return _lstFooterLines.Count.ToString() + " Items Defined.";

            return "Unknown";

        }

         

        /// <summary>
        /// Writes four sibling elements in a fixed order: test fields, step fields, header lines,
        /// footer lines. An empty list still writes its empty wrapper element.
        /// </summary>
        protected override void DoSaveAddlXML(System.Xml.XmlWriter writer)
        {
            writer.WriteStartElement(ITM_AddlTestFields);

            foreach (var _s in _lstAddlTestFields)
            {
                // Each field name becomes its own FldInfo element; a list holding "X" gives
                // <AddlTestFields><FldInfo FieldName="X"/></AddlTestFields>.
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", _s);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            writer.WriteStartElement(ITM_AddlStepFields);

            foreach (var _s in _lstAddlStepFields)
            {
                writer.WriteStartElement("FldInfo");
                writer.WriteAttributeString("FieldName", _s);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();


            writer.WriteStartElement("HeaderLines");

            foreach (CHeaderFooterLine _hfl in _lstHeaderLines)
            {
                // Header and footer lines share the HeaderFooterLine element shape; only the
                // wrapper element tells them apart on load.
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", _hfl._sLeft);
                writer.WriteAttributeString("Center", _hfl._sCenter);
                writer.WriteAttributeString("Right", _hfl._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();



            writer.WriteStartElement("FooterLines");

            foreach (CHeaderFooterLine _hfl in _lstFooterLines)
            {
                writer.WriteStartElement("HeaderFooterLine");
                writer.WriteAttributeString("Left", _hfl._sLeft);
                writer.WriteAttributeString("Center", _hfl._sCenter);
                writer.WriteAttributeString("Right", _hfl._sRight);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();

            // The base class writes its own extra content after these four elements.
            base.DoSaveAddlXML(writer);

        }

        /// <summary>
        /// Rebuilds all four lists from the element written by DoSaveAddlXML, then lets the base
        /// class read its part.
        /// </summary>
        protected override void DoLoadAddlXML(System.Xml.Linq.XElement passEl)
        {
            // The lists are reset first, so loading twice does not append, and a missing wrapper
            // element leaves its list empty.
            _lstHeaderLines = new List<CHeaderFooterLine>();
            _lstFooterLines = new List<CHeaderFooterLine>();
            _lstAddlTestFields = new List<string>();
            _lstAddlStepFields = new List<string>();


            // The existence check stops Element from returning null when the wrapper is absent. If
            // several wrappers share the name, only the first is read.
            if (passEl.Elements(ITM_AddlTestFields).Count() > 0)
            {
                System.Xml.Linq.XElement fDef = passEl.Element(ITM_AddlTestFields);



                foreach (System.Xml.Linq.XElement el in fDef.Elements("FldInfo"))
                {

                    string ss = el.GetAttributeString("FieldName");

                    _lstAddlTestFields.Add(ss);

                }
                
                
                
            }



            if (passEl.Elements(ITM_AddlStepFields).Count() > 0)
            {
                System.Xml.Linq.XElement fDef = passEl.Element(ITM_AddlStepFields);



                foreach (System.Xml.Linq.XElement el in fDef.Elements("FldInfo"))
                {

                    string ss = el.GetAttributeString("FieldName");

                    _lstAddlStepFields.Add(ss);

                }

            }


            // Header lines are looked up under "HeaderLines", matching the save side rather than
            // the ITM_HeaderLines constant.
            if (passEl.Elements("HeaderLines").Count() > 0)
            {
                System.Xml.Linq.XElement fDef = passEl.Element("HeaderLines");



                foreach (System.Xml.Linq.XElement el in fDef.Elements("HeaderFooterLine"))
                {

                    // Each HeaderFooterLine element is rebuilt from its Left, Center and Right
                    // attributes in a new CHeaderFooterLine.
                    CHeaderFooterLine _hfl = new CHeaderFooterLine();

                    _hfl._sLeft = el.GetAttributeString("Left");
                    _hfl._sCenter = el.GetAttributeString("Center");
                    _hfl._sRight = el.GetAttributeString("Right");

                    _lstHeaderLines.Add(_hfl);

                }
            }


            if (passEl.Elements("FooterLines").Count() > 0)
            {
                System.Xml.Linq.XElement fDef = passEl.Element("FooterLines");



                foreach (System.Xml.Linq.XElement el in fDef.Elements("HeaderFooterLine"))
                {

                    CHeaderFooterLine _hfl = new CHeaderFooterLine();

                    _hfl._sLeft = el.GetAttributeString("Left");
                    _hfl._sCenter = el.GetAttributeString("Center");
                    _hfl._sRight = el.GetAttributeString("Right");

                    _lstFooterLines.Add(_hfl);
                }
            }

            base.DoLoadAddlXML(passEl);

        }

    }
}

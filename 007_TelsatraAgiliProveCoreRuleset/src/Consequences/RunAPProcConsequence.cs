/*
 * Runs a named AP proc through ISystemSupport during Commit. The proc name has its tokens
 * expanded, and the parameter values in _dictParameters are token-expanded and serialised to JSON
 * for the ProcExecution. A failed run adds a post-processing message instead of throwing. The
 * parameters are edited in a dialog through the delegate editor hooks and saved or loaded as extra
 * XML elements beside the standard settings.
 */
using System;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Linq;
using System.Collections.Generic;

using Newtonsoft.Json;

using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Models.DAL;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.API.Models;
using Telsatra.AgiliProve.Core.Ruleset.Consequences.UI;
using Telsatra.AgiliProve.Core.API.Interfaces.System;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    public class RunAPProcConsequence : AbstractConsequence
    {
        public const String SHORT_DESC = "Run AP Proc";
        public const String LONG_DESC = "Run the Specified AP Proc on the server.";

        public const String PARAM_APProcName = "apProcName";
        /// <summary>
        /// One key used for the delegate setting, the editor Tag, the summary lookup and the XML
        /// element name.
        /// </summary>
        public const String ITM_Parameters = "parameters";

        public static bool IsModuleEnabled(string system, string rulesetEntityType)
        {
            return true;
        }

        /// <summary>
        /// Name-to-value map edited by the dialog and persisted in XML; SortedDictionary keeps
        /// entries ordered by key with the default string comparer, so saved XML and JSON follow
        /// key order.
        /// </summary>
        public System.Collections.Generic.SortedDictionary<String, String> _dictParameters = new SortedDictionary<string, string>();

        public RunAPProcConsequence()
            : base()
        {
            RegisterParam(PARAM_APProcName, "", "AP Proc Name", Telsatra.AgiliProve.Core.API.Enums.ParamEditorType.TEXTBOX, Telsatra.AgiliProve.Core.API.Enums.ParamBlankAction.ErrorOnBlank);
            RegisterParam(ITM_Parameters, "", "Parameters", API.Enums.ParamEditorType.DELEGATE, API.Enums.ParamBlankAction.IgnoreBlank);
        }

        public override string ToString()
        {
            return SHORT_DESC;
        }

        public override void PreCommit()
        {

        }

        public override void Commit()
        {
            ISystemSupport iss = this.RulesetEntity.SystemEntitySupport.RulesetContext.SystemSupport;

            // The proc identifier may contain tokens and is expanded on each run.
            string sApID = RulesetEntity.ParseTokens(GetParamValue(PARAM_APProcName));
            ProcExecution pe = new ProcExecution();

            pe.SD_ID = sApID;

            Dictionary<String, String> newParams = new Dictionary<string, string>();

            // Values are expanded into a copy, so the stored values keep their tokens for the next
            // run and for saving.
            foreach (var v in _dictParameters)
            {
                newParams.Add(v.Key, RulesetEntity.ParseTokens(v.Value));
            }

            // Produces a flat JSON object; entries Count=5 and Name=x become
            // {"Count":"5","Name":"x"}.
            pe.Parameters = JsonConvert.SerializeObject(newParams);
            pe.User = iss.UserId;

            // A false result is reported as a post-processing message naming the proc, and Commit
            // continues without an exception.
            if (!iss.RunAPProc(pe))
            {
                this.RulesetEntity.RulesetContext.AddPostProcessingMessage(new PostProcessMessage("APProc Name (" + sApID + ") Failed", "", ""));
            }
        }

        /// <summary>
        /// For the parameters editor, opens the dialog modally on the live dictionary and returns a
        /// summary such as "3 Parameters Defined."; any other tag yields "Unknown".
        /// </summary>
        public override string delegateFunction(ICtlDelegateEditor ed)
        {
            if (ed.Tag.Equals(ITM_Parameters))
            {
                DlgDictionaryValues dlgv = new DlgDictionaryValues(this._dictParameters);
                dlgv.ShowDialog();
                return _dictParameters.Count.ToString() + " Parameters Defined.";
            }

            return "Unknown";
        }

        /// <summary>
        /// Gives the same count summary for display without opening the dialog.
        /// </summary>
        public override string populateControlValueDelegate(string sName, Control ctrl)
        {
            if (sName.Equals(ITM_Parameters))
            {
                return _dictParameters.Count.ToString() + " Parameters Defined.";
            }

            return "Unknown";
        }


        /// <summary>
        /// Writes one "parameters" element holding a ParamInfo element with ParamName and
        /// ParamValue attributes per entry, before the base class writes its own additional XML.
        /// </summary>
        protected override void DoSaveAddlXML(XmlWriter writer)
        {
            writer.WriteStartElement(ITM_Parameters);

            foreach (var v in _dictParameters)
            {
                writer.WriteStartElement("ParamInfo");
                
                writer.WriteAttributeString("ParamName", v.Key);
                writer.WriteAttributeString("ParamValue", v.Value);

                writer.WriteEndElement();
            }

            writer.WriteEndElement();

            base.DoSaveAddlXML(writer);
        }

        protected override void DoLoadAddlXML(XElement passEl)
        {
            // Replaces the dictionary so loading never merges with earlier entries; with no
            // parameters element the result is empty.
            this._dictParameters = new SortedDictionary<string, string>();

            if (passEl.Elements(ITM_Parameters).Count() > 0)
            {
                // Reads only the first parameters element; Add throws if two ParamInfo entries
                // share a name.
                foreach (var ch in passEl.Element(ITM_Parameters).Elements("ParamInfo"))
                {
                    String name = ch.GetAttributeString("ParamName");
                    String value = ch.GetAttributeString("ParamValue");

                    _dictParameters.Add(name, value);
                }
            }
            
            base.DoLoadAddlXML(passEl);
        }

    }
}

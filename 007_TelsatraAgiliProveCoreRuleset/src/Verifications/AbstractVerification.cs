/*
 * Provides the shared machinery for verifications: a subclass registers named parameters with
 * RegisterParam, and this base class stores their values, moves them to and from WinForms editor
 * controls by one-based index, loads and saves them as XML, and hashes and compares them for
 * diffing. List-type parameters keep their nested conditions, consequences, rules or verifications
 * in the parameter's extData. Most operations, including entity propagation, saving, hashing,
 * comparing and searching, recurse into those lists. The ruleset entity has to be set before
 * saving, token replacement or loading list parameters, since those paths read it. A diff needs
 * GenerateDiffHash on both sides before DoCompare, and GetDiffType reads what DoCompare recorded.
 */
using log4net;
using Telsatra.AgiliProve.Core.API.Attributes;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.AgiliProve.Core.Ruleset.Conditions;
using Telsatra.Analyzer.Log;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset.Verifications
{
    /// <summary>
    /// Core logic for Verification implementations.
    /// </summary>
    [ExcludeFromCodeCoverage]

    public abstract class AbstractVerification : IVerification, IPersist, IDiff, ISearchable
    {
        /// <summary>
        /// One logger shared by all instances, named after this base class's full type name rather
        /// than after the concrete subclass.
        /// </summary>
        private static ILog _logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType.FullName);


        /// <summary>
        /// Backing field for RulesetEntity; the setter below registers this object as a listener on
        /// the entity it holds.
        /// </summary>
        private IRulesetEntity rulesetEntity;
        public IRulesetEntity RulesetEntity
        {
            get
            {
                return rulesetEntity;
            }
            set
            {
                // unhook records whether an earlier entity was replaced; only in that case are the
                // nested list items re-pointed at the new entity further down.
                bool unhook = false;
                if (rulesetEntity != null)
                {
                    // Which registrations happen depends on the listener interfaces the concrete
                    // subclass implements; the old entity drops this object before the new one
                    // receives it, so it is not left registered with both.
                    if (this is IStateNameListener)
                        rulesetEntity.RemoveStateNameListener((IStateNameListener)this);
                    if (this is IFieldMappingsListener)
                        rulesetEntity.RemoveFieldMappingsListener((IFieldMappingsListener)this);
                    if (this is ITagListener)
                        rulesetEntity.RulesetContext.TagLists.RemoveTagListener((ITagListener)this);

                    unhook = true;
                }
                rulesetEntity = value;
                // Registration runs on every assignment, including the first, so a subclass
                // implementing IStateNameListener, IFieldMappingsListener or ITagListener receives
                // notifications as soon as its entity is set.
                if (this is IStateNameListener)
                    rulesetEntity.AddStateNameListener((IStateNameListener)this);
                if (this is IFieldMappingsListener)
                    rulesetEntity.AddFieldMappingsListener((IFieldMappingsListener)this);
                if (this is ITagListener)
                    rulesetEntity.RulesetContext.TagLists.AddTagListener((ITagListener)this);

                // On the first assignment nested items keep whatever entity they were built with.
                // On a reassignment each item in each condition, consequence, rule and
                // verification list is moved to the new entity; for example, a verification moved
                // from entity A to entity B passes B down to every rule in its RULELIST.
                if (unhook)
                {
                    foreach (Param p in parameters)
                    {
                        switch (p.EditorType)
                        {
                            case ParamEditorType.CONDITIONLIST:
                                foreach (ICondition c in (List<ICondition>)p.extData)
                                    c.RulesetEntity = value;
                                break;
                            case ParamEditorType.CONSEQUENCELIST:
                                foreach (IConsequence o in (List<IConsequence>)p.extData)
                                    o.RulesetEntity = value;
                                break;
                            case ParamEditorType.RULELIST:
                                foreach (IRule r in (List<IRule>)p.extData)
                                    r.RulesetEntity = value;
                                break;
                            case ParamEditorType.VERIFICATIONLIST:
                                foreach (IVerification v in (List<IVerification>)p.extData)
                                    v.RulesetEntity = value;
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each new instance gets a fresh UID; DoLoadXML replaces it with the result of
        /// DiffHelper.GetUIDFromXml for the loaded element.
        /// </summary>
        public AbstractVerification()
        {
            UID = DiffHelper.NewUID();
        }

        /// <summary>
        /// One registered parameter: its text Value, the value given at registration kept as
        /// DefaultValue, how it is edited, and, for list editors, the nested items held in extData.
        /// </summary>
        private class Param
        {
            public string Name { get; set; }
            public string Label { get; set; }
            /// <summary>
            /// DoLoadXML restores this value when the XML has no attribute for the parameter.
            /// </summary>
            public string DefaultValue { get; set; }

            public ParamEditorType EditorType { get; set; }
            public string Value { get; set; }

            /// <summary>
            /// Items for COMBOBOX editors; refreshed through GetComboList when GetParameterType is
            /// called, and copied into the ComboBox by PopulateControlValue.
            /// </summary>
            public List<string> ComboList { get; set; }

            /// <summary>
            /// Applied as the ComboBox's DropDownStyle in PopulateControlValue.
            /// </summary>
            public ComboBoxStyle ComboBoxStyle { get; set; }

            /// <summary>
            /// The action to take if param is set to blank value
            /// </summary>
            public ParamBlankAction ParamBlank { get; set; }

            /// <summary>
            /// ExtData holds the Logic extended logic editor data
            /// </summary>
            public object extData;

            public Param(string name, string value, string label, ParamEditorType editorType, ParamBlankAction paramBlank)
            {
                Name = name;
                Label = label;
                EditorType = editorType;
                Value = value;
                DefaultValue = value;
                ParamBlank = paramBlank;
                // List editors get an empty list of their item type, so later casts of extData
                // succeed and loops over it see no items. Other editor types leave extData null.
                if (editorType == ParamEditorType.CONDITIONLIST)
                    extData = new List<ICondition>();
                if (editorType == ParamEditorType.CONSEQUENCELIST)
                    extData = new List<IConsequence>();
                if (editorType == ParamEditorType.RULELIST)
                    extData = new List<IRule>();
                if (editorType == ParamEditorType.VERIFICATIONLIST)
                    extData = new List<IVerification>();
            }
        }

        /// <summary>
        /// Registration order defines the one-based indexes, the order of XML attributes and child
        /// elements, and the order in which values enter the diff hash.
        /// </summary>
        private List<Param> parameters = new List<Param>();
        /// <summary>
        /// Names are not checked for duplicates. Name lookups below stop at the first match, so a
        /// second parameter with the same name is reachable only by index. Defaults to a text box
        /// that warns when left blank.
        /// </summary>
        public void RegisterParam(String paramName, String initialValue, String label, ParamEditorType editorType = ParamEditorType.TEXTBOX, ParamBlankAction paramBlank = ParamBlankAction.WarnOnBlank)
        {
            parameters.Add(new Param(paramName, initialValue, label, editorType, paramBlank));
        }

        /// <summary>
        /// Valid one-based indexes for the index accessors run from 1 to this count.
        /// </summary>
        public virtual int GetParamCount()
        {
            return parameters.Count();
        }
        /// <summary>
        /// The index is one-based, so index 1 is the first registered parameter. Out-of-range
        /// values, including 0 and any index when nothing is registered, are logged and thrown as
        /// ArgumentOutOfRangeException.
        /// </summary>
        public string GetParamLabel(int paramIndex)
        {
            if ((paramIndex >= 1) && (paramIndex <= parameters.Count) && (parameters.Count > 0))
                return parameters[paramIndex - 1].Label;
            else
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Same one-based range check as GetParamLabel.
        /// </summary>
        public virtual String GetParamName(int paramIndex)
        {
            if ((paramIndex >= 1) && (paramIndex <= parameters.Count) && (parameters.Count > 0))
                return parameters[paramIndex - 1].Name;
            else
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }
        /// <summary>
        /// Returns the zero-based position in registration order, unlike the one-based indexes
        /// taken by GetParamLabel and GetParamName; GetComboList uses it directly as a list index.
        /// The comparison is case-sensitive, and an unknown name is logged and thrown as
        /// ArgumentException.
        /// </summary>
        public virtual int GetParameterIndex(String paramName)
        {
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].Name.Equals(paramName))
                    return i;
            }
            ArgumentException ex = new ArgumentException("Parameter name[" + paramName + "] not found.", "paramName");
            _logger.Error(ex.Message, ex);
            throw ex;
        }
        /// <summary>
        /// An unknown name yields an empty string rather than an exception, so callers cannot tell
        /// a missing parameter from a blank one. The name match is case-sensitive.
        /// </summary>
        public String GetParamValue(String paramName)
        {
            foreach (Param p in parameters)
                if (p.Name.Equals(paramName))
                    return p.Value;
            return "";
        }

        /// <summary>
        /// With tokenReplace false this is just GetParamValue. With it true, only DIALOG values
        /// change: the JSON becomes dialog controls, the ruleset entity expands tokens in their
        /// texts, labels, selected item and button texts, and the result is serialized back. The
        /// stored Value keeps its raw tokens because the edits go to the deserialized objects.
        /// </summary>
        public String GetParamUIValue(String paramName, bool tokenReplace)
        {
            if (!tokenReplace)
                return GetParamValue(paramName);

            foreach (Param p in parameters)
                if (p.Name.Equals(paramName))
                {
                    String result = p.Value;
                    if (p.EditorType == ParamEditorType.DIALOG)
                    {
                        // Runs first so a rejected type name throws JsonSerializationException
                        // before any object is built from the JSON.
                        CheckDialogTypeNames(result);
                        var control = (IDialog)JsonConvert.DeserializeObject(result, new JsonSerializerSettings {TypeNameHandling = TypeNameHandling.Objects});
                        // If deserialization yields no dialog, for example for the JSON text null,
                        // the raw value is returned unchanged.
                        if (control == null)
                            return result;

                        // A control matching more than one of these interfaces is processed by
                        // each matching block. Null properties are skipped, so ParseTokens is
                        // never handed null.
                        foreach (var c in control.Controls)
                        {
                            if (c is ILabelText)
                            {
                                ILabelText t = (ILabelText)c;
                                if (t.Text != null)
                                    t.Text = rulesetEntity.ParseTokens(t.Text);
                            }
                            if (c is ITextInput)
                            {
                                ITextInput t = (ITextInput)c;
                                if (t.Text != null)
                                    t.Text = rulesetEntity.ParseTokens(t.Text);
                                if (t.Label != null)
                                    t.Label = rulesetEntity.ParseTokens(t.Label);
                            }
                            if (c is IMemoInput)
                            {
                                IMemoInput t = (IMemoInput)c;
                                if (t.Text != null)
                                    t.Text = rulesetEntity.ParseTokens(t.Text);
                                if (t.Label != null)
                                    t.Label = rulesetEntity.ParseTokens(t.Label);
                            }
                            if (c is ICheckBoxInput)
                            {
                                ICheckBoxInput t = (ICheckBoxInput)c;
                                if (t.Label != null)
                                    t.Label = rulesetEntity.ParseTokens(t.Label);
                            }
                            if (c is IDropDownInput)
                            {
                                IDropDownInput t = (IDropDownInput)c;
                                if (t.Label != null)
                                    t.Label = rulesetEntity.ParseTokens(t.Label);
                                if (t.SelectedItem != null)
                                    t.SelectedItem = rulesetEntity.ParseTokens(t.SelectedItem);
                            }
                            
                        }
                        if (control.SubmitText != null)
                            control.SubmitText = rulesetEntity.ParseTokens(control.SubmitText);
                        if (control.CancelText != null)
                            control.CancelText = rulesetEntity.ParseTokens(control.CancelText);

                        // Serialized with the same type-name setting, so the output still carries
                        // $type entries and can be read back the same way.
                        result = JsonConvert.SerializeObject(control, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
                    }
                    return result;
                }

            return "";
        }

        /// <summary>
        /// Reads every token of the JSON and inspects the value that follows each $type property
        /// name.
        /// </summary>
        private static void CheckDialogTypeNames(string json)
        {
            if (string.IsNullOrEmpty(json))
                return;
            using (var reader = new JsonTextReader(new StringReader(json)))
            {
                while (reader.Read())
                {
                    if (reader.TokenType == JsonToken.PropertyName && "$type".Equals(reader.Value))
                    {
                        // Advances from the property name to its value.
                        reader.Read();
                        // The value may be assembly-qualified; splitting on the first comma keeps
                        // only the type part, e.g. "Telsatra.A.Dlg, SomeAsm" gives
                        // "Telsatra.A.Dlg". A non-string value becomes an empty name and is
                        // rejected.
                        var typeName = (reader.Value as string ?? "").Split(',')[0].Trim();
                        // Only type names in the Telsatra namespace and without generic brackets
                        // may appear in a "$type" entry; anything else aborts deserialization
                        // before TypeNameHandling.Objects can create the type.
                        if (!typeName.StartsWith("Telsatra.", StringComparison.Ordinal) || typeName.IndexOf('[') >= 0)
                            throw new JsonSerializationException("Type '" + typeName + "' is not allowed in dialog definition.");
                    }
                }
            }
        }

        /// <summary>
        /// Changes the first parameter with this name; an unknown name is silently ignored.
        /// </summary>
        public void SetParamValue(string paramName, string value)
        {
            foreach (Param p in parameters)
                if (p.Name.Equals(paramName))
                {
                    p.Value = value;
                    return;
                }
        }

        /// <summary>
        /// An empty value gives false. Otherwise Boolean.Parse accepts True or False in any letter
        /// case, and anything else, for example "yes", also gives false instead of throwing.
        /// </summary>
        public bool GetParamValueBool(String paramName)
        {
            bool check = false;
            String value = GetParamValue(paramName);
            if (value.Length > 0)
            {
                try
                {
                    check = Boolean.Parse(value);
                }
                catch { return false; }
            }
            return check;
        }

        /// <summary>
        /// Returns whatever extData holds, which is the nested list for list editors, or null for
        /// an unknown name.
        /// </summary>
        public object GetParamExtData(string paramName)
        {
            foreach (Param p in parameters)
                if (p.Name.Equals(paramName))
                    return p.extData;
            return null;
        }

        /// <summary>
        /// Unlike SetParamValue this does not stop at the first match, so every parameter with the
        /// name is set. The object replaces the list, and code elsewhere in this class casts
        /// extData back to the list type of the editor.
        /// </summary>
        public void SetParamExtData(string paramName, object obj)
        {
            foreach (Param p in parameters)
                if (p.Name.Equals(paramName))
                    p.extData = obj;
        }





        /// <summary>
        /// One-based, like the other index accessors. For COMBOBOX parameters it also refreshes
        /// ComboList through the virtual GetComboList, which gives a subclass a point to supply the
        /// items before PopulateControlValue copies them.
        /// </summary>
        public ParamEditorType GetParameterType(int paramIndex)
        {
            if ((paramIndex >= 1) && (paramIndex <= parameters.Count) && (parameters.Count > 0))
            {
                Param pi = parameters[paramIndex - 1];
                if (pi.EditorType == ParamEditorType.COMBOBOX)
                    pi.ComboList = GetComboList(pi.Name, pi.ComboList);
                return pi.EditorType;
            }
            else
            {
                ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(ex.Message, ex);
                throw ex;
            }
        }
        /// <summary>
        /// If ParamEditor = COMBOBOX, this is the method used to populate the items in the combobox.
        /// </summary>
        public virtual List<String> GetComboList(String paramName, List<String> currentList)
        {
            // Keeps a non-null current list. Otherwise it falls back to the stored list found by
            // name, using GetParameterIndex's zero-based result directly.
            return currentList == null ? parameters[GetParameterIndex(paramName)].ComboList : currentList;
        }

        /// <summary>
        /// Used when a field is renamed, and only an exact whole-value match is replaced: value
        /// "Amount" with origFieldName "Amount" becomes the new name, but "Amount2" is left alone.
        /// </summary>
        protected void CheckFieldRenameParam(string paramName, string origFieldName, string newFieldName)
        {
            if (GetParamValue(paramName).Equals(origFieldName))
                SetParamValue(paramName, newFieldName);
        }

        /// <summary>
        /// For values that embed field references as [[name]] tokens, every [[orig]] occurrence is
        /// replaced. For example, "Total [[Amt]] due" with Amt renamed to Sum becomes "Total
        /// [[Sum]] due", and text outside the brackets is not touched.
        /// </summary>
        protected void CheckFieldRenameParamExtended(string paramName, string origFieldName, string newFieldName)
        {
            String val = GetParamValue(paramName);
            if (val.Contains("[[" + origFieldName + "]]"))
            {
                val = val.Replace("[[" + origFieldName + "]]", "[[" + newFieldName + "]]");
                SetParamValue(paramName, val);
            }
        }
        /// <summary>
        /// Same exact-match rule as CheckFieldRenameParam, applied to group names.
        /// </summary>
        protected void CheckGroupRenameParam(string paramName, string origFieldName, string newFieldName)
        {
            if (GetParamValue(paramName).Equals(origFieldName))
                SetParamValue(paramName, newFieldName);
        }

        /// <summary>
        /// Same [[name]] token replacement as CheckFieldRenameParamExtended, applied to group
        /// names.
        /// </summary>
        protected void CheckGroupRenameParamExtended(string paramName, string origFieldName, string newFieldName)
        {
            String val = GetParamValue(paramName);
            if (val.Contains("[[" + origFieldName + "]]"))
            {
                val = val.Replace("[[" + origFieldName + "]]", "[[" + newFieldName + "]]");
                SetParamValue(paramName, val);
            }
        }

        /// <summary>
        /// The control passed in must be of the type the parameter's editor expects, or the cast
        /// throws InvalidCastException. Editor types without a case, such as CONDITIONLIST, fall
        /// through to the out-of-range exception even when the index is valid.
        /// </summary>
        public virtual void PopulateControlValue(int paramIndex, Control ctrl)
        {
            if ((paramIndex >= 1) && (paramIndex <= parameters.Count) && (parameters.Count > 0))
            {
                Param p = parameters[paramIndex - 1];
                switch (p.EditorType)
                {
                    case ParamEditorType.TEXTBOX:
                        ((TextBox)ctrl).Text = p.Value;
                        return;
                    case ParamEditorType.CHECKBOX:
                        bool check = false;
                        try
                        {
                            check = Boolean.Parse(p.Value);
                        }
                        catch { }
                        ((CheckBox)ctrl).Checked = check;
                        return;
                    case ParamEditorType.COMBOBOX:
                        // Items are cleared before adding so repeated calls do not accumulate
                        // entries, and Text is set last, after the items and style are in place.
                        ComboBox cbo = ((ComboBox)ctrl);
                        cbo.Items.Clear();
                        cbo.Items.AddRange(p.ComboList.ToArray());
                        cbo.DropDownStyle = p.ComboBoxStyle;
                        cbo.Text = p.Value;
                        return;
                    // Field and group list combos only receive their text here; this method does
                    // not fill their items.
                    case ParamEditorType.FIELDLIST:
                        ((ComboBox)ctrl).Text = p.Value;
                        return;
                    case ParamEditorType.GROUPLIST:
                        ((ComboBox)ctrl).Text = p.Value;
                        return;
                    case ParamEditorType.DIALOG:
                        ((ICtlDialogParamControl)ctrl).SetDialogJSON(p.Value);
                        return;
                    // The rule, verification and consequence lists are handed to their editors as
                    // the same list objects held in extData, together with the ruleset entity.
                    case ParamEditorType.RULELIST:
                        ((ICtlRuleListEditor)ctrl).SetRuleList((List<IRule>)p.extData, rulesetEntity);
                        return;
                    case ParamEditorType.VERIFICATIONLIST:
                        ((ICtlVerificationListParamEditor)ctrl).SetVerificationList((List<IVerification>)p.extData, rulesetEntity);
                        return;
                    case ParamEditorType.CONSEQUENCELIST:
                        ((ICtlConsequenceListEditor)ctrl).setConsequenceList((List<IConsequence>)p.extData, rulesetEntity);
                        return;
                    // The delegate editor receives the subclass's delegateFunction and the string
                    // that populateControlValueDelegate builds for this parameter and control.
                    case ParamEditorType.DELEGATE:
                        ((ICtlDelegateEditor)ctrl).setDelegate(delegateFunction, populateControlValueDelegate(p.Name, ctrl), p.Name);
                        return;
                }
            }

            ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(string.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
            _logger.Error(ex.Message, ex);
            throw ex;
        }

        /// <summary>
        /// Reverse of PopulateControlValue: copies the control's state back into Value, using the
        /// same one-based index and the same casts. Checkbox state is stored as bool.ToString(),
        /// i.e. "True" or "False", which GetParamValueBool reads back.
        /// </summary>
        public void SaveControlValue(int paramIndex, Control ctrl)
        {
            if ((paramIndex >= 1) && (paramIndex <= parameters.Count) && (parameters.Count > 0))
            {
                Param p = parameters[paramIndex - 1];
                switch (p.EditorType)
                {
                    case ParamEditorType.TEXTBOX:
                        p.Value = ((TextBox)ctrl).Text;
                        return;
                    case ParamEditorType.CHECKBOX:
                        p.Value = ((CheckBox)ctrl).Checked.ToString();
                        return;
                    case ParamEditorType.COMBOBOX:
                        p.Value = ((ComboBox)ctrl).Text;
                        return;
                    case ParamEditorType.FIELDLIST:
                        p.Value = ((ComboBox)ctrl).Text;
                        return;
                    case ParamEditorType.GROUPLIST:
                        p.Value = ((ComboBox)ctrl).Text;
                        return;
                    case ParamEditorType.DIALOG:
                        p.Value = ((ICtlDialogParamControl)ctrl).GetDialogJSON();
                        return;
                    // List and delegate parameters store nothing in Value here; the consequence,
                    // rule and verification lists were passed to their editors as the same objects
                    // held in extData.
                    case ParamEditorType.CONSEQUENCELIST:
                        return;
                    case ParamEditorType.CONDITIONLIST:
                        return;
                    case ParamEditorType.RULELIST:
                        return;
                    case ParamEditorType.VERIFICATIONLIST:
                        return;
                    case ParamEditorType.DELEGATE:
                        return;

                }
            }

            // Reached for out-of-range indexes and for any editor type without a case above.
            ArgumentOutOfRangeException ex = new ArgumentOutOfRangeException(string.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
            _logger.Error(ex.Message, ex);
            throw ex;
        }

        /// <summary>
        /// Loads this verification from its element: the UID and source position first, then each
        /// parameter in registration order, then DoLoadAddlXML for subclass data. Consequence, rule
        /// and verification lists read the child element named after the parameter; every other
        /// type reads the attribute of that name.
        /// </summary>
        public void DoLoadXML(XElement passEl)
        {
            UID = DiffHelper.GetUIDFromXml(passEl, this);

            IXmlLineInfo lineInfo = passEl;
            // Stores the element's line and column as "line : position", e.g. "12 : 5"; both
            // numbers are 0 when the XML was loaded without line information.
            fileLine = string.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);
            foreach (Param p in parameters)
            {
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        // Consequence and verification lists are loaded into the existing extData
                        // list through the ruleset context, so RulesetEntity must be set before
                        // this call.
                        XElement passConsEl = passEl.Element(p.Name);
                        if (passConsEl != null)
                            RulesetEntity.RulesetContext.ConsequenceUtil.LoadList((List<IConsequence>)p.extData, passConsEl, RulesetEntity);

                        break;
                    case ParamEditorType.RULELIST:
                        XElement passRulesEl = passEl.Element(p.Name);
                        if (passRulesEl == null)
                            break;
                        // Rules are built into a new list that replaces extData; only child
                        // elements named rule are read, and any other child is ignored.
                        List<IRule> rules = new List<IRule>();
                        // A missing child element is skipped above, as the other list editors skip
                        // a missing element.
                        foreach (XElement rulesEl in passRulesEl.Elements())
                        {
                            if (rulesEl.Name.LocalName.Equals("rule"))
                            {
                                Rule rule = new Rule(rulesetEntity);
                                rule.DoLoadXML(rulesEl);
                                rules.Add(rule);
                            }
                        }
                        p.extData = rules;
                        break;
                    case ParamEditorType.VERIFICATIONLIST:
                        XElement passVerificationEl = passEl.Element(p.Name);
                        if (passVerificationEl != null)
                            RulesetEntity.RulesetContext.VerificationUtil.LoadList((List<IVerification>)p.extData, passVerificationEl, RulesetEntity);

                        break;
                    default:
                        // All remaining editor types, CONDITIONLIST included, keep only their
                        // Value, taken from the attribute.
                        p.Value = passEl.GetAttributeString(p.Name);

                        if (p.EditorType == ParamEditorType.DIALOG)
                        {
                            var xml = p.Value;
                            // Dialogs saved under the legacy BravoTia namespace are renamed to
                            // Telsatra on load so their "$type" entries resolve and pass
                            // CheckDialogTypeNames.
                            if (xml.Contains("\"$type\":\"BravoTia."))
                                xml = xml.Replace("\"$type\":\"BravoTia.", "\"$type\":\"Telsatra.");
                            p.Value = xml;
                        }

                        // A present but empty attribute keeps the empty value; only an empty value
                        // with no attribute at all falls back to the registered default.
                        if (p.Value.Equals("") && passEl.Attribute(p.Name) == null)
                            p.Value = p.DefaultValue;
                        break;
                }
            }

            // Runs after all parameters are loaded, so subclass code can read their values.
            DoLoadAddlXML(passEl);
        }

        /// <summary>
        /// Position of the element this verification was last loaded from; null until DoLoadXML
        /// runs.
        /// </summary>
        public String FileLine
        {
            get { return fileLine; }
            private set
            {
                fileLine = value;
            }
        }
        private String fileLine;

        /// <summary>
        /// Hook for subclasses to read extra data from the same element; the base does nothing.
        /// </summary>
        protected virtual void DoLoadAddlXML(XElement xElement)
        {
        }

        /// <summary>
        /// Writes one verification element: impl with the class name, uid unless excluded, one
        /// attribute per non-list parameter, then one child element per consequence, rule or
        /// verification list. The attributes are all written in the first loop because XmlWriter
        /// accepts attributes only before any child content.
        /// </summary>
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement("verification");
            var classname = GetType().ToString();
            // With legacy saving, the impl attribute is written with the old namespace prefix, so
            // older readers can still find the class. For example, Telsatra.X.Y is written as
            // BravoTia.X.Y.
            if (rulesetEntity.RulesetContext.SaveLegacy && classname.StartsWith("Telsatra."))
                classname = classname.Replace("Telsatra.", "BravoTia.");
            writer.WriteAttributeString("impl", classname);
            if (!excludeUID)
                writer.WriteAttributeString("uid", UID);

            // CONDITIONLIST conditions are not written here. Only their parameter Value is stored,
            // as an attribute.
            foreach (Param p in parameters)
            {
                if (p.EditorType != ParamEditorType.CONSEQUENCELIST && p.EditorType != ParamEditorType.RULELIST && p.EditorType != ParamEditorType.VERIFICATIONLIST)
                {
                    if (p.EditorType == ParamEditorType.DIALOG)
                    {
                        var xml = p.Value;
                        // This is the reverse of the rename in DoLoadXML. It only applies when the
                        // context asks for legacy output, and the value held in memory stays in
                        // the Telsatra namespace.
                        if (rulesetEntity.RulesetContext.SaveLegacy && xml.Contains("\"$type\":\"Telsatra."))
                            xml = xml.Replace("\"$type\":\"Telsatra.", "\"$type\":\"BravoTia.");
                        writer.WriteAttributeString(p.Name, xml);
                    }
                    else
                    {
                        writer.WriteAttributeString(p.Name, p.Value);
                    }
                }

            }

            // Each list parameter becomes an element named after the parameter that holds its
            // items' own XML, the shape DoLoadXML reads back. An empty list still produces an
            // empty element.
            foreach (Param p in parameters)
            {
                if (p.EditorType == ParamEditorType.CONSEQUENCELIST)
                {
                    writer.WriteStartElement(p.Name);
                    foreach (IConsequence c in (List<IConsequence>)p.extData)
                        c.DoSaveXML(writer, excludeUID);

                    writer.WriteEndElement();
                }
                if (p.EditorType == ParamEditorType.RULELIST)
                {
                    writer.WriteStartElement(p.Name);
                    foreach (IRule r in (List<IRule>)p.extData)
                        r.DoSaveXML(writer, excludeUID);

                    writer.WriteEndElement();
                }
                if (p.EditorType == ParamEditorType.VERIFICATIONLIST)
                {
                    writer.WriteStartElement(p.Name);
                    foreach (IVerification v in (List<IVerification>)p.extData)
                        v.DoSaveXML(writer, excludeUID);

                    writer.WriteEndElement();
                }
            }
            // Subclass data is written inside the verification element, after the lists and before
            // the element is closed.
            DoSaveAddlXML(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Hook for subclasses to append extra XML; the base writes nothing.
        /// </summary>
        protected virtual void DoSaveAddlXML(XmlWriter writer)
        {
        }

        #region IDiff

        /// <summary>
        /// Compares this verification with another of the same concrete type and UID. Passing null
        /// reuses the object from an earlier comparison; with none, this side is marked different.
        /// Both sides need DiffHash set by GenerateDiffHash first. When recursive, each nested item
        /// is compared with the item of equal UID in the other's list of the same parameter name,
        /// and items with no match are not compared.
        /// </summary>
        public virtual void DoCompare(Object passedCompare, bool recursive = true)
        {
            if (passedCompare == null)
            {
                if (compareObject != null)
                {
                    passedCompare = compareObject;
                }
                else
                {
                    IsDiff = true;
                    return;
                }
            }

            // Exact runtime type equality, so a verification never compares with an instance of
            // another subclass; a mismatch throws.
            if (passedCompare.GetType() == this.GetType())
            {
                IsDiff = true;
                AbstractVerification otherVer = (AbstractVerification)passedCompare;

                // Stored even if the UID check below throws, and used by later DoCompare(null) and
                // GetDiffType calls.
                compareObject = otherVer;

                if (!otherVer.UID.Equals(UID))
                    throw new CantCompareRulesetsException("UID's of AbstractVerification's don't match");

                // Only the other side is marked different here. When the hashes match, only this
                // side is reset, and the other keeps whatever IsDiff it had.
                if (!otherVer.DiffHash.Equals(DiffHash))
                {
                    IsDiff = true;
                    otherVer.IsDiff = true;
                }
                else
                    IsDiff = false;

                // The other side's list is fetched by parameter name, so both verifications must
                // have registered the same list parameters.
                if (recursive)
                {
                    foreach (Param p in parameters)
                    {
                        switch (p.EditorType)
                        {
                            case ParamEditorType.CONSEQUENCELIST:
                                List<IConsequence> myconsequences = (List<IConsequence>)p.extData;
                                List<IConsequence> mycompareConsequences = (List<IConsequence>)otherVer.GetParamExtData(p.Name);
                                foreach (IConsequence c in myconsequences)
                                {
                                    var otherConsequence = mycompareConsequences.FirstOrDefault(m => m.UID == c.UID);
                                    if (otherConsequence != null)
                                        c.DoCompare(otherConsequence, recursive);                                    
                                }
                                break;
                            case ParamEditorType.RULELIST:
                                List<IRule> myrules = (List<IRule>)p.extData;
                                List<IRule> mycompareRules = (List<IRule>)otherVer.GetParamExtData(p.Name);
                                foreach (IRule r in myrules)
                                {
                                    var otherRule = mycompareRules.FirstOrDefault(m => m.UID == r.UID);
                                    if (otherRule != null)
                                        r.DoCompare(otherRule, recursive);
                                }
                                break;
                            case ParamEditorType.CONDITIONLIST:
                                List<ICondition> mylogicbuilders = (List<ICondition>)p.extData;
                                List<ICondition> mycomparelogicbuilders = (List<ICondition>)otherVer.GetParamExtData(p.Name);
                                foreach (ICondition cond in mylogicbuilders)
                                {
                                    var othercond = mycomparelogicbuilders.FirstOrDefault(m => m.UID == cond.UID);
                                    if (othercond != null)
                                        cond.DoCompare(othercond, recursive);
                                }
                                break;
                            case ParamEditorType.VERIFICATIONLIST:
                                List<IVerification> myverifications = (List<IVerification>)p.extData;
                                List<IVerification> mycompareVerifications = (List<IVerification>)otherVer.GetParamExtData(p.Name);
                                foreach (IVerification ver in myverifications)
                                {
                                    var othercond = mycompareVerifications.FirstOrDefault(m => m.UID == ver.UID);
                                    if (othercond != null)
                                        ver.DoCompare(othercond, recursive);
                                }
                                break;
                        }
                    }
                }
            }
            else
                throw new CantCompareRulesetsException("Trying to compare " + this.GetType().Name + " to non-" + this.GetType().Name);
        }

        /// <summary>
        /// Assigned in the constructor and replaced on load.
        /// </summary>
        public virtual String UID { get; private set; }
        /// <summary>
        /// Null until GenerateDiffHash runs.
        /// </summary>
        public String DiffHash { get; private set; }

        /// <summary>
        /// Builds a string from each parameter's name, value and editor type name in registration
        /// order, plus the UID of each nested item, and hashes it with DiffHelper.InitHash. For
        /// example, a TEXTBOX parameter msg with value Hi adds "msgHiTEXTBOX". Nested items add
        /// only their UIDs, so a change inside a child leaves this hash unchanged; with recursive
        /// true each child regenerates its own hash.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace($"GenerateDiffHash::recursive({recursive.LogParam()})");

            StringBuilder sb = new StringBuilder();
            foreach (Param p in parameters)
            {
                sb.Append(p.Name);
                sb.Append(p.Value);
                sb.Append(p.EditorType);
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        foreach (IConsequence c in (List<IConsequence>)p.extData)
                        {
                            sb.Append(c.UID);
                            if (recursive)
                                c.GenerateDiffHash(recursive);
                        }

                        break;
                    case ParamEditorType.RULELIST:
                        foreach (IRule r in (List<IRule>)p.extData)
                        {
                            sb.Append(r.UID);
                            if (recursive)
                                r.GenerateDiffHash(recursive);
                        }

                        break;
                    case ParamEditorType.CONDITIONLIST:
                        foreach (ICondition c in (List<ICondition>)p.extData)
                        {
                            sb.Append(c.UID);
                            if (recursive)
                                c.GenerateDiffHash(recursive);
                        }

                        break;
                    case ParamEditorType.VERIFICATIONLIST:
                        foreach (IVerification v in (List<IVerification>)p.extData)
                        {
                            sb.Append(v.UID);
                            if (recursive)
                                v.GenerateDiffHash(recursive);
                        }

                        break;
                }
            }

            DiffHash = DiffHelper.InitHash(sb);
        }

        /// <summary>
        /// Starts false and is set by DoCompare.
        /// </summary>
        public virtual bool IsDiff { get; private set; }

        /// <summary>
        /// An item that was never compared counts as DIFFERENT. CHILD_DIFF means this level
        /// matches but some nested item differs.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            if (IsDiff || !HasCompareObject())
            {
                return DiffType.DIFFERENT;
            }

            // Walks list parameters in registration order and stops at the first nested item that
            // is not SAME.
            foreach (Param p in parameters)
            {
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> myconsequences = (List<IConsequence>)p.extData;
                        compareObject.GetParamExtData(p.Name);
                        foreach (IConsequence c in myconsequences)
                        {
                            if (c.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }

                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> myrules = (List<IRule>)p.extData;
                        compareObject.GetParamExtData(p.Name);
                        foreach (IRule r in myrules)
                        {
                            if (r.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> mycondition = (List<ICondition>)p.extData;
                        compareObject.GetParamExtData(p.Name);
                        foreach (ICondition c in mycondition)
                        {
                            if (c.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }


                        break;
                    case ParamEditorType.VERIFICATIONLIST:
                        List<IVerification> mylogic = (List<IVerification>)p.extData;
                        compareObject.GetParamExtData(p.Name);
                        foreach (var l in mylogic)
                        {
                            if (l.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }

                        break;
                }
            }

            return DiffType.SAME;
        }
        /// <summary>
        /// Set by DoCompare and cleared by ClearCompareObject; GetDiffType treats an unset value as
        /// DIFFERENT.
        /// </summary>
        protected AbstractVerification compareObject = null;
        public virtual IDiff CompareObject { get { return compareObject; } }

        public bool HasCompareObject() { return compareObject != null; }

        /// <summary>
        /// Resets this side's comparison and the compare objects of nested consequences, rules and
        /// conditions so that a fresh diff can start; IsDiff and DiffHash are left as they are.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            compareObject = null;

            foreach (Param p in parameters)
            {
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        foreach (IConsequence c in (List<IConsequence>)p.extData)
                        {
                            c.ClearCompareObject();
                        }

                        break;
                    case ParamEditorType.RULELIST:
                        foreach (IRule r in (List<IRule>)p.extData)
                        {
                            r.ClearCompareObject();
                        }

                        break;
                    case ParamEditorType.CONDITIONLIST:
                        foreach (ICondition c in (List<ICondition>)p.extData)
                        {
                            c.ClearCompareObject();
                        }

                        break;

                }
            }
        }

        #endregion


        /// <summary>
        /// Returns true at the first hit. TEXT searches match any parameter's value or label,
        /// ignoring case. CONSEQUENCE, CONDITION and VERIFICATION searches match the full type name
        /// of nested items, so sSearch "Telsatra.X.SomeCheck" matches only that exact class. Nested
        /// consequences and verifications are searched further when they implement ISearchable.
        /// </summary>
        public bool search(SearchType oSearchType, string sSearch)
        {
            foreach (Param p in parameters)
            {
                if (oSearchType == SearchType.TEXT)
                {
                    if (StringExtensions.Contains(p.Value, sSearch, StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (StringExtensions.Contains(p.Label, sSearch, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                if (p.EditorType == ParamEditorType.CONSEQUENCELIST)
                {
                    List<IConsequence> myconsequences = (List<IConsequence>)p.extData;
                    foreach (IConsequence c in myconsequences)
                    {
                        if (oSearchType == SearchType.CONSEQUENCE && c.GetType().FullName.Equals(sSearch))
                            return true;

                        if (c.GetType().GetInterface(typeof(ISearchable).FullName) != null)
                        {
                            if (((ISearchable)c).search(oSearchType, sSearch))
                                return true;
                        }
                    }
                }

                if (p.EditorType == ParamEditorType.RULELIST)
                {
                    List<IRule> myrules = (List<IRule>)p.extData;
                    foreach (IRule r in myrules)
                    {
                        // Condition searches look at each rule's conditions, first matching their
                        // type names and then asking the searchable ones.
                        if (oSearchType == SearchType.CONDITION)
                        {
                            var conditions = r.Conditions;
                            foreach (var c in conditions)
                            {
                                if (c.GetType().FullName.Equals(sSearch))
                                    return true;
                                if (c is ISearchable && ((ISearchable)c).search(oSearchType, sSearch))
                                    return true;
                            }
                        }
                        // Text searches check the rule itself and then each of its conditions,
                        // which are cast to AbstractCondition.
                        if (oSearchType == SearchType.TEXT)
                        {
                            if (r.search(oSearchType, sSearch))
                                return true;
                            var conditions = r.Conditions;
                            foreach (var c in conditions)
                            {
                                if (((AbstractCondition)c).search(oSearchType, sSearch))
                                    return true;
                            }
                        }
                    }
                }

                if (p.EditorType == ParamEditorType.VERIFICATIONLIST)
                {
                    List<IVerification> myverifications = (List<IVerification>)p.extData;
                    foreach (IVerification v in myverifications)
                    {
                        // Verification searches check only the nested verification's own type
                        // name; continue skips searching inside it.
                        if (oSearchType == SearchType.VERIFICATION)
                        {
                            if (v.GetType().FullName.Equals(sSearch))
                                return true;
                            continue;
                        }

                        if (v.GetType().GetInterface(typeof(ISearchable).FullName) != null)
                        {
                            if (((ISearchable)v).search(oSearchType, sSearch))
                                return true;
                        }
                    }
                }
            }

            return false;
        }



        /// <summary>
        /// Runs the subclass's Verification. UIActionResponseException passes through without
        /// logging; any other exception is logged with this object's ToString text and rethrown
        /// with its stack trace intact.
        /// </summary>
        public void DoVerification()
        {
            try
            {
                Verification();
            }
            catch (UIActionResponseException)
            {
                throw;
            }
            catch (Exception ex)
            {
                _logger.Error("Exception: AbstractConsequences.DoCommit :: " + ToString(), ex);
                throw;
            }
        }
        /// <summary>
        /// Each concrete verification implements its own check here.
        /// </summary>
        public abstract void Verification();

        /// <summary>
        /// The base returns an empty string; subclasses using DELEGATE parameters override this to
        /// supply the value handed to the delegate editor.
        /// </summary>
        public virtual string populateControlValueDelegate(String sName, Control ctrl)
        {
            return "";
        }

        /// <summary>
        /// Passed to the delegate editor by PopulateControlValue; the base returns an empty string.
        /// </summary>
        public virtual String delegateFunction(ICtlDelegateEditor ed)
        {
            return "";
        }
    }
}

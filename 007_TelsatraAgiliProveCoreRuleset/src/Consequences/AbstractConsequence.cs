/*
 * Provides the shared base for rule consequences: a registry of named, ordered parameters that
 * subclasses declare with RegisterParam. The editor UI reads and writes them through 1-based
 * indexes, and XML load and save turn them into attributes or nested child elements. List-typed
 * parameters keep nested consequences or rules in Param.extData, and attaching the consequence to
 * a ruleset entity pushes that entity down to them and registers the instance for the listener
 * interfaces it implements. Diffing runs in three steps: GenerateDiffHash fingerprints the
 * parameters, DoCompare pairs this object with a counterpart of equal UID and recurses by UID, and
 * GetDiffType reports the outcome. The Do* methods wrap the lifecycle hooks with error logging.
 */
using log4net;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics.CodeAnalysis;
using Telsatra.Analyzer.Log;

namespace Telsatra.AgiliProve.Core.Ruleset.Consequences
{
    /// <summary>
    /// Subclasses supply PreCommit and Commit and register their parameters, usually in their
    /// constructor. The order of registration fixes each parameter's 1-based editor index and the
    /// order of attributes and child elements in saved XML.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class AbstractConsequence : IConsequence, IPersist, IDiff, ISearchable
    {
        /// <summary>
        /// Owning entity; it must be assigned before DoLoadXML, DoSaveXML or a list editor is used,
        /// because each of those dereferences it.
        /// </summary>
        private IRulesetEntity rulesetEntity;
        /// <summary>
        /// Holds "line : position" of the XML element this consequence was loaded from, or null if
        /// it was never loaded.
        /// </summary>
        private String fileLine;

        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Registered parameters in registration order. Lookups by name use the first match, and
        /// RegisterParam does not reject a repeated name.
        /// </summary>
        private List<Param> parameters = new List<Param>();

        // for diffing
        protected AbstractConsequence compareObject;

        /// <summary>
        /// Setting this moves listener registrations from the old entity to the new one. When this
        /// instance implements any of the listener interfaces, the new value is dereferenced, so it
        /// must not be null.
        /// </summary>
        public IRulesetEntity RulesetEntity
        {
            get { return rulesetEntity;  }
            set
            {
                // Nested list items are re-pointed only on a later assignment. On the first
                // assignment the lists are still empty, or DoLoadXML fills them with the entity
                // already set.
                bool bReRegister = false;

                if( rulesetEntity != null )
                {
                    if( this is IStateNameListener )
                        rulesetEntity.RemoveStateNameListener((IStateNameListener)this);
                    if( this is IFieldMappingsListener )
                        rulesetEntity.RemoveFieldMappingsListener((IFieldMappingsListener)this);
                    if (this is ITagListener)
                        rulesetEntity.RulesetContext.TagLists.RemoveTagListener((ITagListener)this);
                    bReRegister = true;
                }

                // The field is assigned between the removals and the additions, so listeners leave
                // the old entity and join the new one.
                rulesetEntity = value;

                if( this is IStateNameListener )
                    rulesetEntity.AddStateNameListener((IStateNameListener)this);
                if (this is IFieldMappingsListener)
                    rulesetEntity.AddFieldMappingsListener((IFieldMappingsListener)this);
                if (this is ITagListener)
                    rulesetEntity.RulesetContext.TagLists.AddTagListener((ITagListener)this);

                if ( bReRegister )
                {
                    // Each nested consequence or rule gets the new entity through its own setter,
                    // which repeats this re-registration down the tree.
                    foreach( Param p in parameters )
                    {
                        switch( p.EditorType )
                        {
                            case ParamEditorType.CONDITIONLIST:
                                foreach( ICondition cond in (List<ICondition>)p.extData )
                                    cond.RulesetEntity = value;
                                break;
                            case ParamEditorType.CONSEQUENCELIST:
                                foreach (IConsequence csq in (List<IConsequence>)p.extData)
                                    csq.RulesetEntity = value;
                                break;
                            case ParamEditorType.RULELIST:
                                foreach (IRule rule in (List<IRule>)p.extData)
                                {
                                    rule.RulesetEntity = value;
                                }
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// PreCommit, Commit, PostCommit and Rollback are hooks called through DoPreCommit,
        /// DoCommit, DoPostCommit and DoRollback, which add logging.
        /// </summary>
        public abstract void PreCommit();
        public abstract void Commit();

        /// <summary>
        /// A fresh UID marks a newly created consequence; DoLoadXML replaces it with the UID read
        /// from XML so that saved and reloaded trees can be matched in DoCompare.
        /// </summary>
        public AbstractConsequence()
        {
            this.UID = DiffHelper.NewUID();
        }

        public virtual void PostCommit()
        {

        }

        public virtual void Rollback()
        {

        }

        /// <summary>
        /// Adds a parameter whose initialValue also becomes its DefaultValue. An empty comboList
        /// leaves ComboList null, and that null is what GetComboList treats as the request for a
        /// dynamic list.
        /// </summary>
        public void RegisterParam(string paramName, string initialValue, string label, ParamEditorType editorType = ParamEditorType.TEXTBOX, ParamBlankAction paramBlank = ParamBlankAction.WarnOnBlank, params string[] comboList)
        {
            // Condition lists and dialog parameters are refused here, so the error is logged and
            // thrown before anything is added.
            if( editorType == ParamEditorType.CONDITIONLIST || editorType == ParamEditorType.DIALOG )
            {
                ArgumentException and = new ArgumentException("Parameter type <" + editorType.ToString() + "> is not supported for consequences", "editorType");
                _logger.Error(and.Message, and);
                throw and;
            }

            // Param's constructor creates the empty backing list in extData for list editor types;
            // for other editor types extData stays null.
            parameters.Add(new Param(paramName, initialValue, label, editorType, paramBlank) { ComboList = comboList.Length > 0 ? comboList.ToList() : null });
        }

        /// <summary>
        /// Counts registered parameters; valid editor indexes run from 1 to this count.
        /// </summary>
        public virtual int GetParamCount()
        {
            return parameters.Count();
        }

        /// <summary>
        /// Uses a 1-based index, as do the other editor accessors. For example, with two
        /// parameters, index 2 reads parameters[1] and index 0 or 3 throws.
        /// </summary>
        public string GetParamLabel(int paramIndex)
        {
            if( paramIndex >= 1 && paramIndex <= parameters.Count && parameters.Count > 0 )
            {
                return parameters[paramIndex - 1].Label;
            }
            else
            {
                ArgumentOutOfRangeException aor = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(aor.Message, aor);
                throw aor;
            }
        }

        public virtual string GetParamName(int paramIndex)
        {
            if( paramIndex >= 1 && paramIndex <= parameters.Count && parameters.Count > 0 )
            {
                return parameters[paramIndex - 1].Name;
            }
            else
            {
                ArgumentOutOfRangeException aor = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(aor.Message, aor);
                throw aor;
            }
        }

        /// <summary>
        /// Unlike the editor accessors, this returns a 0-based position into parameters; an unknown
        /// name is logged and throws. Names are compared with ordinal, case-sensitive string
        /// equality.
        /// </summary>
        public virtual int GetParameterIndex( string paramName )
        {
            for( int i=0; i<parameters.Count; i++ )
            {
                if( parameters[i].Name.Equals(paramName) )
                    return i;
            }

            ArgumentException and = new ArgumentException("Parameter name[" + paramName + "] not found.", "paramName");
            _logger.Error(and.Message, and);
            throw and;
        }

        /// <summary>
        /// Returns the value of the first parameter with an exactly matching name.
        /// </summary>
        public string GetParamValue(string paramName)
        {
            foreach (Param p in parameters)
            {
                if (p.Name.Equals(paramName))
                {
                    return p.Value;
                }
            }
            // An unknown name gives "", the same result as a registered parameter whose value is
            // empty.
            return "";
        }

        /// <summary>
        /// Unknown names are ignored without error; only the first matching parameter is updated.
        /// </summary>
        public void SetParamValue(string paramName, string value)
        {
            foreach (Param p in parameters)
            {
                if (p.Name.Equals(paramName))
                {
                    p.Value = value;
                    return;
                }
            }
        }

        /// <summary>
        /// bool.Parse accepts "True" or "false" in any letter case. Any other text, an empty value
        /// or an unknown name gives false; for example "yes" gives false.
        /// </summary>
        public bool GetParamValueBool(string paramName)
        {
            string sVal = GetParamValue(paramName);
            if (sVal.Length > 0)
            {
                bool retVal;
                try
                {
                    retVal = bool.Parse(sVal);
                }
                catch
                {
                    retVal = false;
                }
                return retVal;
            }
            else
                return false;
        }

        /// <summary>
        /// Returns the backing list of a list parameter; scalar parameters and unknown names give
        /// null.
        /// </summary>
        public object GetParamExtData(string paramName)
        {
            foreach (Param p in parameters)
            {
                if (p.Name.Equals(paramName))
                {
                    return p.extData;
                }
            }

            return null;
        }

        /// <summary>
        /// For combo boxes this also refreshes the stored ComboList through GetComboList. It should
        /// therefore be called before PopulateControlValue, which fills the combo box from that
        /// stored list.
        /// </summary>
        public ParamEditorType GetParameterType(int paramIndex)
        {
            if( paramIndex >= 1 && paramIndex <= parameters.Count && parameters.Count > 0 )
            {
                Param param = parameters[paramIndex - 1];
                // Whatever GetComboList returns replaces the stored list, so an override can
                // change the choices each time the editor asks for the type.
                if( param.EditorType == ParamEditorType.COMBOBOX )
                {
                    param.ComboList = GetComboList(param.Name, param.ComboList);
                }

                return param.EditorType;
            }
            else
            {
                ArgumentOutOfRangeException aor = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(aor.Message, aor);
                throw aor;
            }
        }

        /// <summary>
        /// Overrides can return a list built at call time. In this base version, a non-null list
        /// passed in comes back unchanged and null yields the list stored for the named parameter.
        /// </summary>
        public virtual List<String> GetComboList(string paramName, List<string> currentList)
        {
            if (currentList == null) // if subclass returns current instance, means its dynamically changeable
            {
                return this.parameters[GetParameterIndex(paramName)].ComboList;
            }
            else
                return currentList;
        }

        /// <summary>
        /// Used on field renames: the value is replaced only when it equals the old field name
        /// exactly, including letter case.
        /// </summary>
        protected void CheckFieldRenameParam(string paramName, string origFieldName, string newFieldName)
        {
            if (this.GetParamValue(paramName).Equals(origFieldName))
            {
                this.SetParamValue(paramName, newFieldName);
            }
        }

        /// <summary>
        /// Rewrites every [[name]] token inside a longer value. For example, "Hi [[Name]]" with
        /// Name renamed to FullName becomes "Hi [[FullName]]", while a bare "Name" without brackets
        /// is left alone.
        /// </summary>
        protected void CheckFieldRenameParamExtended(string paramName, string origFieldName, string newFieldName)
        {
            String pv = GetParamValue(paramName);

            if (pv.Contains("[[" + origFieldName + "]]"))
            {
                pv = pv.Replace("[[" + origFieldName + "]]", "[[" + newFieldName + "]]");
                this.SetParamValue(paramName, pv);
            }
        }

        /// <summary>
        /// Same exact-match replacement as CheckFieldRenameParam, applied to group names.
        /// </summary>
        protected void CheckGroupRenameParam(string paramName, string origGroupName, string newGroupName)
        {
            if (this.GetParamValue(paramName).Equals(origGroupName))
            {
                this.SetParamValue(paramName, newGroupName);
            }
        }


        /// <summary>
        /// Copies a parameter into its editor control. The control must be of the type cast for the
        /// editor type, otherwise the cast throws InvalidCastException.
        /// </summary>
        public virtual void PopulateControlValue(int paramIndex, Control ctrl)
        {
            if( paramIndex >= 1 && paramIndex <= parameters.Count && parameters.Count > 0 )
            {
                Param param = parameters[paramIndex - 1];

                switch (param.EditorType)
                {
                    case ParamEditorType.TEXTBOX:
                        ((TextBox)ctrl).Text = param.Value;
                        return;
                    // Text that bool.Parse rejects leaves the box unchecked, rather than failing.
                    case ParamEditorType.CHECKBOX:
                        bool bVal = false;
                        try { bVal = bool.Parse(param.Value); }
                        catch { }
                        ((CheckBox)ctrl).Checked = bVal;
                        return;
                    // The items are cleared and reloaded from the stored ComboList, so the list
                    // must not be null at this point; then the current value is shown as text.
                    case ParamEditorType.COMBOBOX:
                        ComboBox cb = ((ComboBox)ctrl);
                        cb.Items.Clear();
                        cb.Items.AddRange(param.ComboList.ToArray());
                        cb.DropDownStyle = param.ComboBoxStyle;
                        cb.Text = param.Value;
                        return;
                    case ParamEditorType.GROUPLIST:
                    case ParamEditorType.FIELDLIST:
                        ((ComboBox)ctrl).Text = param.Value;
                        return;
                    case ParamEditorType.DIALOG:
                        ((ICtlDialogParamControl)ctrl).SetDialogJSON(param.Value);
                        return;
                    case ParamEditorType.RULELIST:
                        ((ICtlRuleListEditor)ctrl).SetRuleList((List<IRule>)param.extData, rulesetEntity);
                        return;
                    case ParamEditorType.CONSEQUENCELIST:
                        ((ICtlConsequenceListEditor)ctrl).setConsequenceList((List<IConsequence>)param.extData, rulesetEntity);
                        return;
                    // The editor receives the delegateFunction method and the initial string from
                    // populateControlValueDelegate; subclasses override both to supply their own
                    // behaviour.
                    case ParamEditorType.DELEGATE:
                        ((ICtlDelegateEditor)ctrl).setDelegate(delegateFunction, populateControlValueDelegate(param.Name, ctrl), param.Name);
                        return;
                }
            }

            // This is reached for an index out of range and also for an editor type with no case
            // above; both report the same out-of-range message.
            ArgumentOutOfRangeException aor = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
            _logger.Error(aor.Message, aor);
            throw aor;
        }

        /// <summary>
        /// Reverse of PopulateControlValue: control contents are written back as strings. A
        /// checkbox stores "True" or "False" from bool.ToString.
        /// </summary>
        public void SaveControlValue(int paramIndex, Control ctrl)
        {
            if( paramIndex >= 1 && paramIndex <= parameters.Count && parameters.Count > 0 )
            {
                Param param = parameters[paramIndex - 1];

                switch (param.EditorType)
                {
                    case ParamEditorType.TEXTBOX:
                        param.Value = ((TextBox)ctrl).Text;
                        return;
                    case ParamEditorType.CHECKBOX:
                        param.Value = ((CheckBox)ctrl).Checked.ToString();
                        return;
                    case ParamEditorType.COMBOBOX:
                    case ParamEditorType.GROUPLIST:
                    case ParamEditorType.FIELDLIST:
                        param.Value = ((ComboBox)ctrl).Text;
                        return;
                    case ParamEditorType.DIALOG:
                        param.Value = ((ICtlDialogParamControl)ctrl).GetDialogJSON();
                        return;
                    // These types store nothing here. Their data lives in extData, whose list
                    // object PopulateControlValue passed to the editor.
                    case ParamEditorType.CONSEQUENCELIST:
                    case ParamEditorType.CONDITIONLIST:
                    case ParamEditorType.RULELIST:
                    case ParamEditorType.DELEGATE:
                        return;
                }
            }

            ArgumentOutOfRangeException aor = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
            _logger.Error(aor.Message, aor);
            throw aor;
        }

        /// <summary>
        /// Hook for subclasses to read extra XML after the registered parameters have been loaded.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void DoLoadAddlXML(XElement passEl)
        {
        }

        /// <summary>
        /// Rebuilds the parameters from a consequence element. RulesetEntity must already be set,
        /// since consequence lists and nested rules are loaded against it.
        /// </summary>
        public void DoLoadXML(XElement passEl)
        {
            // The UID from the XML replaces the one made in the constructor, so a reloaded tree
            // keeps the identities that DoCompare matches on.
            this.UID = DiffHelper.GetUIDFromXml(passEl, this);

            // getting line number
            IXmlLineInfo _lineInf = passEl;
            FileLine = String.Format("{0} : {1}", _lineInf.LineNumber, _lineInf.LinePosition);

            foreach( Param p in parameters )
            {
                switch( p.EditorType )
                {
                    // Nested consequences are loaded into the list that already exists, so editors
                    // holding that list object see the loaded items.
                    case ParamEditorType.CONSEQUENCELIST:
                        XElement csqListEl = passEl.Element(p.Name);
                        if (csqListEl != null)
                            this.RulesetEntity.RulesetContext.ConsequenceUtil.LoadList((List<IConsequence>)p.extData, csqListEl, RulesetEntity);
                        break;
                    case ParamEditorType.RULELIST:
                        // As with consequence lists, a missing element is skipped. Child elements
                        // other than <rule> are skipped.
                        XElement eRules = passEl.Element(p.Name);
                        if (eRules == null)
                            break;
                        List<IRule> _rules = new List<IRule>();
                        foreach( XElement eRule in eRules.Elements() )
                        {
                            if( eRule.Name.LocalName.Equals("rule") )
                            {
                                // The rule is built with the entity and then also assigned through
                                // the property, so its setter runs for it as well.
                                Rule rule = new Rule(this.RulesetEntity);
                                rule.RulesetEntity = rulesetEntity;
                                rule.DoLoadXML(eRule);
                                _rules.Add(rule);
                            }
                        }
                        p.extData = _rules;
                        break;
                    default:
                        // Only when the read value is empty and the attribute is absent does the
                        // registered initial value apply. An attribute present but empty stays
                        // empty.
                        p.Value = passEl.GetAttributeString(p.Name);
                        if (p.Value.Equals("") && (passEl.Attribute(p.Name) == null))
                            p.Value = p.DefaultValue;
                        break;
                }
            }

            // sub-classes load their attribs
            DoLoadAddlXML(passEl);
        }

        /// <summary>
        /// Read-only from outside; only DoLoadXML sets it.
        /// </summary>
        public string FileLine
        {
            get { return fileLine;  }
            private set { fileLine = value;  }
        }

        /// <summary>
        /// Hook for subclasses to write extra XML; it runs after the nested list elements and
        /// before the consequence element is closed.
        /// </summary>
        [ExcludeFromCodeCoverage]
        protected virtual void DoSaveAddlXML(XmlWriter writer)
        {

        }

        /// <summary>
        /// Writes one consequence element: the impl type name, the uid unless excluded, scalar
        /// parameters as attributes, list parameters as child elements and then subclass content.
        /// </summary>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            writer.WriteStartElement("consequence");

            // for save legacy mode, we check for Telsatra namespace and schema qualification
            String toWrite = this.GetType().ToString();
            // Legacy mode swaps every "Telsatra." in the type name, not only the prefix. The impl
            // attribute tells the loader which concrete type to build.
            if (rulesetEntity.RulesetContext.SaveLegacy && toWrite.StartsWith("Telsatra."))
            {
                toWrite = toWrite.Replace("Telsatra.", "BravoTia.");
            }

            writer.WriteAttributeString("impl", toWrite);
            if (!excludeUID) writer.WriteAttributeString("uid", this.UID);

            // All attributes are written in a first pass, because XmlWriter cannot add attributes
            // to an element once child content has started.
            foreach (Param p in parameters)
            {
                if (p.EditorType != ParamEditorType.CONSEQUENCELIST && p.EditorType != ParamEditorType.RULELIST && p.EditorType != ParamEditorType.DIALOG)
                    writer.WriteAttributeString(p.Name, p.Value);
            }

            // Each list parameter becomes a child element named after the parameter, containing
            // its items, and is written even when the list is empty.
            foreach (Param p in parameters)
            {
                if (p.EditorType == ParamEditorType.CONSEQUENCELIST)
                {
                    writer.WriteStartElement(p.Name);
                    foreach (IConsequence csq in (List<IConsequence>)p.extData)
                    {
                        csq.DoSaveXML(writer, excludeUID);
                    }
                    writer.WriteEndElement();
                }
                if (p.EditorType == ParamEditorType.RULELIST)
                {
                    writer.WriteStartElement(p.Name);
                    foreach( IRule rule in (List<IRule>)p.extData )
                    {
                        ((Rule)rule).DoSaveXML(writer, excludeUID);
                    }
                    writer.WriteEndElement();
                }
            }

            // Ending the element here closes the consequence opened at the start, so subclass
            // output stays inside it.
            DoSaveAddlXML(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Pairs this consequence with a counterpart of the same type and UID, records it as the
        /// compare object and sets IsDiff from the hashes. GenerateDiffHash must have run on both
        /// trees first, since DiffHash is compared directly.
        /// </summary>
        public virtual void DoCompare(Object passedCompare, bool recursive = true)
        {
            // With null passed in, an earlier counterpart is reused; without one the object counts
            // as different and nothing is compared.
            if (passedCompare == null)
            {
                if (this.compareObject != null)
                {
                    passedCompare = this.compareObject;
                }
                else
                {
                    IsDiff = true;
                    return;
                }
            }

            // Requires the exact runtime type, not just any AbstractConsequence; any other type
            // throws CantCompareRulesetsException.
            if (passedCompare.GetType() == this.GetType())
            {
                this.IsDiff = true;
                AbstractConsequence rsu = (AbstractConsequence)passedCompare;
                this.compareObject = rsu;
                // A UID mismatch throws instead of reporting a difference, because only objects
                // with the same identity are compared.
                if (!rsu.UID.Equals(this.UID))
                    throw new Telsatra.AgiliProve.Core.API.Exceptions.CantCompareRulesetsException("UID's of " + this.GetType().Name + "'s don't match");

                // A hash mismatch marks both sides as different. Equal hashes clear only this
                // side's flag and leave the other side's IsDiff as it was.
                if (!rsu.DiffHash.Equals(this.DiffHash))
                {
                    this.IsDiff = true;
                    rsu.IsDiff = true;
                }
                else
                {
                    this.IsDiff = false;
                }

                // recursive compare
                if (recursive)
                {
                    // Children are paired by UID; a child with no counterpart is skipped. The
                    // other side's list is assumed to exist under the same parameter name.
                    foreach (Param param in parameters)
                    {
                        switch (param.EditorType)
                        {
                            case ParamEditorType.CONSEQUENCELIST:
                                List<IConsequence> mycsq = (List<IConsequence>)param.extData;
                                List<IConsequence> othercsq = (List<IConsequence>)rsu.GetParamExtData(param.Name);
                                foreach (IConsequence csq in mycsq)
                                {
                                    // For example, children with UIDs a, b and a counterpart
                                    // holding only b: b is compared, while a keeps no compare
                                    // object and later reports DIFFERENT.
                                    IConsequence theiroth = othercsq.FirstOrDefault(m => m.UID == csq.UID);
                                    if (theiroth != null)
                                        csq.DoCompare(theiroth, recursive);
                                }

                                break;
                            case ParamEditorType.RULELIST:
                                List<IRule> mymd = (List<IRule>)param.extData;
                                List<IRule> othermd = (List<IRule>)rsu.GetParamExtData(param.Name);
                                foreach (IRule md in mymd)
                                {
                                    IRule theiroth = othermd.FirstOrDefault(m => m.UID == md.UID);
                                    if (theiroth != null)
                                        md.DoCompare(theiroth, recursive);
                                }
                                break;
                            case ParamEditorType.CONDITIONLIST:
                                List<ICondition> mycond = (List<ICondition>)param.extData;
                                List<ICondition> othercond = (List<ICondition>)rsu.GetParamExtData(param.Name);

                                foreach (ICondition cond in mycond)
                                {
                                    ICondition theiroth = othercond.FirstOrDefault(m => m.UID == cond.UID);
                                    if (theiroth != null)
                                        cond.DoCompare(theiroth, recursive);
                                }
                                break;
                        }
                    }
                }
            }
            else
                throw new Telsatra.AgiliProve.Core.API.Exceptions.CantCompareRulesetsException("Trying to compare " + GetType().Name + " to non-" + GetType().Name);
        }

        public virtual string UID
        {
            get; private set;
        }

        public string DiffHash
        {
            get; private set;
        }

        /// <summary>
        /// Fingerprints the parameters. For example, a parameter "Field" with value "A" in a
        /// TEXTBOX contributes "FieldATEXTBOX". List items add only their UID, so a change inside a
        /// child does not alter this hash and shows up as CHILD_DIFF instead.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + recursive.LogParam() + ")");
            StringBuilder appendString = new StringBuilder();
            foreach (Param p in parameters)
            {
                appendString.Append(p.Name);
                appendString.Append(p.Value);
                appendString.Append(p.EditorType);
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        foreach (IConsequence csq in (List<IConsequence>)p.extData)
                        {
                            appendString.Append(csq.UID);
                            // With recursive set, each child computes its own hash as well, so one
                            // call prepares a whole subtree for DoCompare.
                            if (recursive) csq.GenerateDiffHash(recursive);
                        }
                        break;
                    case ParamEditorType.RULELIST:
                        foreach (IRule md in (List<IRule>)p.extData)
                        {
                            appendString.Append(md.UID);
                            if (recursive) md.GenerateDiffHash(recursive);
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        foreach (ICondition cond in (List<ICondition>)p.extData)
                        {
                            appendString.Append(cond.UID);
                            if (recursive) cond.GenerateDiffHash(recursive);
                        }
                        break;
                }
            }

            // DiffHelper.InitHash turns the concatenated text into the stored hash.
            this.DiffHash = DiffHelper.InitHash(appendString);
        }

        public virtual bool IsDiff
        {
            get; private set;
        }

        public virtual DiffType GetDiffType()
        {
            // Without a compare object everything counts as DIFFERENT. Otherwise a changed child
            // anywhere in a nested list makes this CHILD_DIFF.
            if (IsDiff || !HasCompareObject())
                return DiffType.DIFFERENT;

            // Each child's own verdict is used; a child reporting DIFFERENT or CHILD_DIFF makes
            // this object CHILD_DIFF at the first such child found.
            foreach (Param p in parameters)
            {
                switch (p.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> mycsq = (List<IConsequence>)p.extData;
                        List<IConsequence> othercsq = (List<IConsequence>)compareObject.GetParamExtData(p.Name);
                        foreach (IConsequence csq in mycsq)
                        {
                            if (csq.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }

                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> mymd = (List<IRule>)p.extData;
                        List<IRule> othermd = (List<IRule>)compareObject.GetParamExtData(p.Name);
                        foreach (IRule md in mymd)
                        {
                            if (md.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> mycond = (List<ICondition>)p.extData;
                        List<ICondition> othercond = (List<ICondition>)compareObject.GetParamExtData(p.Name);

                        foreach (ICondition cond in mycond)
                        {
                            if (cond.GetDiffType() != DiffType.SAME)
                                return DiffType.CHILD_DIFF;
                        }
                        break;
                }
            }
            return DiffType.SAME;
        }

        public virtual IDiff CompareObject
        {
            get { return this.compareObject;  }
        }

        /// <summary>
        /// Tells whether DoCompare has recorded a counterpart; GetDiffType treats false as
        /// DIFFERENT.
        /// </summary>
        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");
            return (this.compareObject != null);
        }

        /// <summary>
        /// Drops the counterpart here and in every nested list item, so a later GetDiffType reports
        /// DIFFERENT until DoCompare runs again.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            this.compareObject = null;
            foreach (Param param in parameters)
            {
                switch (param.EditorType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> mycsq = (List<IConsequence>)param.extData;
                        foreach (IConsequence csq in mycsq)
                        {
                            csq.ClearCompareObject();
                        }

                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> mymd = (List<IRule>)param.extData;
                        foreach (IRule md in mymd)
                        {
                            md.ClearCompareObject();
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> mycond = (List<ICondition>)param.extData;
                        foreach (ICondition cond in mycond)
                        {
                            cond.ClearCompareObject();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// TEXT matches parameter values, labels and rule names case-insensitively. CONSEQUENCE
        /// matches the full type names of nested consequences. CONDITION matches the full type names of
        /// conditions inside rules, and every search type recurses into searchable children.
        /// </summary>
        public bool search(SearchType oSearchType, string sSearch)
        {
            // Returns at the first match in parameter order.
            foreach (Param _oParam in parameters)
            {
                if (oSearchType == SearchType.TEXT)
                {
                    if (_oParam.Value.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                        return true;
                    if (_oParam.Label.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                        return true;
                }

                if (_oParam.EditorType == ParamEditorType.CONSEQUENCELIST)
                {
                    foreach (IConsequence csq in (List<IConsequence>)_oParam.extData)
                    {
                        // A CONSEQUENCE search needs an exact, case-sensitive full type name.
                        // Otherwise the child is searched recursively when it implements
                        // ISearchable.
                        if (oSearchType == SearchType.CONSEQUENCE && csq.GetType().FullName.Equals(sSearch))
                            return true;
                        else
                            if (!(csq.GetType().GetInterface(typeof(ISearchable).FullName) == null))
                        {
                            if (((ISearchable)csq).search(oSearchType, sSearch))
                                return true;
                        }
                    }
                }
                if (_oParam.EditorType == ParamEditorType.RULELIST)
                {
                    foreach( IRule _oRule in (List<IRule>)_oParam.extData )
                    {
                        // Conditions are reached only through the rules in rule lists, since
                        // consequences have no condition list parameters of their own.
                        if( oSearchType == SearchType.CONDITION )
                        {
                            foreach (ICondition cond in _oRule.Conditions)
                            {
                                if (cond.GetType().FullName.Equals(sSearch))
                                    return true;
                                if (cond is ISearchable)
                                {
                                    if (((ISearchable)cond).search(oSearchType, sSearch))
                                        return true;
                                }
                            }
                        }

                        if (oSearchType == SearchType.TEXT)
                            if (_oRule.Name.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                                return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Runs PreCommit. UIActionResponseException passes through without logging, while any
        /// other exception is logged with this object's ToString and rethrown with its stack trace
        /// intact.
        /// </summary>
        public void DoPreCommit()
        {
            try
            {
                this.PreCommit();
            }
            catch( Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException )
            {
                // Rethrowing with a bare throw keeps the original exception and stack, so callers
                // still receive the response exception unchanged.
                throw;
            }
            catch( Exception e )
            {
                _logger.Error("Exception: AbstractConsequences.DoPreCommit :: " + this.ToString(), e);
                throw;
            }
        }

        public void DoCommit()
        {
            try
            {
                this.Commit();
            }
            catch (Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.Error("Exception: AbstractConsequences.DoCommit :: " + this.ToString(), e);
                throw;
            }
        }

        public void DoPostCommit()
        {
            try
            {
                this.PostCommit();
            }
            catch (Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.Error("Exception: AbstractConsequences.DoPostCommit :: " + this.ToString(), e);
                throw;
            }
        }

        public void DoRollback()
        {
            try
            {
                this.Rollback();
            }
            catch (Telsatra.AgiliProve.Core.API.Exceptions.UIActionResponseException)
            {
                throw;
            }
            catch (Exception e)
            {
                _logger.Error("Exception: AbstractConsequences.DoRollback :: " + this.ToString(), e);
                throw;
            }
        }

        /// <summary>
        /// Override to supply the string handed to a DELEGATE editor when it is populated; the base
        /// returns "".
        /// </summary>
        public virtual string populateControlValueDelegate( string sName, Control ctrl )
        {
            return "";
        }

        /// <summary>
        /// Callback passed to DELEGATE editors; the base returns "", and subclasses override it
        /// with their own action.
        /// </summary>
        public virtual string delegateFunction(ICtlDelegateEditor ed)
        {
            return "";
        }

        /// <summary>
        /// Holds one registered parameter: its scalar value as a string, or for list editor types
        /// the item list in extData.
        /// </summary>
        private class Param
        {
            /// <summary>
            /// Set by the constructor to the list matching the editor type; DoLoadXML replaces the
            /// list for rule lists.
            /// </summary>
            public Object extData;

            public Param(string name, string value, string label, ParamEditorType editorType, ParamBlankAction paramBlank)
            {
                Name = name;
                Label = label;
                EditorType = editorType;
                Value = value;
                // DefaultValue keeps the registered initial value after Value changes, so
                // DoLoadXML can restore it when an attribute is missing.
                DefaultValue = value; // to track original default, even if values change
                ParamBlank = paramBlank;

                if( editorType == ParamEditorType.CONDITIONLIST )
                    extData = new List<ICondition>();
                if (editorType == ParamEditorType.CONSEQUENCELIST)
                    extData = new List<IConsequence>();
                if( editorType == ParamEditorType.RULELIST )
                    extData = new List<IRule>();
            }

            public string Name
            {
                get; set;
            }

            public string Label
            {
                get; set;
            }

            public string DefaultValue
            {
                get; set;
            }

            public ParamEditorType EditorType
            {
                get; set;
            }

            public string Value
            {
                get; set;
            }

            public List<String> ComboList
            {
                get; set;
            }

            public ComboBoxStyle ComboBoxStyle
            {
                get; set;
            }

            public ParamBlankAction ParamBlank
            {
                get; set;
            }
        }
    }
}

/*
 * Defines the shared base for conditions. It keeps an ordered list of named parameters that
 * subclasses register through RegisterParam, and every other operation walks that list. UI editor
 * methods address parameters by 1-based index, and value accessors address them by name. XML load
 * and save map simple parameters to attributes and list parameters to child elements holding
 * nested conditions, rules or consequences stored in each parameter's ExtData. The diff methods
 * hash the parameters and compare them with another instance of the same type, matching children
 * by UID. Parameters must be registered before DoLoadXML, GenerateDiffHash must run on both sides
 * before DoCompare, and RulesetEntity must be set before saving or loading condition lists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Exceptions;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Helpers;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.Listeners;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
using Telsatra.Analyzer.Log;
using static Telsatra.Analyzer.Log.Log4NetExtensions;
using log4net;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;

namespace Telsatra.AgiliProve.Core.Ruleset.Conditions
{
    /// <summary>
    /// Represents a condition element in a test case.
    /// </summary>
    [Telsatra.Analyzer.Log.AnalyzeLogging]
    [ExcludeFromCodeCoverage]
    [SuppressMessage("ReSharper", "OperatorIsCanBeUsed")]
    [SuppressMessage("ReSharper", "RedundantThisQualifier")]
    [SuppressMessage("ReSharper", "EmptyStatement")]
    [SuppressMessage("ReSharper", "TooWideLocalVariableScope")]
    [SuppressMessage("ReSharper", "RedundantStringFormatCall")]
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    [SuppressMessage("ReSharper", "StringLiteralTypo")]
    public abstract class AbstractCondition : ICondition, IPersist, IDiff, ISearchable
    {
        /// <summary>Reference to logger object</summary>
        private static ILog _logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);

        /// <summary>
        /// Name of the condition
        /// </summary>
        public abstract String Name { get; }

        /// <summary>
        /// Determine if this condition returns true or false
        /// </summary>
        public abstract bool CheckCondition();

        /// <summary>
        /// Entity for this condition
        /// </summary>
        public IRulesetEntity RulesetEntity
        {
            get { return this.rulesetEntity; }
            set
            {
                // refresh becomes true only when an existing entity is being replaced, so the
                // first assignment registers listeners but does not push the entity down to nested
                // children.
                bool refresh = false;
                // Listeners are removed from the old entity before the swap, so the old entity
                // stops notifying this condition once it has moved to the new one.
                if (this.rulesetEntity != null)
                {
                    // remove listener within ruleset entity
                    if (this is IStateNameListener)
                        this.rulesetEntity.RemoveStateNameListener((IStateNameListener)this);
                    if (this is IFieldMappingsListener)
                        this.rulesetEntity.RemoveFieldMappingsListener((IFieldMappingsListener)this);
                    if (this is ITagListener)
                        this.rulesetEntity.RulesetContext.TagLists.RemoveTagListener((ITagListener)this);
                    refresh = true;
                }

                // No null check is made, so value must be non-null whenever this condition
                // implements any listener interface, because the registration calls below go
                // through this.rulesetEntity.
                this.rulesetEntity = value;

                // add new listener within ruleset entity
                if (this is IStateNameListener)
                    this.rulesetEntity.AddStateNameListener((IStateNameListener)this);
                if (this is IFieldMappingsListener)
                    this.rulesetEntity.AddFieldMappingsListener((IFieldMappingsListener)this);
                if (this is ITagListener)
                    this.rulesetEntity.RulesetContext.TagLists.AddTagListener((ITagListener)this);

                // On a replacement, each nested child receives the new entity. Each child's own
                // setter repeats the step, so reassigning a condition whose condition list holds
                // two conditions with their own rule lists reaches every level.
                if (refresh == true)
                {
                    foreach (Param param in this.parameters)
                    {
                        // Only the three list editor types carry child objects in ExtData. Every
                        // other editor type falls through the switch untouched.
                        switch (param.ObjType)
                        {
                            case ParamEditorType.CONDITIONLIST:
                                // The cast relies on the Param constructor having created a List
                                // of the matching element type for this editor type.
                                List<ICondition> conds = (List<ICondition>)param.ExtData;
                                foreach (ICondition item in conds)
                                {
                                    item.RulesetEntity = value;
                                }
                                break;
                            case ParamEditorType.CONSEQUENCELIST:
                                List<IConsequence> csqs = (List<IConsequence>)param.ExtData;
                                foreach (IConsequence item in csqs)
                                {
                                    item.RulesetEntity = value;
                                }
                                break;
                            case ParamEditorType.RULELIST:
                                List<IRule> rules = (List<IRule>)param.ExtData;
                                foreach (IRule item in rules)
                                {
                                    item.RulesetEntity = value;
                                }
                                break;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Ruleset Entity containing this condition
        /// </summary>
        private IRulesetEntity rulesetEntity;

        /// <summary>List of available parameters</summary>
        private List<Param> parameters = new List<Param>();

        /// <summary>
        /// Construct this object
        /// </summary>
        public AbstractCondition() {
            _logger.Trace("<constructor>AbstractCondition::");
            // Every new instance starts with a fresh UID. DoLoadXML later replaces it with the UID
            // read from XML, so two loads of the same file produce matching UIDs for comparison.
            this.UID = DiffHelper.NewUID();
        }


        /// <summary>
        /// Execute the checkCondition method and handle any exceptions.
        /// </summary>
        public bool DoCheckCondition()
        {
            _logger.Trace("DoCheckCondition::");
            try 
	        {	        
		        // Exceptions from the subclass check are logged and rethrown with a bare throw,
		        // which keeps the original stack trace. The caller still receives the failure
		        // rather than a false result.
		        return this.CheckCondition();
	        }
	        catch (Exception exp)
	        {
                _logger.Error("DoCheckCondition: ", exp);
                throw;
	        }
        }

        /// <summary>
        /// Registers a parameter for user data collection
        /// </summary>
        /// <param name="paramName">Parameter name</param>
        /// <param name="initialValue">Initial parameter value</param>
        /// <param name="label">Label to display</param>
        /// <param name="editorType">Data type</param>
        /// <param name="paramBlank">Determines behavior of a blank parameter value during checking</param>
        /// <exception cref="System.ArgumentException"/>
        public void RegisterParam(String paramName, String initialValue, String label, ParamEditorType editorType = ParamEditorType.TEXTBOX, ParamBlankAction paramBlank = ParamBlankAction.WarnOnBlank)
        {
            _logger.Trace("RegisterParam::paramName(" + LogParam(paramName) + ")"+
                          "  initialValue(" + LogParam(initialValue) + ")"+
                          "  label(" + LogParam(label) + ")"+
                          "  editorType(" + LogParam(editorType) + ")"+
                          "  paramBlank(" + LogParam(paramBlank) + ")");
            // Conditions refuse consequence and rule lists at registration, so among the list
            // editor types only CONDITIONLIST can be added here. The error is logged before it is
            // thrown.
            if (editorType == ParamEditorType.CONSEQUENCELIST || editorType == ParamEditorType.RULELIST)
            {
                ArgumentException exp = new ArgumentException(String.Format("Parameter type <{0}> is not supported for conditions", editorType.ToString()), "editorType");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
            else
            {
                // Parameters are kept in registration order, and that order defines the 1-based UI
                // index, the attribute order in saved XML and the order of the diff hash input.
                // Duplicate names are not rejected, and every name lookup below stops at the first
                // match.
                this.parameters.Add(new Param(paramName, initialValue, label, editorType, paramBlank));
            }
        }
        
        /// <summary>
        /// Get a count of available parameters
        /// </summary>
        public virtual int GetParamCount()
        {
            _logger.Trace("GetParamCount::");
            // LINQ Count() on a List returns the same value as its Count property: the number of
            // registered parameters.
            return this.parameters.Count();
        }

        /// <summary>
        /// Get the label for the specified parameter
        /// </summary>
        /// <param name="paramIndex">Index of parameter</param>
        /// <exception cref="System.ArgumentOutOfRangeException"/>
        public String GetParamLabel(int paramIndex)
        {
            _logger.Trace("GetParamLabel::paramIndex(" + LogParam(paramIndex) + ")");
            // The index is 1-based, with a valid range of 1 to Count. With three parameters, index
            // 3 reads parameters[2], while 0 or 4 throws ArgumentOutOfRangeException after being
            // logged.
            if (paramIndex >= 1 && paramIndex <= this.parameters.Count() && this.parameters.Count() > 0)
            {
                return this.parameters[paramIndex - 1].Label;
            }
            else {
                ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
        }

        /// <summary>
        /// Get the name of the specified parameter
        /// </summary>
        /// <param name="paramIndex">Index of the parameter</param>
        /// <exception cref="System.ArgumentOutOfRangeException"/>
        public virtual String GetParamName(int paramIndex)
        {
            _logger.Trace("GetParamName::paramIndex(" + LogParam(paramIndex) + ")");
            if (paramIndex >= 1 && paramIndex <= this.parameters.Count() && this.parameters.Count() > 0)
            {
                // Same 1-based mapping as GetParamLabel: index 1 returns the name of the first
                // registered parameter.
                return this.parameters[paramIndex - 1].Name;
            }
            else
            {
                ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
        }

        /// <summary>
        /// Get the index for the specified parameter name
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <exception cref="System.ArgumentException"/>
        public virtual int GetParameterIndex(String paramName)
        {
            _logger.Trace("GetParameterIndex::paramName(" + LogParam(paramName) + ")");
            // Unlike the index-based getters, this returns a 0-based position. For the first
            // parameter it returns 0, while GetParamName expects 1 for the same parameter.
            // Matching uses String.Equals, which is ordinal and case-sensitive.
            for (int n = 0; n < this.parameters.Count; ++n)
            {
                if (this.parameters[n].Name.Equals(paramName))
                {
                    return n;
                }
            }
            // An unknown name is logged and raised as ArgumentException instead of returning a
            // sentinel index.
            ArgumentException exp = new ArgumentException("Parameter name[" + paramName + "] not found.", "paramName");
            _logger.Error(exp.Message, exp);
            throw exp;
        }
        
        /// <summary>
        /// Gets the value defined for the specified parameter
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        public String GetParamValue(String paramName)
        {
            _logger.Trace("GetParamValue::paramName(" + LogParam(paramName) + ")");
            // Returns the value of the first parameter with an exactly matching name. An unknown
            // name yields an empty string, so callers cannot tell an unregistered name from a
            // blank value.
            foreach (Param param in this.parameters)
            {
                if (param.Name.Equals(paramName))
                {
                    return param.Value;
                }
            }

            return "";
        }

        /// <summary>
        /// Sets the value for the specified parameter
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <param name="val">Value for the parameter</param>
        public void SetParamValue(String paramName, String val)
        {
            _logger.Trace("SetParamValue::paramName(" + LogParam(paramName) + ")"+
                      "  val(" + LogParam(val) + ")");
            // Only the first parameter with the name is updated. An unknown name is ignored
            // without error.
            foreach (Param param in this.parameters)
            {
                if (param.Name.Equals(paramName))
                {
                    param.Value = val;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets the value defined for the specified parameter
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        public bool GetParamValueBool(String paramName)
        {
            _logger.Trace("GetParamValueBool::paramName(" + LogParam(paramName) + ")");
            // The lookup goes through GetParamValue, so an unknown name arrives here as an empty
            // string and takes the false branch.
            String val = GetParamValue(paramName);
            if (val.Length > 0) 
            {
                try
                {
                    // bool.Parse accepts "true" or "false" in any letter case, such as the "True"
                    // written by SaveControlValue. Any other text, such as "yes", raises an
                    // exception that the catch turns into false.
                    return bool.Parse(val);
                }
                catch (Exception)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Gets the extended data for the specified parameter
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        public Object GetParamExtData(String paramName)
        {
            _logger.Trace("GetParamExtData::paramName(" + LogParam(paramName) + ")");
            foreach (Param param in this.parameters)
            {
                if (param.Name.Equals(paramName))
                {
                    return param.ExtData;
                }
            }

            // Null is returned both for an unknown name and for a parameter whose ExtData was
            // never set, such as a TEXTBOX parameter.
            return null;
        }

        /// <summary>
        /// Sets the extended data for the specified parameter
        /// </summary>
        /// <param name="paramName">Name of the parameter</param>
        /// <param name="paramValue">Value for the parameter</param>
        public void SetParamExtData(String paramName, Object paramValue)
        {
            _logger.Trace("SetParamExtData::paramName(" + LogParam(paramName) + ")"+
                      "  paramValue(" + LogParam(paramValue) + ")");
            // Only the first matching parameter is updated, and unknown names are ignored. The
            // object is stored without checking it against ObjType, yet other methods cast ExtData
            // to the list type of the editor type, so the stored object must match it.
            foreach (Param param in this.parameters)
            {
                if (param.Name.Equals(paramName))
                {
                    param.ExtData = paramValue;
                    return;
                }
            }
        }

        /// <summary>
        /// Gets the parameter data type
        /// </summary>
        /// <param name="paramIndex">Index of the parameter</param>
        /// <exception cref="System.ArgumentOutOfRangeException"/>
        public ParamEditorType GetParameterType(int paramIndex)
        {
            _logger.Trace("GetParameterType::paramIndex(" + LogParam(paramIndex) + ")");
            // Same 1-based range check as the other index-based methods.
            if (paramIndex >= 1 && paramIndex <= this.parameters.Count() && this.parameters.Count() > 0)
            {
                Param param = this.parameters[paramIndex - 1];
                if (param.ObjType == ParamEditorType.COMBOBOX)
                {
                    // For combo boxes, the list is refreshed through the virtual GetComboList each
                    // time the type is requested. A subclass override can therefore supply items
                    // that change over time before PopulateControlValue copies them into the
                    // control.
                    param.ComboList = GetComboList(param.Name, param.ComboList);
                }
                return param.ObjType;
            }
            else
            {
                ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
        }

        /// <summary>
        /// Get a dynamic combobox list
        /// </summary>
        /// <param name="paramName">Name of parameter</param>
        /// <param name="currentList">Current combobox list</param>
        public virtual List<String> GetComboList(String paramName, List<String> currentList)
        {
            _logger.Trace("GetComboList::paramName(" + LogParam(paramName) + ")"+
                          "  currentList(" + LogParam(currentList) + ")");
            // The base version returns the passed list unchanged when it is non-null. Otherwise it
            // reads the named parameter's stored list, using GetParameterIndex's 0-based result
            // directly as the list index. An unknown name throws ArgumentException from that
            // lookup.
            if (currentList == null) {
                return this.parameters[GetParameterIndex(paramName)].ComboList;
            }
            else {
                return currentList;
            }
        }

        /// <summary>
        /// Check a parameter when renaming a field
        /// </summary>
        /// <param name="paramName">Parameter name to check</param>
        /// <param name="origFieldName">Original field name</param>
        /// <param name="newFieldName">New field name</param>
        protected void CheckFieldRenameParam(String paramName, String origFieldName, String newFieldName)
        {
            _logger.Trace("CheckFieldRenameParam::paramName(" + LogParam(paramName) + ")"+
                          "  origFieldName(" + LogParam(origFieldName) + ")"+
                          "  newFieldName(" + LogParam(newFieldName) + ")");
            // Only an exact, case-sensitive match of the whole value is rewritten. A value "Qty"
            // becomes "Total" when Qty is renamed to Total, while "Qty2" is left as it is.
            if (this.GetParamValue(paramName).Equals(origFieldName)) 
            {
                this.SetParamValue(paramName, newFieldName);
            }
        }

        /// <summary>
        /// Check a parameter with extended wrapper when renaming a field
        /// </summary>
        /// <param name="paramName">Parameter name to check</param>
        /// <param name="origFieldName">Original field name</param>
        /// <param name="newFieldName">New field name</param>
        protected void CheckFieldRenameParamExtended(String paramName, String origFieldName, String newFieldName)
        {
            _logger.Trace("CheckFieldRenameParamExtended::paramName(" + LogParam(paramName) + ")"+
                          "  origFieldName(" + LogParam(origFieldName) + ")"+
                          "  newFieldName(" + LogParam(newFieldName) + ")");
            // The extended form finds field references wrapped in double square brackets inside
            // longer text.
            String paramVal = this.GetParamValue(paramName);
            if (paramVal.Contains("[[" + origFieldName + "]]")) {
                // Replace rewrites every bracketed occurrence. Renaming Qty to Count turns
                // "[[Qty]] * [[Price]]" into "[[Count]] * [[Price]]", while a bare Qty without
                // brackets is left untouched.
                paramVal = paramVal.Replace("[[" + origFieldName + "]]", "[[" + newFieldName + "]]");
                this.SetParamValue(paramName, paramVal);
            }
        }

        /// <summary>
        /// Check a parameter when renaming a tag
        /// </summary>
        /// <param name="paramName">Parameter name to check</param>
        /// <param name="origTagName">Original tag name</param>
        /// <param name="newTagName">New tag name</param>
        protected void CheckTagRenameParam(String paramName, String origTagName, String newTagName)
        {
            _logger.Trace("CheckTagRenameParam::paramName(" + LogParam(paramName) + ")"+
                          "  origTagName(" + LogParam(origTagName) + ")"+
                          "  newTagName(" + LogParam(newTagName) + ")");
            // Tags follow the same exact whole-value rule as field renames. Partial matches inside
            // a longer value are not changed.
            if (this.GetParamValue(paramName).Equals(origTagName))
            {
                this.SetParamValue(paramName, newTagName);
            }
        }

        /// <summary>
        /// Populates the control with the specified value
        /// </summary>
        /// <param name="paramIndex">Index of parameter</param>
        /// <param name="ctrl">Editor control to populate</param>
        /// <param name="diffEnabled">Require rules to have changes</param>
        /// <exception cref="System.ArgumentOutOfRangeException"/>
        public virtual void PopulateControlValue(int paramIndex, System.Windows.Forms.Control ctrl, bool diffEnabled)
        {
            _logger.Trace("PopulateControlValue::paramIndex(" + LogParam(paramIndex) + ")"+
                          "  ctrl(" + LogParam(ctrl) + ")"+
                          "  diffEnabled(" + LogParam(diffEnabled) + ")");

            // Same 1-based range check as the getters. A bad index is logged and thrown as
            // ArgumentOutOfRangeException.
            if (paramIndex >= 1 && paramIndex <= this.parameters.Count() && this.parameters.Count() > 0)
            {
                Param param = this.parameters[paramIndex - 1];
                // Each editor type casts ctrl to a specific control class, so passing a control of
                // another kind raises InvalidCastException.
                switch (param.ObjType)
                {
                    case ParamEditorType.TEXTBOX:
                        ((System.Windows.Forms.TextBox)ctrl).Text = param.Value;
                        break;
                    case ParamEditorType.CHECKBOX:
                        // The checkbox stays unchecked when the stored value is blank or is not
                        // text that bool.Parse accepts, because the exception is swallowed.
                        bool checkBoxVal = false;
                        try
                        {
                            checkBoxVal = bool.Parse(param.Value);
                        }
                        catch (Exception)
                        {
                        }
                        ((System.Windows.Forms.CheckBox)ctrl).Checked = checkBoxVal;
                        break;
                    case ParamEditorType.COMBOBOX:
                        System.Windows.Forms.ComboBox combobox = (System.Windows.Forms.ComboBox)ctrl;
                        // Items are cleared before the list is added, so populating the same
                        // control again does not duplicate entries. ComboList must be non-null
                        // here, which the refresh in GetParameterType or a GetComboList override
                        // provides.
                        combobox.Items.Clear();
                        combobox.Items.AddRange(param.ComboList.ToArray());
                        combobox.DropDownStyle = param.ComboBoxStyle;
                        // The text is set last, after the items and the drop-down style are in
                        // place.
                        combobox.Text = param.Value;
                        break;
                    case ParamEditorType.FIELDLIST:
                    // Field and group lists only receive the stored text. This method does not
                    // fill their item lists.
                    case ParamEditorType.GROUPLIST:
                        ((System.Windows.Forms.ComboBox)ctrl).Text = param.Value;
                        break;
                    case ParamEditorType.DIALOG:
                        ((ICtlDialogParamControl)ctrl).SetDialogJSON(param.Value);
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        ((ICtlConditionListParamEditor)ctrl).SetConditionList(((List<ICondition>)param.ExtData), this.rulesetEntity, diffEnabled);
                        break;
                    default:
                        // Any editor type without a case above, such as the consequence and rule
                        // lists that RegisterParam refuses, is reported with the same out-of-range
                        // exception used for a bad index.
                        ArgumentOutOfRangeException exp =new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                        _logger.Error(exp.Message,exp);
                        throw exp;
                }
            }
            else
            {
                ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
        }

        /// <summary>
        /// Saves control value to object variables
        /// </summary>
        /// <param name="paramIndex">Index of parameter</param>
        /// <param name="ctrl">Editor control to save</param>
        /// <exception cref="System.ArgumentOutOfRangeException"/>
        public void SaveControlValue(int paramIndex, System.Windows.Forms.Control ctrl)
        {
            _logger.Trace("SaveControlValue::paramIndex(" + LogParam(paramIndex) + ")"+
                          "  ctrl(" + LogParam(ctrl) + ")");
            // Same 1-based range check as PopulateControlValue. Each case reads from the same
            // control class that PopulateControlValue writes to.
            if (paramIndex >= 1 && paramIndex <= parameters.Count() && parameters.Count() > 0) 
            {
                Param param = this.parameters[paramIndex - 1];
                switch (param.ObjType)
                {
                    case ParamEditorType.TEXTBOX:
                        param.Value = ((System.Windows.Forms.TextBox)ctrl).Text;
                        break;
                    case ParamEditorType.CHECKBOX:
                        // Checked.ToString() yields "True" or "False", and both read back through
                        // bool.Parse in PopulateControlValue and GetParamValueBool.
                        param.Value = ((System.Windows.Forms.CheckBox)ctrl).Checked.ToString();
                        break;
                    case ParamEditorType.COMBOBOX:
                    case ParamEditorType.FIELDLIST:
                    case ParamEditorType.GROUPLIST:
                        param.Value = ((System.Windows.Forms.ComboBox)ctrl).Text;
                        break;
                    // For dialog and list types, this method leaves both Value and ExtData
                    // unchanged. Their data is not read back from the control here.
                    case ParamEditorType.DIALOG:
                    case ParamEditorType.CONDITIONLIST:
                    case ParamEditorType.CONSEQUENCELIST:
                    case ParamEditorType.RULELIST:
                        break;
                    default:
                        ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                        _logger.Error(exp.Message, exp);
                        throw exp;
                }
            }
            else
            {
                ArgumentOutOfRangeException exp = new ArgumentOutOfRangeException(String.Format("Parameter index[{0}] out of range.", paramIndex), "paramIndex");
                _logger.Error(exp.Message, exp);
                throw exp;
            }
        }
    
        /// <summary>
        /// Loads condition from specified XML element
        /// </summary>
        /// <param name="passEl">XML element to read</param>
        [ExcludeFromCodeCoverage]
        public void DoLoadXML(System.Xml.Linq.XElement passEl)
        {
            _logger.Trace("DoLoadXML::passEl(" + LogParam(passEl) + ")");

            // The UID is taken from the element so that conditions loaded from two copies of a
            // ruleset can be paired by UID in DoCompare.
            this.UID = DiffHelper.GetUIDFromXml(passEl, this);

            // XElement implements IXmlLineInfo. Line and position read 0 unless the document was
            // loaded with line info enabled, and a result looks like "12 : 5".
            System.Xml.IXmlLineInfo lineInfo = (System.Xml.IXmlLineInfo)passEl;
            this.fileLine = String.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            // Only registered parameters are read, so subclasses must register them before this
            // call. XML content under unregistered names is ignored.
            foreach (Param param in this.parameters)
            {
                switch (param.ObjType)
                {
                    case ParamEditorType.RULELIST:
                        // Here the child element named after the parameter must be present,
                        // because its Elements() are read without a null check.
                        System.Xml.Linq.XElement ruleListElement = passEl.Element(param.Name);
                        // A new list replaces ExtData, so any rules already held are dropped.
                        // Child elements not named "rule" are skipped.
                        List<IRule> rules = new List<IRule>();
                        foreach (System.Xml.Linq.XElement ruleElement in ruleListElement.Elements())
                        {
                            if (ruleElement.Name.Equals("rule"))
                            {
                                Rule rule = new Rule(this.RulesetEntity);
                                // The entity is given both to the constructor and through the
                                // property. Assigning the property on a fresh rule registers its
                                // listeners.
                                rule.RulesetEntity = this.rulesetEntity;
                                rule.DoLoadXML(ruleElement);
                                rules.Add(rule);
                            }
                        }

                        param.ExtData = rules;
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        System.Xml.Linq.XElement cndListElement = passEl.Element(param.Name);
                        // A missing list element leaves the existing condition list as it was.
                        if (cndListElement == null)
                        {
                            break;
                        }
                        // Conditions are loaded into the list object created at registration, so
                        // it keeps its identity. rulesetEntity must already be set, since its
                        // context provides the loader.
                        this.rulesetEntity.RulesetContext.ConditionUtil.LoadList((List<ICondition>)param.ExtData, cndListElement, this.rulesetEntity);
                        break;
                    case ParamEditorType.CONSEQUENCELIST:
                        // Consequence list elements are not read by this method.
                        break;
                    default:
                        // Simple parameters come from the attribute named after the parameter.
                        param.Value = passEl.GetAttributeString(param.Name);
                        // Default, the initial value given to RegisterParam, is restored only when
                        // the read value is empty and the attribute is absent. With an initial
                        // value of "5", an attribute x="" stays empty, while a missing attribute
                        // gives "5".
                        if (param.Value.Equals("") && passEl.Attribute(param.Name) == null) 
                        {
                            param.Value = param.Default;
                        }
                        break;
                }
            }

            // The subclass hook runs after every parameter is loaded, so an override can rely on
            // the parameter values.
            doLoadAddlXML(passEl);
        }

        /// <summary>File and line number from xml: element</summary>
        public string FileLine {
            get { return fileLine; }
            // FileLine is set only by DoLoadXML. A condition never loaded from XML reports null.
            private set { fileLine = value; }
        }
        private string fileLine;  


        /// <summary>
        /// Loads additional XML from specified element
        /// </summary>
        /// <param name="element">XML element to read from</param>
        [ExcludeFromCodeCoverage]
        protected virtual void doLoadAddlXML(System.Xml.Linq.XElement element)
        {
            // The base hook only traces. Subclasses override it to read extra content from the
            // same element.
            _logger.Trace("doLoadAddlXML::element(" + LogParam(element) + ")");
        }
        
        /// <summary>
        /// Saves condition to specified XML writer
        /// </summary>
        /// <param name="writer">XML writer to write to</param>
        /// <param name="excludeUID">Exclude the UID during save?</param>
        [ExcludeFromCodeCoverage]
        public void DoSaveXML(System.Xml.XmlWriter writer, bool excludeUID)
        {
            _logger.Trace("DoSaveXML::writer(" + LogParam(writer) + ")" +
                          "  excludeUID(" + LogParam(excludeUID) + ")");
            // Every condition, nested ones included, is written as a "condition" element.
            writer.WriteStartElement("condition");

            // Type.ToString() gives the namespace-qualified class name, which becomes the impl
            // attribute identifying the concrete class.
            String typeName = this.GetType().ToString();
            // In legacy mode the type name prefix "Telsatra." is rewritten to "BravoTia.". Replace
            // acts on every occurrence in the name, not only the prefix. rulesetEntity must be set
            // before saving.
            if (this.rulesetEntity.RulesetContext.SaveLegacy == true && typeName.StartsWith("Telsatra."))
            {
                typeName = typeName.Replace("Telsatra.", "BravoTia.");
            }
            writer.WriteAttributeString("impl", typeName);
            // When excludeUID is true, the uid attribute is left out here and in every nested
            // child, because the same flag is passed down.
            if (excludeUID == false)
                writer.WriteAttributeString("uid", this.UID);

            // XmlWriter requires attributes before any child element, so simple parameters are
            // written in this first pass and list parameters in the second.
            foreach (Param param in this.parameters)
            {
                // Dialog values are excluded here and are not written in the second pass either,
                // so this method does not save them.
                if ((param.ObjType == ParamEditorType.CONSEQUENCELIST) == false &&
                    (param.ObjType == ParamEditorType.RULELIST) == false &&
                    (param.ObjType == ParamEditorType.DIALOG) == false &&
                    (param.ObjType == ParamEditorType.CONDITIONLIST) == false) {
                    writer.WriteAttributeString(param.Name, param.Value);
                }
            }

            foreach (Param param in this.parameters)
            {
                // Each list parameter becomes an element named after the parameter that wraps its
                // children's own elements. A condition list "subConditions" holding two conditions
                // gives subConditions containing two condition elements.
                if (param.ObjType == ParamEditorType.CONSEQUENCELIST)
                {
                    writer.WriteStartElement(param.Name);
                    foreach (IConsequence csq in ((List<IConsequence>)param.ExtData))
                    {
                        csq.DoSaveXML(writer, excludeUID);
                    }
                    writer.WriteEndElement();
                }

                if (param.ObjType == ParamEditorType.RULELIST)
                {
                    writer.WriteStartElement(param.Name);
                    foreach (IRule rule in ((List<IRule>)param.ExtData))
                    {
                        rule.DoSaveXML(writer, excludeUID);
                    }
                    writer.WriteEndElement();
                }

                if (param.ObjType == ParamEditorType.CONDITIONLIST)
                {
                    writer.WriteStartElement(param.Name);
                    foreach (ICondition cond in ((List<ICondition>)param.ExtData))
                    {
                        cond.DoSaveXML(writer, excludeUID);
                    }
                    writer.WriteEndElement();
                }
            }

            // The subclass hook runs before the closing tag, so its output lands inside this
            // condition element.
            this.doSaveAddlXML(writer);

            writer.WriteEndElement();
        }

        /// <summary>
        /// Saves additional XML to specified XML writer
        /// </summary>
        /// <param name="writer">XML writer to write to</param>
        protected virtual void doSaveAddlXML(System.Xml.XmlWriter writer)
        {
            // The base hook only traces. Subclasses override it to write extra content inside the
            // condition element.
            _logger.Trace("doSaveAddlXML::writer(" + LogParam(writer) + ")");
        }

        /// <summary>
        /// Compares this condition to the specified condition.  The IsDiff 
        /// property is changed to true if conditions are different
        /// </summary>
        /// <param name="passedCompare">Condition to compare</param>
        /// <param name="recursive">Compare child objects?</param>
        /// <exception cref="CantCompareRulesetsException"/>
        public virtual void DoCompare(Object passedCompare, bool recursive = true)
        {
            _logger.Trace("DoCompare::passedCompare(" + LogParam(passedCompare) + ")"+
                          "  recursive(" + LogParam(recursive) + ")");
            // A null argument reuses the previously stored compare object. If there is none, the
            // condition is marked different, since it has nothing to match.
            if (passedCompare == null)
            {
                if (this.compareObject != null)
                {
                    passedCompare = this.compareObject;
                }
                else
                {
                    this.IsDiff = true;
                    return;
                }
            }

            // The runtime types must be identical. A subclass compared with its base type is
            // rejected with CantCompareRulesetsException.
            if (passedCompare.GetType() == this.GetType())
            {
                // IsDiff is preset to true and then settled by the hash comparison below.
                this.IsDiff = true;
                AbstractCondition cond = (AbstractCondition)passedCompare;

                // The compare object is stored for later null-argument calls, GetDiffType,
                // CompareObject and ClearCompareObject.
                this.compareObject = cond;

                // Both sides must carry the same UID. The nested loops below only pair children
                // whose UIDs are equal.
                if (!cond.UID.Equals(this.UID))
                {
                    throw new CantCompareRulesetsException("UID's of "+this.GetType().Name+"'s don't match");
                }

                // Both DiffHash values must already exist from GenerateDiffHash. When they differ,
                // both sides are flagged. When they match, only this side is cleared, and the
                // other side's flag is left as it was.
                if (!cond.DiffHash.Equals(this.DiffHash))
                {
                    this.IsDiff = true;
                    cond.IsDiff = true;
                }
                else {
                    this.IsDiff = false;
                }

                // Children are paired by UID within the same-named list of the other condition. A
                // child with no partner is not compared and keeps its earlier state.
                if (recursive)
                {
                    foreach (Param parameter in this.parameters)
                    {
                        switch (parameter.ObjType)
                        {
                            case ParamEditorType.CONSEQUENCELIST:
                                List<IConsequence> csqs = (List<IConsequence>)parameter.ExtData;
                                List<IConsequence> otherCsqs = (List<IConsequence>)cond.GetParamExtData(parameter.Name);
                                foreach (IConsequence csq in csqs)
                                {
                                    IConsequence otherCsq = otherCsqs.FirstOrDefault(m => (m.UID == csq.UID));
                                    if (otherCsq != null) {
                                        csq.DoCompare(otherCsq, recursive);
                                    }
                                }
                                break;
                            case ParamEditorType.RULELIST:
                                List<IRule> rules = (List<IRule>)parameter.ExtData;
                                List<IRule> otherRules = (List<IRule>)cond.GetParamExtData(parameter.Name);
                                foreach (IRule rule in rules)
                                {
                                    IRule otherRule = otherRules.FirstOrDefault(m => (m.UID == rule.UID));
                                    if (otherRule != null)
                                    {
                                        rule.DoCompare(otherRule, recursive);
                                    }
                                }
                                break;
                            case ParamEditorType.CONDITIONLIST:
                                List<ICondition> conditions = (List<ICondition>)parameter.ExtData;
                                List<ICondition> otherConditions = (List<ICondition>)cond.GetParamExtData(parameter.Name);
                                foreach (ICondition condition in conditions)
                                {
                                    ICondition otherCondition = otherConditions.FirstOrDefault(m => (m.UID == condition.UID));
                                    if (otherCondition != null)
                                    {
                                        condition.DoCompare(otherCondition, recursive);
                                    }
                                }
                                break;
                        }
                    }
                }

            }
            else {
                throw new CantCompareRulesetsException("Trying to compare "+this.GetType().Name+" to non-"+this.GetType().Name);
            }
        }

        /// <summary>
        /// UID of condition for diff purposes.
        /// </summary>
        public virtual string UID
        {
            get;
            private set;
        }

        /// <summary>
        /// Hash of conditions settings for diff purposes
        /// </summary>
        public string DiffHash
        {
            get;
            private set;
        }

        /// <summary>
        /// Generate the diff hash string
        /// </summary>
        /// <param name="recursive">Also generate hashes for child objects?</param>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace("GenerateDiffHash::recursive(" + LogParam(recursive) + ")");
            StringBuilder strHash = new StringBuilder();
            // The hash input joins name, value and editor type name for every parameter in
            // registration order. A TEXTBOX named Field with value Qty contributes
            // "FieldQtyTEXTBOX".
            foreach (Param param in this.parameters)
            {
                strHash.Append(param.Name);
                strHash.Append(param.Value);
                strHash.Append(param.ObjType);

                switch (param.ObjType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> csqs = (List<IConsequence>)param.ExtData;
                        foreach (IConsequence csq in csqs)
                        {
                            // Only child UIDs enter this hash, not their contents. Adding,
                            // removing or reordering children changes this hash, while an edit
                            // inside a child changes only that child's own hash.
                            strHash.Append(csq.UID);
                            if (recursive)
                            {
                                // With recursive set, each child's hash is regenerated as its UID
                                // is appended.
                                csq.GenerateDiffHash(recursive);
                            }
                        }
                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> rules = (List<IRule>)param.ExtData;
                        foreach (IRule rule in rules)
                        {
                            strHash.Append(rule.UID);
                            if (recursive)
                            {
                                rule.GenerateDiffHash(recursive);
                            }
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> conditions = (List<ICondition>)param.ExtData;
                        foreach (ICondition condition in conditions)
                        {
                            strHash.Append(condition.UID);
                            if (recursive)
                            {
                                condition.GenerateDiffHash(recursive);
                            }
                        }
                        break;
                }
            }

            // DiffHelper.InitHash turns the accumulated string into the stored DiffHash used by
            // DoCompare.
            this.DiffHash = DiffHelper.InitHash(strHash);
        }

        /// <summary>
        /// Indicates if condition is different from compare object
        /// </summary>
        public virtual bool IsDiff { get; private set; }

        /// <summary>
        /// Gets the diff type for this condition when compared
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace("GetDiffType::");
            // A condition that differs, or was never compared, is DIFFERENT. Otherwise any child
            // that is not SAME makes it CHILD_DIFF, and only when every child is SAME does it
            // report SAME.
            if (this.IsDiff || !this.HasCompareObject())
            {
                return DiffType.DIFFERENT;
            }

            foreach (Param parameter in this.parameters)
            {
                switch (parameter.ObjType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> csqs = (List<IConsequence>)parameter.ExtData;
                        List<IConsequence> otherCsqs = (List<IConsequence>)compareObject.GetParamExtData(parameter.Name);
                        foreach (IConsequence csq in csqs)
                        {
                            // The first child that is not SAME ends the scan. Later children and
                            // later parameters are not examined.
                            if (csq.GetDiffType() != DiffType.SAME)
                            {
                                return DiffType.CHILD_DIFF;
                            }
                        }
                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> rules = (List<IRule>)parameter.ExtData;
                        List<IRule> otherRules = (List<IRule>)compareObject.GetParamExtData(parameter.Name);
                        foreach (IRule rule in rules)
                        {
                            if (rule.GetDiffType() != DiffType.SAME)
                            {
                                return DiffType.CHILD_DIFF;
                            }
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> conditions = (List<ICondition>)parameter.ExtData;
                        List<ICondition> otherConditions = (List<ICondition>)compareObject.GetParamExtData(parameter.Name);
                        foreach (ICondition condition in conditions)
                        {
                            if (condition.GetDiffType() != DiffType.SAME)
                            {
                                return DiffType.CHILD_DIFF;
                            }
                        }
                        break;
                }
            }

            return DiffType.SAME;
        }

        /// <summary>
        /// Object that this condition has been compared to
        /// </summary>
        public virtual IDiff CompareObject
        {
            get { return this.compareObject; }
        }

        /// <summary>
        /// Checks if condition has a comparison object
        /// </summary>
        public bool HasCompareObject()
        {
            _logger.Trace("HasCompareObject::");
            // This becomes true only after DoCompare has matched this condition with another
            // instance.
            return (this.compareObject != null);
        }

        /// <summary>
        /// Clears the compare object
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace("ClearCompareObject::");
            // The compare object is cleared for this condition and, through the switch below, for
            // every nested child. Afterwards GetDiffType reports DIFFERENT until a new comparison
            // runs.
            this.compareObject = null;
            foreach (Param parameter in this.parameters)
            {
                switch (parameter.ObjType)
                {
                    case ParamEditorType.CONSEQUENCELIST:
                        List<IConsequence> csqs = (List<IConsequence>)parameter.ExtData;
                        foreach (IConsequence csq in csqs)
                        {
                            csq.ClearCompareObject();
                        }
                        break;
                    case ParamEditorType.RULELIST:
                        List<IRule> rules = (List<IRule>)parameter.ExtData;
                        foreach (IRule rule in rules)
                        {
                            rule.ClearCompareObject();
                        }
                        break;
                    case ParamEditorType.CONDITIONLIST:
                        List<ICondition> conditions = (List<ICondition>)parameter.ExtData;
                        foreach (ICondition condition in conditions)
                        {
                            condition.ClearCompareObject();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Copy of object that we're comparing to
        /// </summary>
        protected AbstractCondition compareObject;
       
        /// <summary>
        /// Search for a particular item
        /// </summary>
        /// <param name="oSearchType">Type of search to perform</param>
        /// <param name="sSearch">String searched for</param>
        public bool search(Telsatra.AgiliProve.Core.API.Enums.SearchType oSearchType, String sSearch)
        {
            _logger.Trace("search::oSearchType("+LogParam(oSearchType)+")"+
                          "  sSearch(" + LogParam(sSearch) + ")");
            // Search in parameter values
            foreach (Param param in this.parameters)
            {
                // A text search matches a case-insensitive substring of any parameter's value or
                // label.
                if (oSearchType == Telsatra.AgiliProve.Core.API.Enums.SearchType.TEXT)
                {
                    if (param.Value.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) 
                        return true;
                    if (param.Label.Contains(sSearch, StringComparison.OrdinalIgnoreCase)) 
                        return true;
                }

                if (param.ObjType == ParamEditorType.CONSEQUENCELIST)
                {
                    List<IConsequence> csqs = (List<IConsequence>)param.ExtData;

                    foreach (IConsequence csq in csqs)
                    {
    	                // A consequence search matches the exact, namespace-qualified type name of
    	                // a consequence in this list.
    	                if (oSearchType == Telsatra.AgiliProve.Core.API.Enums.SearchType.CONSEQUENCE && csq.GetType().FullName.Equals(sSearch))
                        {
                            return true;
                        }

                        // Children implementing ISearchable are searched recursively with the same
                        // type and text. GetInterface looks the interface up by its full name.
                        if (csq.GetType().GetInterface(typeof(ISearchable).FullName) != null &&
                                      ((ISearchable)csq).search(oSearchType, sSearch) == true)
                        {
                            return true;
                        }
                    }
                }
                
                if (param.ObjType == ParamEditorType.CONDITIONLIST)
                {
                    List<ICondition> conds = (List<ICondition>)param.ExtData;

                    foreach (ICondition cond in conds)
                    {
                        // A condition search matches the exact, namespace-qualified type name of a
                        // nested condition. Nested searchable conditions are then searched
                        // recursively.
                        if (oSearchType == Telsatra.AgiliProve.Core.API.Enums.SearchType.CONDITION && cond.GetType().FullName.Equals(sSearch))
                        {
                            return true;
                        }

                        if (cond.GetType().GetInterface(typeof(ISearchable).FullName) != null && ((ISearchable)cond).search(oSearchType, sSearch) == true)
                        {
                            return true;
                        }
                    }
                }

                // search the values within this type of parameter
                if (param.ObjType == ParamEditorType.RULELIST)
                {
                    List<IRule> rules = (List<IRule>)param.ExtData;

                    foreach (IRule rule in rules)
                    {
                        // Within rule lists, a condition search checks only each rule's direct
                        // conditions by exact type name. It does not search deeper.
                        if (oSearchType == Telsatra.AgiliProve.Core.API.Enums.SearchType.CONDITION)
                        {
                            foreach (ICondition cond in rule.Conditions)   
                            {
                                if (cond.GetType().FullName.Equals(sSearch))
                                {
                                    return true;
                                }
                            }
                        }

                        // A text search within rule lists checks only the rule name,
                        // case-insensitively. Other search types are not applied to rules here.
                        if (oSearchType == Telsatra.AgiliProve.Core.API.Enums.SearchType.TEXT &&
                            rule.Name.Contains(sSearch, StringComparison.OrdinalIgnoreCase))
                        {
                            return true;
                        }
                    }

                }
            }

            // False is returned only after every parameter and its children failed to match.
            return false;
        }

        /// <summary>
        /// Stores Condition parameters.
        /// </summary>
        private class Param
        {
            /// <summary>Name of the parameter</summary>
            public String Name
            {
                get;
                set;
            }
            /// <summary>Label for the parameter</summary>
            public String Label
            {
                get;
                set;
            }
            /// <summary>Default value for the parameter</summary>
            public String Default
            {
                get;
                set;
            }
            /// <summary>What object is storing this data?</summary>
            public ParamEditorType ObjType
            {
                get;
                set;
            }
            /// <summary>Value if the parameter</summary>
            public String Value
            {
                get;
                set;
            }
            /// <summary>Combobox items, if applicable</summary>
            public List<String> ComboList
            {
                get;
                set;
            }
            /// <summary>Combobox style, if applicable</summary>
            public System.Windows.Forms.ComboBoxStyle ComboBoxStyle
            {
                get;
                set;
            }
            /// <summary>Determines behavior of a blank parameter value during checking</summary>
            public ParamBlankAction ParamBlank
            {
                get;
                set;
            }

            /// <summary>Extended data, if applicable</summary>
            public Object ExtData
            {
                get;
                set;
            }

            /// <summary>
            /// Constructor for Param object
            /// </summary>
            /// <param name="name">Name of the parameter</param>
            /// <param name="value">Value for the parameter</param>
            /// <param name="label">Label for the parameter</param>
            /// <param name="objType">Data type of parameter</param>
            /// <param name="paramBlank">Determines behavior of a blank parameter value during checking</param>
            public Param(String name, String value, String label, ParamEditorType objType, ParamBlankAction paramBlank)
            {
                this.Name = name;
                this.Label = label;
                this.ObjType = objType;
                this.Value = value;
                // Default keeps a separate reference to the initial value, so DoLoadXML can
                // restore it when the parameter's attribute is missing.
                this.Default = value;
                this.ParamBlank = paramBlank;

                // List editor types get an empty list of the matching element type up front. The
                // casts elsewhere therefore hold and start with zero items, while every other type
                // leaves ExtData null.
                if (objType == ParamEditorType.CONDITIONLIST)
                    this.ExtData = new List<ICondition>();
                if (objType == ParamEditorType.CONSEQUENCELIST)
                    this.ExtData = new List<IConsequence>();
                if (objType == ParamEditorType.RULELIST)
                    this.ExtData = new List<IRule>();
            }
        }
    }
}

/*
 * Keeps the ordered list of project parameter definitions for one ruleset context. It creates and
 * reorders parameters, copies their defaults into global variables, and builds a JSON dialog that
 * lets a user edit them. It also persists the list to XML and compares it with another list.
 * Comparison depends on state set up beforehand: GenerateDiffHash must have run on both lists, and
 * both must share the same UID, before DoCompare is called. DoCompare remembers its peer, so a
 * later call with null reuses it, and ClearCompareObject resets that link for the list and each
 * parameter.
 */
namespace Telsatra.AgiliProve.Core.Ruleset
{
    using System;
    using System.Xml;
    using System.Text;
    using Telsatra.AgiliProve.Core.API.Interfaces.DAL;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
    using System.Collections.Generic;
    using System.Xml.Linq;
    using System.Linq;
    using Telsatra.AgiliProve.Core.API.Exceptions;
    using Telsatra.AgiliProve.Core.API.Helpers;
    using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset.UIControl;
    using Telsatra.AgiliProve.Core.API.Models.Ruleset.UIControl;
    using Telsatra.AgiliProve.Core.API.Enums;
    using Newtonsoft.Json;
    using Telsatra.AgiliProve.Core.API.Extensions;
    using Telsatra.Analyzer.Log;

    [AnalyzeLogging]
    public partial class ProjectParamList : IProjectParamList, IPersist, IDiff
    {
        /// <summary>
        /// The UID generated here is a placeholder identity; DoLoadXML replaces it with the one
        /// stored in the XML.
        /// </summary>
        public ProjectParamList(IRulesetContext rulesetContext)
        {
            _logger.Trace($"<constructor>ProjectParamList::{nameof(rulesetContext)}({rulesetContext.LogParam()})");
            this.rulesetContext = rulesetContext;
            UID = DiffHelper.NewUID();
        }

        IRulesetContext rulesetContext;
        /// <summary>
        /// Order matters here: it sets the order of dialog controls, of saved elements and of the
        /// UIDs that make up DiffHash.
        /// </summary>
        List<IProjectParamRuleset> projectParams = new List<IProjectParamRuleset>();

        public List<IProjectParamRuleset> ParamList { get { return projectParams; } }

        /// <summary>
        /// Names are compared case-sensitively with string Equals, so "Port" and "port" can both
        /// exist. A duplicate is logged and raises ArgumentException. A new parameter gets only its
        /// VarName; the other properties keep their defaults until the caller sets them.
        /// </summary>
        public IProjectParamRuleset createNewParam(string varName)
        {
            _logger.Trace($"{nameof(createNewParam)}::{nameof(varName)}({varName.LogParam()})");
            foreach (IProjectParamRuleset param in projectParams)
            {
                if (param.VarName.Equals(varName))
                {
                    ArgumentException exc = new ArgumentException(string.Format("varName({0}) already exists", varName), "varName");
                    _logger.Error(exc.Message, exc);
                    throw exc;
                }
            }

            IProjectParamRuleset newParam = new ProjectParamRuleset();
            newParam.VarName = varName;
            projectParams.Add(newParam);

            return newParam;
        }

        /// <summary>
        /// Writes every parameter's DefaultValue into the Global scope in list order, so a name
        /// loaded twice from XML is set last by its later entry. Always returns true.
        /// </summary>
        public bool InitializeEnvironemnt()
        {
            _logger.Trace($"{nameof(InitializeEnvironemnt)}::");
            foreach (IProjectParam param in projectParams)
            {
                rulesetContext.SetVariable(param.VarName, param.DefaultValue, RulesetVarType.Global);
            }

            return true;
        }

        public int ParamCount()
        {
            _logger.Trace($"{nameof(ParamCount)}::");
            return projectParams.Count;
        }

        /// <summary>
        /// The submit action comes from the transaction variable "uiActionName", so that variable
        /// should be set before this is called. Parameters whose type is not Checkbox, Text or
        /// DropDown get no control.
        /// </summary>
        public String GetDialogJSON()
        {
            _logger.Trace($"{nameof(GetDialogJSON)}::");
            API.Models.Ruleset.UIControl.Dialog dialog = new API.Models.Ruleset.UIControl.Dialog();

            dialog.Title = "Project Parameters";
            dialog.CancelText = "Cancel";
            dialog.SubmitText = "Accept";
            dialog.CancelAction = "";
            dialog.SubmitAction = rulesetContext.GetVariable("uiActionName", RulesetVarType.Transaction);

            foreach (IProjectParam param in projectParams)
            {
                switch (param.ParamType)
                {
                    case ParamType.Checkbox:
                        API.Models.Ruleset.UIControl.CheckBoxInput checkInput = new API.Models.Ruleset.UIControl.CheckBoxInput();
                        checkInput.Label = param.Label;
                        // The checked and unchecked values both come from AddlInfo, taken before
                        // and after its comma. Unlike text and drop-down inputs, the checkbox is
                        // not pre-filled from the current global value.
                        checkInput.CheckedValue = param.AddlInfo.GetTextBefore(",");
                        checkInput.UnCheckedValue = param.AddlInfo.GetTextAfter(",");
                        checkInput.SubmitVariable = param.VarName;
                        dialog.Controls.Add(checkInput);
                        break;
                    case ParamType.Text:
                        API.Models.Ruleset.UIControl.TextInput textInput = new API.Models.Ruleset.UIControl.TextInput();
                        textInput.Label = param.Label;
                        // Shows the current global value when one exists, so reopening the dialog
                        // shows what was last applied instead of the default.
                        if (rulesetContext.VariableExists(param.VarName, RulesetVarType.Global))
                        {
                            textInput.Text = rulesetContext.GetVariable(param.VarName, RulesetVarType.Global);
                        }
                        else
                        {
                            textInput.Text = param.DefaultValue;
                        }
                        textInput.SubmitVariable = param.VarName;
                        dialog.Controls.Add(textInput);
                        break;
                    case ParamType.DropDown:
                        API.Models.Ruleset.UIControl.DropDownInput dropDownInput = new API.Models.Ruleset.UIControl.DropDownInput();
                        dropDownInput.Label = param.Label;
                        // AddlInfo is passed through unchanged as the item list; its format is
                        // left to whatever renders the dialog.
                        dropDownInput.DropDownItems = param.AddlInfo;
                        if (rulesetContext.VariableExists(param.VarName, RulesetVarType.Global))
                        {
                            dropDownInput.SelectedItem = rulesetContext.GetVariable(param.VarName, RulesetVarType.Global);
                        }
                        else
                        {
                            dropDownInput.SelectedItem = param.DefaultValue;
                        }
                        dropDownInput.SubmitVariable = param.VarName;
                        dialog.Controls.Add(dropDownInput);
                        break;
                }

            }

            // TypeNameHandling.Objects adds a "$type" entry to each object, so the reader can
            // rebuild the concrete control classes from the shared Controls list.
            var jsonString = JsonConvert.SerializeObject(dialog, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Objects });
            return jsonString;
        }

        /// <summary>
        /// Moves the item up by count places, stopping at the top. Index 0 or an index out of range
        /// does nothing. With five items, MoveUp(3, 1) puts the item at index 2, and MoveUp(3, 5)
        /// gives 3 - 5 &lt; 0, so it goes to index 0.
        /// </summary>
        public void MoveUp(int index, int count)
        {
            _logger.Trace($"{nameof(MoveUp)}::{nameof(index)}({index.LogParam()})  {nameof(count)}({count.LogParam()})");
            if (index > 0 && index < projectParams.Count)
            {
                IProjectParamRuleset itm = projectParams[index];
                projectParams.RemoveAt(index);
                if (index - count < 0)
                {
                    projectParams.Insert(0, itm);
                }
                else
                {
                    projectParams.Insert(index - count, itm);
                }
            }
        }

        /// <summary>
        /// The last item and out-of-range indexes are ignored. The bound is checked after RemoveAt,
        /// when Count is already one less. With five items, MoveDown(1, 2) leaves four items and
        /// inserts at index 3. MoveDown(3, 5) gives 8 &gt; 4, so the item is appended at index 4.
        /// </summary>
        public void MoveDown(int index, int count)
        {
            _logger.Trace($"{nameof(MoveDown)}::{nameof(index)}({index.LogParam()})  {nameof(count)}({count.LogParam()})");
            if (index >= 0 && index < projectParams.Count - 1)
            {
                IProjectParamRuleset itm = projectParams[index];
                projectParams.RemoveAt(index);
                if (index + count > projectParams.Count)
                {
                    projectParams.Insert(projectParams.Count, itm);
                }
                else
                {
                    projectParams.Insert(index + count, itm);
                }
            }
        }

        #region IPersist Implementation
        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoLoadXML(XElement passEl)
        {
            _logger.Trace($"{nameof(DoLoadXML)}::{nameof(passEl)}({passEl.LogParam()})");
            // XElement implements IXmlLineInfo; the numbers are zero unless the XML was loaded
            // with line information enabled.
            IXmlLineInfo lineInfo = passEl;
            this.FileLine = string.Format("{0} : {1}", lineInfo.LineNumber, lineInfo.LinePosition);

            UID = DiffHelper.GetUIDFromXml(passEl, this);

            // The list starts again from the XML on each load; names are not checked for duplicates here.
            this.ParamList.Clear();
            // Only "projectParam" children become parameters; other elements are ignored.
            foreach (var el in passEl.Elements())
            {
                switch (el.Name.LocalName)
                {
                    case "projectParam":
                        IProjectParamRuleset gen = new ProjectParamRuleset();
                        gen.DoLoadXML(el);
                        this.ParamList.Add(gen);
                        break;
                }
            }
        }

        public String FileLine { get; private set; }

        [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
        public void DoSaveXML(XmlWriter writer, bool excludeUID)
        {
            _logger.Trace($"{nameof(DoSaveXML)}::{nameof(writer)}({writer.LogParam()})  {nameof(excludeUID)}({excludeUID.LogParam()})");
            writer.WriteStartElement("projectParamList");
            if (!excludeUID)
            {
                writer.WriteAttributeString("uid", UID);
            }

            foreach (var gen in projectParams)
            {

                gen.DoSaveXML(writer, excludeUID);
            }
            writer.WriteEndElement();
        }
        #endregion

        #region IDiff Implementation

        /// <summary>
        /// Called with null, it reuses the stored peer, or marks this list different and returns if
        /// there is none. It throws when the peer is a different type or has a different UID.
        /// IsDiff is left true when the hashes differ or when one of this list's parameters has no
        /// UID match in the peer. Parameters present only in the peer show up here only through the
        /// hash.
        /// </summary>
        public void DoCompare(object passedCompare, bool recursive = true)
        {
            _logger.Trace($"{nameof(DoCompare)}::{nameof(passedCompare)}({passedCompare.LogParam()})  {nameof(recursive)}({recursive.LogParam()})");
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
            if (passedCompare is ProjectParamList)
            {
                // IsDiff is set and the peer is stored before the UID check, so a throw leaves
                // this list marked different with the peer remembered.
                IsDiff = true;
                ProjectParamList thisCompare = (ProjectParamList)passedCompare;
                this.compareObject = thisCompare;

                if (!thisCompare.UID.Equals(this.UID))
                {
                    throw new CantCompareRulesetsException("UID's of ProjectParamList's don't match");
                }

                // Relies on GenerateDiffHash having run on both lists; the list hash covers only
                // parameter UIDs in order.
                if (!thisCompare.DiffHash.Equals(this.DiffHash))
                {
                    IsDiff = true;
                    // The peer is marked too, so both sides report the change.
                    thisCompare.IsDiff = true;
                }
                else
                {
                    IsDiff = false;
                }

                if (recursive)
                {
                    foreach (IProjectParamRuleset projectParam in projectParams)
                    {
                        // Parameters are matched by UID rather than position. Reordering therefore
                        // changes only the list hash, not the result of any parameter's
                        // comparison.
                        IProjectParamRuleset foundProjectParam = thisCompare.projectParams.FirstOrDefault(m => m.UID.Equals(projectParam.UID));
                        if (foundProjectParam != null)
                        {
                            projectParam.DoCompare(foundProjectParam, recursive);
                        }
                        else
                        {
                            this.IsDiff = true;
                        }
                    }
                }

            }
            else
            {
                throw new CantCompareRulesetsException("Trying to compare ProjectParam to non-ProjectParam");
            }
        }

        public String UID { get; private set; }
        public String DiffHash { get; private set; }

        /// <summary>
        /// The list hash is built from the parameter UIDs in order, not from their content. Content
        /// changes show up through each parameter's own hash, which is only regenerated when
        /// recursive is true.
        /// </summary>
        public void GenerateDiffHash(bool recursive)
        {
            _logger.Trace($"{nameof(GenerateDiffHash)}::{nameof(recursive)}({recursive.LogParam()})");
            StringBuilder sb = new StringBuilder();

            foreach (IProjectParamRuleset projectParam in projectParams)
            {
                sb.Append(projectParam.UID);
                if (recursive)
                {
                    projectParam.GenerateDiffHash(recursive);
                }
            }

            DiffHash = DiffHelper.InitHash(sb);
        }

        public bool IsDiff { get; private set; }

        /// <summary>
        /// Returns DIFFERENT when this list differs or was never compared. Returns CHILD_DIFF when
        /// any parameter is not SAME, which includes a parameter that was never compared because it
        /// had no match.
        /// </summary>
        public virtual DiffType GetDiffType()
        {
            _logger.Trace($"{nameof(GetDiffType)}::");
            if (this.IsDiff || !this.HasCompareObject()) { return DiffType.DIFFERENT; }

            foreach (IProjectParamRuleset projectParam in this.projectParams)
            {
                if (projectParam.GetDiffType() != DiffType.SAME)
                {
                    return DiffType.CHILD_DIFF;
                }

            }
            return DiffType.SAME;
        }


        /// <summary>
        /// Set by DoCompare and reused when DoCompare is later called with null.
        /// </summary>
        private ProjectParamList compareObject = null;
        public virtual IDiff CompareObject { get { return this.compareObject; } }

        public bool HasCompareObject()
        {
            _logger.Trace($"{nameof(HasCompareObject)}::");
            return this.compareObject != null;
        }

        /// <summary>
        /// Clears only the peer links; IsDiff and DiffHash keep their last values.
        /// </summary>
        public void ClearCompareObject()
        {
            _logger.Trace($"{nameof(ClearCompareObject)}::");
            this.compareObject = null;
            foreach (IProjectParamRuleset param in projectParams)
            {
                param.ClearCompareObject();
            }
        }

        #endregion

    }

    // set info here to include logger
    public partial class ProjectParamList
    {
        /// <summary>
        /// The logger is named after the declaring type's full name, found by reflection when the
        /// type is first initialised.
        /// </summary>
        static readonly log4net.ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType.FullName);
    }
}

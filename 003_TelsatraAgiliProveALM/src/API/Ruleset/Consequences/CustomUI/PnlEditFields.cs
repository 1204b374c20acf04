/*
 * Builds a data-entry panel from ALM schema fields and re-runs a ruleset script each time a value
 * changes. AddField picks a control type from the field's ALM type and list name, adds it with a
 * label to the four-column table or puts memo fields on their own tabs, and records the FieldInfo
 * in one of two lists. Change and validating handlers read the FieldInfo back from the control's
 * Tag and go through FieldChanged, which can toggle other fields' visibility or required marking.
 * Each change ends in UpdateApplyEnabled raising ApplySetEnabled, and CollectData reads every
 * current text keyed by ALM field name; ResetFields clears controls and lists together before a
 * new set is added.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Enums;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Consequences.CustomUI
{
    public partial class PnlEditFields : UserControl
    {
        /// <summary>
        /// Ruleset token text parsed on every field change; FieldChanged sets the FieldName and
        /// FieldValue locals before parsing it and reads UpdateFields after.
        /// </summary>
        public string _fieldChange { get; set; } = "";

        private IAlmHelper _almHelper = null;

        public Mercury.TD.Client.Ota.QC9.TDConnection _otaTDConn = null;
        public IRulesetContext _rulesetContext = null;
        /// <summary>
        /// Read when each control is built; if it is still null at that point the control keeps its
        /// default Enabled state. comboBox_Validating also dereferences it.
        /// </summary>
        public IRulesetEntity _rulesetEntity = null;
        /// <summary>
        /// Selects the ruleset entity in textBox_Validating and is handed to the release, cycle and
        /// hierarchical controls.
        /// </summary>
        public string _almModule = "";

        /// <summary>
        /// Snapshot storage filled by StashVariables and written back by UnstashVariables.
        /// </summary>
        private Dictionary<string, string> _localVars = new Dictionary<string, string>();
        private Dictionary<string, string> _transVars = new Dictionary<string, string>();

        /// <summary>
        /// Table controls and memo tab controls are kept apart; both lists feed CollectData,
        /// UpdateApplyEnabled and the name lookup in FieldChanged.
        /// </summary>
        private List<FieldInfo> _fieldInfos = new List<FieldInfo>();
        private List<FieldInfo> _memoInfos = new List<FieldInfo>();

        /// <summary>
        /// Raised by UpdateApplyEnabled with true only when every required entry in both lists has
        /// non-empty text.
        /// </summary>
        public event EventHandler<bool> ApplySetEnabled;

        /// <summary>
        /// Leaves _rulesetContext and _almHelper null, so list and user fields, change handling and
        /// the stash methods need the other constructor.
        /// </summary>
        public PnlEditFields()
        {
            InitializeComponent();
        }

        public PnlEditFields(IRulesetContext rulesetContext)
        {
            InitializeComponent();

            _rulesetContext = rulesetContext;

            // The as cast yields null when SystemSupport does not implement IALMSystemSupport, and
            // reading AlmHelper then throws NullReferenceException.
            _almHelper = (rulesetContext.SystemSupport as IALMSystemSupport).AlmHelper;
        }

        /// <summary>
        /// Controls and lists are cleared together; clearing only one side would leave CollectData
        /// and UpdateApplyEnabled reading controls no longer shown.
        /// </summary>
        public void ResetFields()
        {
            tlpFields.Controls.Clear();
            tabMemos.TabPages.Clear();

            _fieldInfos.Clear();
            _memoInfos.Clear();
        }

        /// <summary>
        /// Dictionary.Add throws ArgumentException if two entries, across both lists, share an ALM
        /// field name. User fields return the displayed "id : full name" text, not the bare id.
        /// </summary>
        public Dictionary<string, string> CollectData()
        {
            Dictionary<string, string> retDict = new Dictionary<string, string>();

            foreach (FieldInfo fld in _fieldInfos)
            {
                retDict.Add(fld.almSchemaField.ALMFldName, fld.control.Text);
            }

            foreach (FieldInfo fld in _memoInfos)
            {
                retDict.Add(fld.almSchemaField.ALMFldName, fld.control.Text);
            }

            return retDict;
        }

        /// <summary>
        /// Uses the height at call time, so call it after the fields are added. With Height 542:
        /// fields only gives 522, memos only gives 20, both or neither gives 271.
        /// </summary>
        public void AutoUpdateSplitter()
        {
            if (_fieldInfos.Count > 0 && _memoInfos.Count == 0)
            {
                scFields.SplitterDistance = scFields.Height - 20;
            }
            else if (_memoInfos.Count > 0 && _fieldInfos.Count == 0)
            {
                scFields.SplitterDistance = 20;
            }
            else
            {
                scFields.SplitterDistance = scFields.Height / 2;
            }
        }

        /// <summary>
        /// fld.almSchemaField must already be set, for example by FieldInfo.Setup, or the switch
        /// throws. The value is shown as the control's initial text.
        /// </summary>
        public void AddField(FieldInfo fld, string value)
        {
            FieldInfo fieldInfo = fld;
            switch (fld.almSchemaField.ALMType)
            {
                case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_MEMO:
                    AddUIFieldMemo(fieldInfo, value);
                    break;
                case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_LIST:
                    {
                        string[] items;
                        switch (fieldInfo.almSchemaField.ALMListName)
                        {
                            // These two list names reach the same controls as type codes 17/18 and
                            // 15/16, but take the multi-value flag from the schema.
                            case "A Cycle Field":
                                bool isMulti = fieldInfo.almSchemaField.IsMultiValue;
                                AddReleaseCycleField(fieldInfo, value, isMulti);
                                break;
                            case "A Release Field":
                                bool isMulti2 = fieldInfo.almSchemaField.IsMultiValue;
                                AddReleaseField(fieldInfo, value, isMulti2);
                                break;
                            default:
                                // Values are fetched before the hierarchy check; a hierarchical
                                // list ignores them and ListValues, and its control loads from the
                                // list name itself.
                                items = _almHelper.GetListValues(fld.almSchemaField.ALMListName);
                                if (_almHelper.IsListHierarchical(fld.almSchemaField.ALMListName))
                                {
                                    AddUIFieldComboMulti(fieldInfo, value, true);
                                    break;
                                }
                                // A non-blank ListValues replaces the schema list. Empty entries
                                // are dropped and nothing is trimmed: "High,,Low" gives High and
                                // Low, while "A, B" gives "A" and " B".
                                if (!string.IsNullOrWhiteSpace(fieldInfo.ListValues))
                                {
                                    items = fieldInfo.ListValues.Split(",".ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                                }
                                AddUIFieldCombo(fieldInfo, items.ToList(), value);
                                break;
                        }
                        break;
                    }
                case Mercury.TD.Client.Ota.QC9.Constants.TDFIELD_TYPE.TDTYPE_USER:
                    {
                        // Each user is shown as "UserId : UserFullName". The current value is
                        // compared with UserId only, case-sensitively; with no match the combo
                        // starts blank. allowEdit false makes it pick-only.
                        List<AlmUserInfo> users = _almHelper.GetProjectUsers();
                        string valuetDef = "";
                        List<string> upList = new List<string>();
                        foreach (AlmUserInfo usr in users)
                        {
                            string it = usr.UserId + " : " + usr.UserFullName;
                            upList.Add(it);
                            if (value.Equals(usr.UserId))
                                valuetDef = it;
                        }
                        AddUIFieldCombo(fieldInfo, upList, valuetDef, false);
                        break;
                    }
                // Traced through the calls: 15 and 16 build a release control (single, multi), 17
                // and 18 a cycle control (single, multi).
                case 15:
                    AddReleaseField(fieldInfo, value, false);
                    break;
                case 16:
                    AddReleaseField(fieldInfo, value, true);
                    break;
                case 17:
                    AddReleaseCycleField(fieldInfo, value, false);
                    break;
                case 18:
                    AddReleaseCycleField(fieldInfo, value, true);
                    break;
                // Any other type gets a plain TextBox.
                default:
                    AddUIField(fieldInfo, value);
                    break;
            }
        }

        /// <summary>
        /// Builds a combo straight from a schema field and caller-supplied items, with default
        /// FieldInfo flags (visible, not required), bypassing the type dispatch.
        /// </summary>
        public void AddField(IALMSchemaField schemaField, List<string> items, string value)
        {
            FieldInfo fieldInfo = new FieldInfo() { almSchemaField = schemaField };
            AddUIFieldCombo(fieldInfo, items, value);
        }

        /// <summary>
        /// Label is added before its control so the table's flow places them side by side; with
        /// four columns that is two fields per row, label at 20% and control at 30% width. The
        /// label turns red if either the schema or the FieldInfo marks the field required.
        /// </summary>
        private void AddUIFieldCombo(FieldInfo fieldInfo, List<string> items, string value, bool allowEdit = true)
        {
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = ContentAlignment.MiddleRight;
            lbl.Dock = DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                lbl.ForeColor = Color.Red;
            }
            if (!(fieldInfo.IsVisible))
                lbl.Visible = false;

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            ComboBox cb = new ComboBox() { Tag = fieldInfo };
            if (fieldInfo.almSchemaField.IsVerify)
            {
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else
            {
                cb.DropDownStyle = ComboBoxStyle.DropDown;
            }
            // The blank first item lets a value be cleared even in DropDownList style.
            cb.Items.Add("");
            cb.Items.AddRange(items.ToArray<object>());
            tlpFields.Controls.Add(cb);
            cb.Dock = DockStyle.Top;
            cb.Margin = new Padding(3, 6, 3, 3);
            // The initial text is set before the handlers are attached, so filling the panel does
            // not run the change script.
            cb.Text = value;
            // allowEdit false forces pick-only regardless of IsVerify.
            if (!allowEdit)
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
            if (!(fieldInfo.IsVisible))
                cb.Visible = false;
            fieldInfo.control = cb;

            if (_rulesetEntity != null)
            {
                IField fld;
                // Editability is changed only when the entity's mapping contains this field; the
                // mapping-wide editable flag is passed in for the field to combine with its own.
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    cb.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
            cb.SelectedIndexChanged += new EventHandler(comboBox_SelectedIndexChanged);
            cb.Validating += new CancelEventHandler(comboBox_Validating);
            _fieldInfos.Add(fieldInfo);
        }

        private void AddUIFieldComboMulti(FieldInfo fieldInfo, string value, bool allowEdit = true)
        {
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = ContentAlignment.MiddleRight;
            lbl.Dock = DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                lbl.ForeColor = Color.Red;
            }
            if (!(fieldInfo.IsVisible))
                lbl.Visible = false;

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            // The hierarchical control gets the list name, initial value and the schema's
            // multi-value flag. It has no Validating handler, so FieldCanChange is not consulted
            // for it.
            ucHierarchical newCb = new ucHierarchical(_otaTDConn, _rulesetContext, _almModule, fieldInfo.almSchemaField.ALMListName, value, fieldInfo.almSchemaField.IsMultiValue) { Tag = fieldInfo };
            tlpFields.Controls.Add(newCb);
            fieldInfo.control = newCb;

            if (!(fieldInfo.IsVisible))
                newCb.Visible = false;

            if (_rulesetEntity != null)
            {
                IField fld;
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    newCb.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
            newCb.TextChanged += ucHierarchical_TextChanged;
            _fieldInfos.Add(fieldInfo);
        }

        private void AddUIField(FieldInfo fieldInfo, string value)
        {
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = ContentAlignment.MiddleRight;
            lbl.Dock = DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                lbl.ForeColor = Color.Red;
            }
            if (!(fieldInfo.IsVisible))
                lbl.Visible = false;

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            // Handlers are attached after the initial text, and the box is added right after its
            // label so the pair stays together in the table.
            var cbox = new TextBox() { Tag = fieldInfo };
            cbox.Text = value;
            cbox.Dock = DockStyle.Top;
            cbox.Margin = new Padding(3, 6, 3, 3);
            if (!(fieldInfo.IsVisible))
                cbox.Visible = false;
            if (_rulesetEntity != null)
            {
                IField fld;
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    cbox.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
            cbox.TextChanged += new EventHandler(textBox_TextChanged);
            cbox.Validating += new CancelEventHandler(textBox_Validating);
            tlpFields.Controls.Add(cbox);
            fieldInfo.control = cbox;

            _fieldInfos.Add(fieldInfo);
        }

        /// <summary>
        /// Memo fields get a tab page instead of a table cell and no labelControl, so FieldChanged
        /// can hide only the TextBox and cannot recolour the tab. A required memo gets a red "*
        /// "-prefixed tab title.
        /// </summary>
        private void AddUIFieldMemo(FieldInfo fieldInfo, string value)
        {
            TabPage tp = new TabPage(fieldInfo.almSchemaField.ALMUserLabel);
            TextBox tb = new TextBox() { Tag = fieldInfo };
            tb.Text = value;
            tb.Multiline = true;
            tb.Dock = DockStyle.Fill;
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                tp.ForeColor = Color.Red;
                tp.Text = "* " + tp.Text;
            }

            tp.Controls.Add(tb);
            tb.TextChanged += new EventHandler(textBox_TextChanged);
            tb.Validating += new CancelEventHandler(textBox_Validating);
            tabMemos.TabPages.Add(tp);
            fieldInfo.control = tb;
            _memoInfos.Add(fieldInfo);

            // Hiding affects only the TextBox; its tab page stays in the TabControl.
            if (!(fieldInfo.IsVisible))
                tb.Visible = false;

            if (_rulesetEntity != null)
            {
                IField fld;
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    tb.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
        }

        /// <summary>
        /// Same label-then-control layout as the combo; the release control is built with the
        /// connection, context and module, and has no Validating handler.
        /// </summary>
        private void AddReleaseField(FieldInfo fieldInfo, string value, bool multi)
        {
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = ContentAlignment.MiddleRight;
            lbl.Dock = DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                lbl.ForeColor = Color.Red;
            }
            if (!(fieldInfo.IsVisible))
                lbl.Visible = false;

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;


            var cbox = new ucRelease(_otaTDConn, _rulesetContext, _almModule, multi) { Tag = fieldInfo };
            cbox.Text = value;
            cbox.Dock = DockStyle.Top;
            cbox.Margin = new Padding(3, 6, 3, 3);
            if (!(fieldInfo.IsVisible))
                cbox.Visible = false;

            if (_rulesetEntity != null)
            {
                IField fld;
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    cbox.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
            cbox.TextChanged += new EventHandler(ucRelease_TextChanged);
            tlpFields.Controls.Add(cbox);
            fieldInfo.control = cbox;

            _fieldInfos.Add(fieldInfo);
        }

        /// <summary>
        /// Same as AddReleaseField but with the cycle control; also without a Validating handler.
        /// </summary>
        private void AddReleaseCycleField(FieldInfo fieldInfo, string value, bool multi)
        {
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = ContentAlignment.MiddleRight;
            lbl.Dock = DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired || fieldInfo.IsRequired)
            {
                lbl.ForeColor = Color.Red;
            }
            if (!(fieldInfo.IsVisible))
                lbl.Visible = false;

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;


            var cbox = new ucReleaseCycle(_otaTDConn, _rulesetContext, _almModule, multi) { Tag = fieldInfo };
            cbox.Text = value;
            cbox.Dock = DockStyle.Top;
            cbox.Margin = new Padding(3, 6, 3, 3);
            if (!(fieldInfo.IsVisible))
                cbox.Visible = false;

            if (_rulesetEntity != null)
            {
                IField fld;
                bool gotit = _rulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld);
                if (gotit)
                {
                    cbox.Enabled = fld.isEditable(_rulesetEntity.FieldMapping.isEditable());
                }
            }
            cbox.TextChanged += new EventHandler(ucReleaseCycle_TextChanged);
            tlpFields.Controls.Add(cbox);
            fieldInfo.control = cbox;

            _fieldInfos.Add(fieldInfo);
        }

        private void PnlFields_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// SelectedIndexChanged fires on a list pick, so text typed into an editable combo does not
        /// reach FieldChanged through this handler.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            FieldInfo fldInfo = (FieldInfo)cb.Tag;

            FieldChanged(fldInfo, cb.Text);
        }

        /// <summary>
        /// On refusal the text is restored to OriginalValue, which AddField never sets, and
        /// e.Cancel keeps focus in the combo.
        /// </summary>
        private void comboBox_Validating(object sender, CancelEventArgs e)
        {
            var cb = (ComboBox)sender;
            FieldInfo fldInfo = (FieldInfo)cb.Tag;

            ISystemEntitySupport sSupport = _rulesetEntity.SystemEntitySupport;
            bool cancel = !(sSupport.FieldCanChange(fldInfo.almSchemaField.ALMFldName, cb.Text));
            if (cancel)
                cb.Text = fldInfo.OriginalValue;

            e.Cancel = cancel;
        }


        private void textBox_TextChanged(object sender, EventArgs e)
        {
            TextBox tb = (TextBox)sender;
            FieldInfo fldInfo = (FieldInfo)tb.Tag;

            FieldChanged(fldInfo, tb.Text);
        }

        private void textBox_Validating(object sender, CancelEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            FieldInfo fldInfo = (FieldInfo)tb.Tag;

            // Text boxes look up the entity through the context and module on every validation,
            // while combos use the _rulesetEntity field.
            ISystemEntitySupport sSupport = _rulesetContext.GetRulesetEntity(_almModule).SystemEntitySupport;
            bool cancel = !(sSupport.FieldCanChange(fldInfo.almSchemaField.ALMFldName, tb.Text));
            if (cancel)
                tb.Text = fldInfo.OriginalValue;

            e.Cancel = cancel;
        }

        private void ucRelease_TextChanged(object sender, EventArgs e)
        {
            ucRelease tb = (ucRelease)sender;
            FieldInfo fldInfo = (FieldInfo)tb.Tag;

            FieldChanged(fldInfo, tb.Text);
        }

        private void ucReleaseCycle_TextChanged(object sender, EventArgs e)
        {
            ucReleaseCycle tb = (ucReleaseCycle)sender;
            FieldInfo fldInfo = (FieldInfo)tb.Tag;

            FieldChanged(fldInfo, tb.Text);
        }

        private void ucHierarchical_TextChanged(object sender, EventArgs e)
        {
            ucHierarchical tb = (ucHierarchical)sender;
            FieldInfo fldInfo = (FieldInfo)tb.Tag;

            FieldChanged(fldInfo, tb.Text);
        }


        /// <summary>
        /// Publishes the changed field's name and value as local variables, runs _fieldChange, then
        /// applies any UpdateFields JSON the script left behind.
        /// </summary>
        private void FieldChanged(FieldInfo fldInfo, string newValue)
        {
            _rulesetContext.SetVariable("FieldName", fldInfo.almSchemaField.ALMFldName, RulesetVarType.Local);
            _rulesetContext.SetVariable("FieldValue", newValue, RulesetVarType.Local);
            _rulesetContext.ParseTokens(_fieldChange);

            string change = _rulesetContext.GetVariable("UpdateFields");
            if (!string.IsNullOrEmpty(change))
            {
                // Only Name, IsVisible and IsRequired of each entry are used. Omitted flags take
                // the FieldInfo defaults: [{"Name":"F1"}] makes F1 visible and not required,
                // clearing an existing required mark.
                List<FieldInfo> to = JsonConvert.DeserializeObject<List<FieldInfo>>(change);
                foreach (FieldInfo fldName in to)
                {
                    // Table fields are searched before memos; the first Name match wins, and
                    // unmatched names are skipped.
                    FieldInfo fld = _fieldInfos.FirstOrDefault(o => o.Name.Equals(fldName.Name));
                    if (fld == null)
                        fld = _memoInfos.FirstOrDefault(o => o.Name.Equals(fldName.Name));

                    if (fld != null)
                    {
                        if (fld.IsVisible != fldName.IsVisible)
                        {
                            fld.IsVisible = fldName.IsVisible;
                            fld.control.Visible = fldName.IsVisible;
                            if (fld.labelControl != null)
                                fld.labelControl.Visible = fldName.IsVisible;
                        }

                        if (fld.IsRequired != fldName.IsRequired)
                        {
                            fld.IsRequired = fldName.IsRequired;
                            // Clearing the mark sets black, not the label's earlier colour.
                            if (fld.labelControl != null)
                                fld.labelControl.ForeColor = fldName.IsRequired ? Color.Red : Color.Black;
                        }
                    }

                }
                // Removed only in this branch; when the script sets no UpdateFields, FieldName and
                // FieldValue stay set in the context.
                _rulesetContext.RemoveVariable("UpdateFields", RulesetVarType.Local);
                _rulesetContext.RemoveVariable("FieldName", RulesetVarType.Local);
                _rulesetContext.RemoveVariable("FieldValue", RulesetVarType.Local);
            }

            UpdateApplyEnabled();
        }

        /// <summary>
        /// Only FieldInfo.IsRequired counts here; a field required only by its schema shows a red
        /// label but does not block. The scan stops at the first empty required entry.
        /// </summary>
        public void UpdateApplyEnabled()
        {
            bool enabled = true;
            foreach (FieldInfo fld in _fieldInfos)
            {
                if (fld.IsRequired)
                {
                    if (String.IsNullOrEmpty(fld.control.Text))
                    {
                        enabled = false;
                        break;
                    }
                }
            }

            if (enabled == true)
            {
                foreach (FieldInfo fld in _memoInfos)
                {
                    if (fld.IsRequired)
                    {
                        if (String.IsNullOrEmpty(fld.control.Text))
                        {
                            enabled = false;
                            break;
                        }
                    }
                }
            }

            ApplySetEnabled?.Invoke(this, enabled);
        }

        /// <summary>
        /// Copies every local and transaction variable, then clears the locals; the transaction
        /// variables stay in the context.
        /// </summary>
        private void StashVariables()
        {
            _localVars.Clear();
            _transVars.Clear();

            var localVarsNames = _rulesetContext.GetVariableNames(RulesetVarType.Local);
            foreach (String varName in localVarsNames)
            {
                _localVars.Add(varName, _rulesetContext.GetVariable(varName, RulesetVarType.Local));
            }

            var transVarsNames = _rulesetContext.GetVariableNames(RulesetVarType.Transaction);

            foreach (String varName in transVarsNames)
            {
                _transVars.Add(varName, _rulesetContext.GetVariable(varName, RulesetVarType.Transaction));
            }

            _rulesetContext.ResetLocalVariables();
        }

        /// <summary>
        /// Locals are wiped and then restored; transaction variables are written over the current
        /// ones, so names added after the stash remain.
        /// </summary>
        private void UnstashVariables()
        {
            _rulesetContext.ResetLocalVariables();
            foreach (var item in _localVars)
            {
                _rulesetContext.SetVariable(item.Key, item.Value, RulesetVarType.Local);
            }
            foreach (var item in _transVars)
            {
                _rulesetContext.SetVariable(item.Key, item.Value, RulesetVarType.Transaction);
            }
        }

    }
}

/*
 * Builds an edit form for one ALM entity's fields and writes the user's edits back to it. AddField
 * reads the current value of a schema field through _systemEntitySupport, picks a widget by field
 * type, and puts a label and input pair into the four-column table, or a memo editor into its own
 * tab, recording each field in one of two lists. Each input carries its FieldInfo in Tag, so the
 * validating, validated and text-changed handlers can ask FieldCanChange, store the value through
 * FieldChanged and then recompute whether Apply may be enabled. Set _systemEntitySupport,
 * _abstractALMRulesetEntity and _readOnly, plus _otaTDConn for the custom widgets, before calling
 * AddField. Call ResetFields before building a new set.
 */
using log4net;
using Telsatra.AgiliProve.ALM.API;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.API.Ruleset.UI.RichTextEditor;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.COM.VerificationSupport.UI.RichTextEditor;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using Telsatra.AgiliProve.ALM.Data.Model;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.AgiliProve.Core.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.Core.API.Interfaces.System;
using Microsoft.CSharp;
using Mercury.TD.Client.Ota.QC9;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
    public partial class PnlEditFieldsRuleset : UserControl
    {
        /// <summary>
        /// Raised by UpdateApplyEnabled with true only when no required field or memo has empty
        /// text.
        /// </summary>
        public event EventHandler<bool> ApplySetEnabled;

        /// <summary>
        /// Passed to the hierarchical, release and release-cycle widgets and to ALMMemoControl when
        /// they are created.
        /// </summary>
        public TDConnection _otaTDConn = null;
        public IRulesetContext _rulesetContext = null;
        public IAlmHelper _almHelper = null;
        public ISystemEntitySupport _systemEntitySupport = null;
        /// <summary>
        /// Its FieldMapping decides per field whether an input is editable. It is read inside
        /// AddUIField, the memo builders and AddUIFieldCombo, so it must be set before those fields
        /// are added.
        /// </summary>
        public IAlmRulesetEntity _abstractALMRulesetEntity = null;

        /// <summary>
        /// _entityType is matched by GetMemoEditorType. _almModule is handed to the hierarchical
        /// and release widgets.
        /// </summary>
        public string _entityType = "Defect";
        public string _almModule = "Defect";
        public string _fieldChange { get; set; } = "";

        /// <summary>
        /// One record per displayed field. OriginalValue starts as the value read when the field
        /// was added and is replaced after each successful Validated. The validating handlers
        /// compare against it to skip unchanged text.
        /// </summary>
        private class FieldInfo
        {
            public string Name { get; set; }
            public string OriginalValue { get; set; }
            public IALMSchemaField almSchemaField = null;
            public Control labelControl = null;
            public Control control = null;
        }
        /// <summary>
        /// Fields shown in the table and memos shown as tabs, kept in the order they were added.
        /// CollectData, AutoUpdateSplitter and UpdateApplyEnabled walk these lists.
        /// </summary>
        private List<FieldInfo> _fieldInfos = new List<FieldInfo>();
        private List<FieldInfo> _memoInfos = new List<FieldInfo>();

        /// <summary>
        /// Read only while a control is being created, so changing it later does not affect inputs
        /// already added. The hierarchical and release builders do not consult it.
        /// </summary>
        public bool _readOnly = false;

        /// <summary>
        /// This constructor leaves _rulesetContext and _almHelper null, so list and user fields
        /// need _almHelper assigned before AddField.
        /// </summary>
        public PnlEditFieldsRuleset()
        {
            InitializeComponent();
        } //PnlEditFields

        /// <summary>
        /// Takes AlmHelper from the context's SystemSupport. The cast throws InvalidCastException
        /// if that object does not implement IALMSystemSupport.
        /// </summary>
        public PnlEditFieldsRuleset(IRulesetContext rulesetContext)
        {
            InitializeComponent();
            _rulesetContext = rulesetContext;
            _almHelper = ((IALMSystemSupport)rulesetContext.SystemSupport).AlmHelper;

        } //PnlEditFields

        /// <summary>
        /// Empties both layout areas and both lists so a fresh set of fields can be added from
        /// scratch.
        /// </summary>
        public void ResetFields()
        {
            tlpFields.Controls.Clear();
            tabMemos.TabPages.Clear();
            _fieldInfos.Clear();
            _memoInfos.Clear();

        } //ResetFields

        /// <summary>
        /// Keys are ALM field names and values are each control's Text. For user combos this is the
        /// full "id : full name" entry, for release widgets the whole displayed text, and for memos
        /// Control.Text rather than GetAlmString. Dictionary.Add throws ArgumentException if the
        /// same field name appears twice.
        /// </summary>
        public Dictionary<string, string> CollectData()
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();

            foreach (FieldInfo fieldInfo in _fieldInfos)
            {
                dict.Add(fieldInfo.almSchemaField.ALMFldName, ((Control)fieldInfo.control).Text);
            }

            foreach (FieldInfo memoInfo in _memoInfos)
            {
                dict.Add(memoInfo.almSchemaField.ALMFldName, ((Control)memoInfo.control).Text);
            }

            return dict;

        } //CollectData

        /// <summary>
        /// With the designer height of 542: fields only gives 522, memos only gives 20, and both or
        /// neither gives 271.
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

        } //AutoUpdateSplitter

        /// <summary>
        /// The value read here becomes both the initial display value and OriginalValue. Types with
        /// no case of their own fall through to a plain text box.
        /// </summary>
        public void AddField(IALMSchemaField schemaFld)
        {
            FieldInfo f = new FieldInfo();
            f.almSchemaField = schemaFld;
            f.Name = schemaFld.ALMFldName;
            f.OriginalValue = _systemEntitySupport.GetFieldValue(schemaFld.ALMFldName);
            string strValue = f.OriginalValue;

            switch (schemaFld.ALMType)
            {
                // Memo fields use the simple editor.
                case Constants.TDFIELD_TYPE.TDTYPE_MEMO:
                    AddUIFieldMemoSimple(f, strValue);
                    break;
                case Constants.TDFIELD_TYPE.TDTYPE_LIST:
                    // Hierarchical lists get the tree widget, which receives only the list name
                    // and the current value. Flat lists get a combo filled with the values fetched
                    // here.
                    string[] listValues = _almHelper.GetListValues(schemaFld.ALMListName);
                    if (_almHelper.IsListHierarchical(f.almSchemaField.ALMListName))
                    {
                        AddUIFieldComboMulti(f, strValue);
                    }
                    else
                    {
                        AddUIFieldCombo(f, listValues.ToList(), strValue);
                    }                    
                    break;
                case Constants.TDFIELD_TYPE.TDTYPE_USER:
                    // Each entry is built as "id : full name". The entry whose UserId equals the
                    // stored value exactly becomes the selection; if none matches, the blank item
                    // is shown. Passing false makes the combo pick-only.
                    List<AlmUserInfo> users = _almHelper.GetProjectUsers();
                    string selectedUser = "";
                    List<string> uList = new List<string>();
                    foreach (AlmUserInfo u in users)
                    {
                        string user = u.UserId + " : " + u.UserFullName;
                        uList.Add(user);
                        if (strValue.Equals(u.UserId)) selectedUser = user;
                    }
                    AddUIFieldCombo(f, uList, selectedUser, false);
                    break;
                case FieldTypes.Release:
                    AddReleaseField(f, strValue, false);
                    break;
                case FieldTypes.ReleaseList:
                    AddReleaseField(f, strValue, true);
                    break;
                case FieldTypes.ReleaseCycle:
                    AddReleaseCycleField(f, strValue, false);
                    break;
                case FieldTypes.ReleaseCycleList:
                    AddReleaseCycleField(f, strValue, true);
                    break;
                default:
                    AddUIField(f, strValue);
                    break;
            }


        } //AddField

        /// <summary>
        /// Adds the label first and then the text box. With four columns, every field fills a
        /// label/value pair and two fields share a row. Rows beyond the five designer rows are
        /// appended by the TableLayoutPanel.
        /// </summary>
        private void AddUIField(FieldInfo fieldInfo, string value)
        {
            //fldLabel
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl.Dock = System.Windows.Forms.DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);

            // Required fields get a red label; UpdateApplyEnabled uses the same IsRequired flag to
            // block Apply.
            if (fieldInfo.almSchemaField.IsRequired)
            {
                lbl.ForeColor = System.Drawing.Color.Red;
            }

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            //fldValue
            TextBox txt = new TextBox();
            txt.Tag = fieldInfo;
            txt.Text = value;
            txt.Dock = System.Windows.Forms.DockStyle.Top;
            txt.Margin = new Padding(3, 6, 3, 3);
            txt.Validating += textBox_Validating;
            txt.Validated += textBox_Validated;

            // Read-only mode disables the box. Otherwise a field's own mapping entry decides, and
            // the mapping-wide setting applies only when the field has no entry.
            IField fld = null;
            if (_readOnly)
            {
                txt.Enabled = false;
            }
            else
            {
                if (_abstractALMRulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld))
                {
                    txt.Enabled = fld.isEditable();
                }
                else
                {
                    txt.Enabled = _abstractALMRulesetEntity.FieldMapping.isEditable();
                }
            }


            tlpFields.Controls.Add(txt);
            fieldInfo.control = txt;

            _fieldInfos.Add(fieldInfo);

        } //AddUIField

        /// <summary>
        /// _entityType must match a case label exactly, including capitalisation; any other string
        /// yields Unknown.
        /// </summary>
        private ALMMemoControl.MemoEditorType GetMemoEditorType()
        {
            switch (_entityType)
            {
                case "Req":
                    return ALMMemoControl.MemoEditorType.Requirement;

                case "Test":
                    return ALMMemoControl.MemoEditorType.Test;

                case "DesginStep":
                    return ALMMemoControl.MemoEditorType.DesignStep;

                case "TestSet":
                    return ALMMemoControl.MemoEditorType.TestSet;

                case "Step":
                    return ALMMemoControl.MemoEditorType.Step;

                case "Run":
                    return ALMMemoControl.MemoEditorType.Run;

                case "Defect":
                    return ALMMemoControl.MemoEditorType.Defect;

                default:
                    return ALMMemoControl.MemoEditorType.Unknown;

            }

        } //GetMemoEditorType

        /// <summary>
        /// Puts a rich memo editor in its own tab. The editor is set up with the connection, entity
        /// support, editor type and field name. Editability follows the same rules as text boxes,
        /// but through Enabled.
        /// </summary>
        private void AddUIFieldMemo(FieldInfo fieldInfo, string value)
        {
            //fldLabel
            TabPage tp = new TabPage(fieldInfo.almSchemaField.ALMUserLabel);

            ALMMemoControl ctl = new ALMMemoControl();
            ctl.Setup(_otaTDConn, _systemEntitySupport, GetMemoEditorType(), fieldInfo.almSchemaField.ALMFldName, 4, "");
            ctl.Dock = System.Windows.Forms.DockStyle.Fill;
            ctl.ToolbarExpanded = false;
            ctl.Tag = fieldInfo;

            if (_readOnly)
            {
                ctl.Enabled = false;
            }
            else
            {
                IField fld = null;
                if (_abstractALMRulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld))
                {
                    ctl.Enabled = fld.isEditable();
                }
                else
                {
                    ctl.Enabled = _abstractALMRulesetEntity.FieldMapping.isEditable();
                }
            }

            tp.Controls.Add(ctl);
            // Validating and Validated go through GetAlmString rather than Text.
            ctl.Validating += memo_Validating;
            ctl.Validated += memo_Validated;

            tabMemos.TabPages.Add(tp);
            fieldInfo.control = ctl;

            _memoInfos.Add(fieldInfo);

        } //AddUIFieldMemo

        /// <summary>
        /// The editor's content is read again from the entity support, not taken from the value
        /// argument. Locking is done with IsReadOnly, which memoSimple_Validating checks so a
        /// locked memo never blocks focus.
        /// </summary>
        private void AddUIFieldMemoSimple(FieldInfo fieldInfo, string value)
        {
            //fldLabel
            TabPage tp = new TabPage(fieldInfo.almSchemaField.ALMUserLabel);

            ALMMemoSimple ctl = new ALMMemoSimple();
            ctl.SetupEditor(_systemEntitySupport.GetFieldValue(fieldInfo.almSchemaField.ALMFldName));
            ctl.Dock = System.Windows.Forms.DockStyle.Fill;
            ctl.Tag = fieldInfo;

            if (_readOnly)
            {
                ctl.IsReadOnly = true;
            }
            else
            {
                IField fld = null;
                if (_abstractALMRulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld))
                {
                    ctl.IsReadOnly = !fld.isEditable();
                }
                else
                {
                    ctl.IsReadOnly = !_abstractALMRulesetEntity.FieldMapping.isEditable();
                }
            }

            tp.Controls.Add(ctl);
            ctl.Validating += memoSimple_Validating;
            ctl.Validated += memoSimple_Validated;

            tabMemos.TabPages.Add(tp);
            fieldInfo.control = ctl;

            _memoInfos.Add(fieldInfo);

        } //AddUIFieldMemoSimple

        /// <summary>
        /// The blank first item lets the user clear the field. IsVerify limits input to the list,
        /// and allowEdit false forces that restriction whatever IsVerify says.
        /// </summary>
        private void AddUIFieldCombo(FieldInfo fieldInfo, List<string> items, string value, bool allowEdit = true)
        {
            //fldLabel
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl.Dock = System.Windows.Forms.DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);

            if (fieldInfo.almSchemaField.IsRequired)
            {
                lbl.ForeColor = System.Drawing.Color.Red;
            }

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            //cbo
            ComboBox cbo = new ComboBox();
            cbo.Tag = fieldInfo;
            if (fieldInfo.almSchemaField.IsVerify)
            {
                cbo.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else
            {
                cbo.DropDownStyle = ComboBoxStyle.DropDown;
            }

            cbo.Items.Add(""); //Add a blank option
            cbo.Items.AddRange(items.ToArray());
            tlpFields.Controls.Add(cbo);
            cbo.Dock = System.Windows.Forms.DockStyle.Top;
            cbo.Margin = new Padding(3, 6, 3, 3);
            // The initial value is set before any handler is attached, so loading the field does
            // not call FieldCanChange or FieldChanged.
            cbo.Text = value;
            if (!allowEdit) cbo.DropDownStyle = ComboBoxStyle.DropDownList;

            fieldInfo.control = cbo;

            cbo.SelectedIndexChanged += comboBox_SelectedIndexChanged;
            cbo.Validating += comboBox_Validating;
            cbo.Validated += comboBox_Validated;

            // Unlike text boxes, editability is changed only when the field has its own mapping
            // entry; otherwise the combo keeps its default enabled state.
            IField fld = null;
            if (_abstractALMRulesetEntity.FieldMapping.Fields.TryGetValue(fieldInfo.almSchemaField.ALMFldName, out fld))
            {
                if (_readOnly)
                {
                    cbo.Enabled = false;
                }
                else
                {
                    cbo.Enabled = fld.isEditable();
                }
            }

            _fieldInfos.Add(fieldInfo);

        } //AddUIFieldCombo

        /// <summary>
        /// The hierarchical widget gets the list name, the current value and the multi-value flag.
        /// It has no validation step: every TextChanged goes straight to FieldChanged.
        /// </summary>
        private void AddUIFieldComboMulti(FieldInfo fieldInfo, string value, bool allowEdit = true)
        {
            //fldLabel
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl.Dock = System.Windows.Forms.DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);

            if (fieldInfo.almSchemaField.IsRequired)
            {
                lbl.ForeColor = System.Drawing.Color.Red;
            }

            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;

            //ucHierarchical
            API.Ruleset.Consequences.CustomUI.ucHierarchical ctl = new API.Ruleset.Consequences.CustomUI.ucHierarchical(_otaTDConn, _rulesetContext, _almModule, fieldInfo.almSchemaField.ALMListName, value, fieldInfo.almSchemaField.IsMultiValue);
            ctl.Tag = fieldInfo;
            tlpFields.Controls.Add(ctl);
            fieldInfo.control = ctl;

            ctl.TextChanged += ucHierarchical_TextChanged;

            _fieldInfos.Add(fieldInfo);

        } //AddUIFieldComboMulti

        /// <summary>
        /// The value is set before TextChanged is hooked, so the initial assignment is not written
        /// back. The multi flag is passed to the widget unchanged.
        /// </summary>
        private void AddReleaseField(FieldInfo fieldInfo, string value, bool multi)
        {
            //fldLabel
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl.Dock = System.Windows.Forms.DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);

            if (fieldInfo.almSchemaField.IsRequired)
            {
                lbl.ForeColor = System.Drawing.Color.Red;
            }


            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;


            API.Ruleset.Consequences.CustomUI.ucRelease ctl = new API.Ruleset.Consequences.CustomUI.ucRelease(_otaTDConn, _rulesetContext, _almModule, multi);
            ctl.Tag = fieldInfo;
            ctl.Text = value;
            ctl.Dock = System.Windows.Forms.DockStyle.Top;
            ctl.Margin = new Padding(3, 6, 3, 3);

            ctl.TextChanged += ucRelease_TextChanged;

            tlpFields.Controls.Add(ctl);
            fieldInfo.control = ctl;

            _fieldInfos.Add(fieldInfo);

        } //AddReleaseField

        /// <summary>
        /// Same construction order as AddReleaseField, using the release-cycle widget.
        /// </summary>
        private void AddReleaseCycleField(FieldInfo fieldInfo, string value, bool multi)
        {
            //Main Field
            //fldLabel
            Label lbl = new Label();
            lbl.Text = fieldInfo.almSchemaField.ALMUserLabel;
            lbl.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            lbl.Dock = System.Windows.Forms.DockStyle.Top;
            lbl.Margin = new Padding(3, 6, 3, 3);
            if (fieldInfo.almSchemaField.IsRequired)
            {
                lbl.ForeColor = System.Drawing.Color.Red;
            }


            tlpFields.Controls.Add(lbl);
            fieldInfo.labelControl = lbl;


            API.Ruleset.Consequences.CustomUI.ucReleaseCycle ctl = new API.Ruleset.Consequences.CustomUI.ucReleaseCycle(_otaTDConn, _rulesetContext, _almModule, multi);
            ctl.Tag = fieldInfo;
            ctl.Text = value;
            ctl.Dock = System.Windows.Forms.DockStyle.Top;
            ctl.Margin = new Padding(3, 6, 3, 3);


            ctl.TextChanged += ucReleaseCycle_TextChanged;

            tlpFields.Controls.Add(ctl);
            fieldInfo.control = ctl;

            _fieldInfos.Add(fieldInfo);

        } //AddReleaseCycleField

        private void PnlFields_Resize(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Unchanged text passes without asking. When FieldCanChange refuses, the text reverts to
        /// OriginalValue, focus stays here, and the cancel keeps focus from leaving. Validated
        /// therefore runs only for accepted changes.
        /// </summary>
        private void textBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            TextBox txt = (TextBox)sender;
            FieldInfo fieldInfo = (FieldInfo)txt.Tag;

            if (txt.Text.Equals(fieldInfo.OriginalValue)) return;

            Boolean allowChange = _systemEntitySupport.FieldCanChange(fieldInfo.almSchemaField.ALMFldName, txt.Text);
            if (!allowChange)
            {
                //Don't set the other focus if this fails because it leads to a race condition.
                txt.Text = fieldInfo.OriginalValue;
                txt.Focus();
            }
            e.Cancel = !allowChange;

        } //textBox_Validating

        /// <summary>
        /// If FieldChanged throws, OriginalValue keeps its old value, so the next Validating asks
        /// FieldCanChange again.
        /// </summary>
        private void textBox_Validated(object sender, EventArgs e)
        {
            TextBox txt = (TextBox)sender;
            FieldInfo fieldInfo = (FieldInfo)txt.Tag;

            try
            {
                FieldChanged(fieldInfo, txt.Text);
                fieldInfo.OriginalValue = txt.Text;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                txt.Focus();
            }
        } //textBox_Validated

        /// <summary>
        /// Compares the ALM-format string, not Text. A refused change is not reverted: the edited
        /// content stays and focus is held until it is accepted.
        /// </summary>
        private void memo_Validating(object sender, CancelEventArgs e)
        {
            ALMMemoControl memo = (ALMMemoControl)sender;
            FieldInfo fieldInfo = (FieldInfo)memo.Tag;
            string memoText = memo.GetAlmString();

            if (memoText.Equals(fieldInfo.OriginalValue)) return;

            Boolean allowChange = _systemEntitySupport.FieldCanChange(fieldInfo.almSchemaField.ALMFldName, memoText);
            if (!allowChange)
            {
                memo.Focus();
            }
            e.Cancel = !allowChange;
        } //memo_Validating

        private void memo_Validated(object sender, EventArgs e)
        {
            ALMMemoControl memo = (ALMMemoControl)sender;
            string memoText = memo.GetAlmString();
            FieldInfo fieldInfo = (FieldInfo)memo.Tag;

            try
            {
                FieldChanged(fieldInfo, memo.GetAlmString());
                fieldInfo.OriginalValue = memoText;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                memo.Focus();
            }
        } //memo_Validated

        /// <summary>
        /// Read-only memos return at once without a cancel, so focus can always leave them.
        /// </summary>
        private void memoSimple_Validating(object sender, CancelEventArgs e)
        {
            ALMMemoSimple memo = (ALMMemoSimple)sender;
            if (memo.IsReadOnly) return;

            FieldInfo fieldInfo = (FieldInfo)memo.Tag;
            string memoText = memo.GetAlmString();

            if (memoText.Equals(fieldInfo.OriginalValue)) return;

            Boolean allowChange = _systemEntitySupport.FieldCanChange(fieldInfo.almSchemaField.ALMFldName, memoText);
            if (!allowChange)
            {
                memo.Focus();
            }
            e.Cancel = !allowChange;
        } //memoSimple_Validating

        /// <summary>
        /// OriginalValue is updated only after FieldChanged succeeds.
        /// </summary>
        private void memoSimple_Validated(object sender, EventArgs e)
        {
            ALMMemoSimple memo = (ALMMemoSimple)sender;
            string memoText = memo.GetAlmString();
            FieldInfo fieldInfo = (FieldInfo)memo.Tag;

            try
            {
                FieldChanged(fieldInfo, memo.GetAlmString());
                fieldInfo.OriginalValue = memoText;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                memo.Focus();
            }
        } //memoSimple_Validated

        /// <summary>
        /// For user fields only the part before " : " is sent, so an entry "abc : Full Name" is
        /// checked as "abc". A refusal restores OriginalValue and cancels the focus change.
        /// </summary>
        private void comboBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            ComboBox cbo = (ComboBox)sender;
            FieldInfo fieldInfo = (FieldInfo)cbo.Tag;

            if (cbo.Text.Equals(fieldInfo.OriginalValue)) return;

            string txt = cbo.Text;
            if (fieldInfo.almSchemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_USER)
            {
                txt = cbo.Text.GetTextBefore(" : ");
            }

            Boolean allowChange = _systemEntitySupport.FieldCanChange(fieldInfo.almSchemaField.ALMFldName, txt);
            if (!allowChange)
            {
                //Don't set the other focus if this fails because it leads to a race condition.
                cbo.Text = fieldInfo.OriginalValue;
                cbo.Focus();
            }
            e.Cancel = !allowChange;

        } //comboBox_Validating

        /// <summary>
        /// Uses the same id extraction as Validating, so the entity receives the bare id and
        /// OriginalValue stores it.
        /// </summary>
        private void comboBox_Validated(object sender, EventArgs e)
        {
            ComboBox cbo = (ComboBox)sender;
            FieldInfo fieldInfo = (FieldInfo)cbo.Tag;

            string txt = cbo.Text;
            if (fieldInfo.almSchemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_USER)
            {
                txt = cbo.Text.GetTextBefore(" : ");
            }

            try
            {
                FieldChanged(fieldInfo, txt);
                fieldInfo.OriginalValue = txt;
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, "Error");
                cbo.Focus();
            }
        } //comboBox_Validated

        /// <summary>
        /// Applies a selection at once, without waiting for focus to leave. OriginalValue is not
        /// updated here, so the later Validating compares against the older value and asks again.
        /// When a refusal restores the text, this handler fires again and returns early because the
        /// text now equals OriginalValue. A failing FieldChanged is not shown to the user; focus is
        /// simply returned.
        /// </summary>
        private void comboBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            ComboBox cbo = (ComboBox)sender;
            FieldInfo fieldInfo = (FieldInfo)cbo.Tag;

            if (cbo.Text.Equals(fieldInfo.OriginalValue)) return;

            string txt = cbo.Text;
            if (fieldInfo.almSchemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_USER)
            {
                txt = cbo.Text.GetTextBefore(" : ");
            }

            Boolean allowChange = _systemEntitySupport.FieldCanChange(fieldInfo.almSchemaField.ALMFldName, txt);
            if (!allowChange)
            {
                cbo.Text = fieldInfo.OriginalValue;
            }
            else
            {
                try
                {
                    FieldChanged(fieldInfo, txt);
                }
                catch (Exception)
                {
                    cbo.Focus();
                }
            }
        } //comboBox_SelectedIndexChanged

        /// <summary>
        /// Sends only the text between "[" and "]" of the widget's display text, with no
        /// FieldCanChange check.
        /// </summary>
        private void ucRelease_TextChanged(object sender, EventArgs e)
        {
            API.Ruleset.Consequences.CustomUI.ucRelease ctl = (API.Ruleset.Consequences.CustomUI.ucRelease)sender;
            FieldInfo fieldInfo = (FieldInfo)ctl.Tag;
            FieldChanged(fieldInfo, ctl.Text.GetTextBetween("[", "]"));
        }

        private void ucReleaseCycle_TextChanged(object sender, EventArgs e)
        {
            API.Ruleset.Consequences.CustomUI.ucReleaseCycle ctl = (API.Ruleset.Consequences.CustomUI.ucReleaseCycle)sender;
            FieldInfo fieldInfo = (FieldInfo)ctl.Tag;
            FieldChanged(fieldInfo, ctl.Text.GetTextBetween("[","]"));
        }

        /// <summary>
        /// Sends the whole display text, with no FieldCanChange check.
        /// </summary>
        private void ucHierarchical_TextChanged(object sender, EventArgs e)
        {
            API.Ruleset.Consequences.CustomUI.ucHierarchical ctl = (API.Ruleset.Consequences.CustomUI.ucHierarchical)sender;
            FieldInfo fieldInfo = (FieldInfo)ctl.Tag;
            FieldChanged(fieldInfo, ctl.Text);
        } //ucHierarchical_TextChanged

        /// <summary>
        /// Stores the value, then signals the change for the field, then recomputes Apply.
        /// Exceptions from the entity support propagate to the calling handler, which decides
        /// whether to show them.
        /// </summary>
        private void FieldChanged(FieldInfo fldInfo, string newValue)
        {
            _systemEntitySupport.SetFieldValue(fldInfo.almSchemaField.ALMFldName, newValue);
            _systemEntitySupport.FieldChange(fldInfo.almSchemaField.ALMFldName);

            UpdateApplyEnabled();
        } //FieldChanged

        /// <summary>
        /// Public so a caller can compute the initial state after adding fields; adding fields does
        /// not call it. It checks each control's Text, stops at the first empty required field, and
        /// skips the memo loop once a table field has failed.
        /// </summary>
        public void UpdateApplyEnabled()
        {
            //Check Required Fields
            bool enableApply = true;
            foreach (FieldInfo fieldInfo in _fieldInfos)
            {
                if (fieldInfo.almSchemaField.IsRequired)
                {
                    if (string.IsNullOrEmpty(fieldInfo.control.Text))
                    {
                        enableApply = false;
                        break;
                    }
                }
            }

            if (enableApply)
            {
                foreach (FieldInfo memoInfo in _memoInfos)
                {
                    if (memoInfo.almSchemaField.IsRequired)
                    {
                        if (string.IsNullOrEmpty(memoInfo.control.Text))
                        {
                            enableApply = false;
                            break;
                        }
                    }
                }
            }

            // Guards against having no subscriber.
            if (ApplySetEnabled != null)
            {
                ApplySetEnabled(this, enableApply);
            }
        } //UpdateApplyEnabled

    } //PnlEditFieldsRuleset
} //Telsatra.AgiliProve.ALM.API.Ruleset.UI

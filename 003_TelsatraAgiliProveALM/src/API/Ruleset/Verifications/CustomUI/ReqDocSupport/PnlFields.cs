/*
 * User control that builds an editing form for ALM schema fields at run time and reads the entered
 * values back. AddField picks an editor by field type: memo fields become tabs in the lower part
 * of a split container, and other fields become a label plus a text box or combo box, stacked in
 * rows in the upper scrolling panel. Each editor is recorded in _fieldInfos or _memoInfos, which
 * CollectData walks to build a name-to-value map. Callers clear with ResetFields, add fields, then
 * call AutoUpdateSplitter, and CalcResize reflows widths whenever the control or the panel
 * resizes.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Model;
using static Telsatra.AgiliProve.Core.API.Extensions.StringExtensions;
using System.Linq;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.CustomUI.ReqDocSupport
{
    public partial class PnlFields : UserControl
    {

        public TDConnection _otaTDConn = null;
        private IAlmHelper _almHelper = null;
        /// <summary>
        /// Row geometry in pixels; the constructor's CalcResize call replaces these starting
        /// values.
        /// </summary>
        int _controlHeight = 24;
        int _labelWidth = 100;
        int _controlLeft = 110;
        int _controlWidth = 110;

        /// <summary>
        /// Row editors are kept in the order added, and a row's index sets its vertical position;
        /// memo tabs are kept apart because they take no row.
        /// </summary>
        List<FieldInfo> _fieldInfos = new List<FieldInfo>();
        List<FieldInfo> _memoInfos = new List<FieldInfo>();

        /// <summary>
        /// Ties a schema field to its label and editor, and each editor's Tag points back to the
        /// same object.
        /// </summary>
        private class FieldInfo
        {
            public IALMSchemaField almSchemaField = null;
            public Control labelControl = null;
            public Control control = null;
        }

        public PnlFields(IAlmHelper almHelper)
        {
            InitializeComponent();
            this._almHelper = almHelper;
            // CalcResize reads pnlControls, so it runs after InitializeComponent.
            CalcResize();
        }

        public void SetAlmHelper(IAlmHelper almHelper)
        {
            this._almHelper = almHelper;
        }
        /// <summary>
        /// Removes all editors and forgets them, so the next AddField starts again at the first
        /// row.
        /// </summary>
        public void ResetFields()
        {
            pnlControls.Controls.Clear();
            tabMemos.TabPages.Clear();
            _fieldInfos.Clear();
            _memoInfos.Clear();
        }

        /// <summary>
        /// Keys are ALMFldName values, and Dictionary.Add throws ArgumentException if the same
        /// field was added twice.
        /// </summary>
        public Dictionary<string, string> CollectData()
        {
            Dictionary<string, string> result = new Dictionary<string, string>();

            foreach (FieldInfo fi in _fieldInfos)
            {
                string value = fi.control.Text;
                // User combos show "UserId : FullName", so the text goes through GetTextBefore
                // with that separator before being stored.
                if (fi.almSchemaField.ALMType == Constants.TDFIELD_TYPE.TDTYPE_USER)
                    value = value.GetTextBefore(" : ");
                result.Add(fi.almSchemaField.ALMFldName, value);
            }

            foreach (FieldInfo fi in _memoInfos)
            {
                result.Add(fi.almSchemaField.ALMFldName, fi.control.Text);
            }
            return result;
        }

        /// <summary>
        /// Gives the space to whichever side has editors. With a Height of 494, fields alone put
        /// the splitter at 474, memos alone put it at 20, and both or neither put it at 247.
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
        /// List fields get the helper's values for ALMListName, memo fields become tabs, and any
        /// other type not handled below gets a text box.
        /// </summary>
        public void AddField(IALMSchemaField schemaField, string value)
        {
            FieldInfo fi = new FieldInfo();

            fi.almSchemaField = schemaField;

            switch (schemaField.ALMType)
            {
                case Constants.TDFIELD_TYPE.TDTYPE_MEMO:
                    {
                        AddUIFieldMemo(fi, value);
                        break;
                    }
                case Constants.TDFIELD_TYPE.TDTYPE_LIST:
                    {
                        string[] items = this._almHelper.GetListValues(schemaField.ALMListName);
                        AddUIFieldCombo(fi, items.ToList<string>(), value);
                        break;
                    }
                case Constants.TDFIELD_TYPE.TDTYPE_USER:
                    {
                        // Each project user becomes one "UserId : FullName" item, and value is
                        // matched against UserId to pick the shown item, staying empty if none
                        // matches; the combo is then locked to its list.
                        List<AlmUserInfo> lstUsers = this._almHelper.GetProjectUsers();
                        string valLabel = "";
                        List<string> items = new List<string>();
                        foreach (AlmUserInfo almInfo in lstUsers)
                        {
                            string vl = almInfo.UserId + " : " + almInfo.UserFullName;
                            items.Add(vl);
                            // value must not be null here, since Equals is called on it.
                            if (value.Equals(almInfo.UserId))
                                valLabel = vl;
                        }

                        AddUIFieldCombo(fi, items, valLabel, false);
                        break;
                    }

                default:
                    {
                        AddUIField(fi, value);
                        break;
                    }
            }
        }

        /// <summary>
        /// Shows a combo with the caller's items whatever the field type, editable unless the
        /// field's IsVerify is set.
        /// </summary>
        public void AddField(IALMSchemaField schemaField, List<string> items, string value)
        {
            FieldInfo fi = new FieldInfo();

            fi.almSchemaField = schemaField;

            AddUIFieldCombo(fi, items, value);
        }

        private void AddUIFieldCombo(FieldInfo fieldInfo, List<string> items, string value, bool allowEdit = true)
        {

            // Rows are spaced by _controlHeight and start half a row down. With Font.Height 13
            // (height 26), the third row (Count 2) sits at 52 + 13 = 65.
            int y = (_controlHeight * _fieldInfos.Count) + (_controlHeight / 2);

            // add label
            Label tb = new Label();
            tb.AutoSize = false;
            tb.Location = new System.Drawing.Point() { X = 10, Y = y };
            tb.Width = _labelWidth;
            tb.Height = _controlHeight - 3;
            tb.Text = fieldInfo.almSchemaField.ALMUserLabel;
            tb.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // Required fields are marked with a red label.
            if (fieldInfo.almSchemaField.IsRequired)
            {
                tb.ForeColor = System.Drawing.Color.Red;
            }


            pnlControls.Controls.Add(tb);
            fieldInfo.labelControl = tb;

            ComboBox cb = new ComboBox();
            cb.Location = new System.Drawing.Point() { X = _controlLeft, Y = y };
            cb.Width = _controlWidth;
            cb.Height = _controlHeight - 3;
            cb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;

            cb.Tag = fieldInfo;

            // IsVerify limits input to the listed items; otherwise free text is allowed.
            if (fieldInfo.almSchemaField.IsVerify)
            {
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
            }
            else
            {
                cb.DropDownStyle = ComboBoxStyle.DropDown;
            }
            cb.Items.AddRange(items.ToArray());

            pnlControls.Controls.Add(cb);
            cb.Text = value;
            // Text is set while the combo still has the style chosen above, and only then is it
            // forced to DropDownList.
            if (allowEdit == false)
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
            fieldInfo.control = cb;
            _fieldInfos.Add(fieldInfo);
        }

        private void AddUIField(FieldInfo fieldInfo, string value)
        {

            // Uses the same row layout as combos, so text boxes and combos interleave in one
            // column.
            int y = (_controlHeight * _fieldInfos.Count) + (_controlHeight / 2);

            // add label
            Label tb = new Label();
            tb.AutoSize = false;
            tb.Location = new System.Drawing.Point() { X = 10, Y = y };
            tb.Width = _labelWidth;
            tb.Height = _controlHeight - 3;
            tb.Text = fieldInfo.almSchemaField.ALMUserLabel;
            tb.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            if (fieldInfo.almSchemaField.IsRequired)
            {
                tb.ForeColor = System.Drawing.Color.Red;
            }

            pnlControls.Controls.Add(tb);
            fieldInfo.labelControl = tb;

            TextBox txt = new TextBox();
            txt.Location = new System.Drawing.Point() { X = _controlLeft, Y = y };
            txt.Width = _controlWidth;
            txt.Height = _controlHeight - 3;
            txt.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            txt.Tag = fieldInfo;

            pnlControls.Controls.Add(txt);
            txt.Text = value;
            fieldInfo.control = txt;

            _fieldInfos.Add(fieldInfo);
        }


        private void AddUIFieldMemo(FieldInfo fieldInfo, string value)
        {
            // Memo editors fill a tab titled with the field label, and required memos show red
            // text because they have no separate label.
            TabPage tp = new TabPage(fieldInfo.almSchemaField.ALMUserLabel);
            TextBox txtMemo = new TextBox();
            txtMemo.Text = value;
            txtMemo.Multiline = true;
            txtMemo.Dock = DockStyle.Fill;
            txtMemo.Tag = fieldInfo;

            if (fieldInfo.almSchemaField.IsRequired)
            {
                txtMemo.ForeColor = System.Drawing.Color.Red;
            }
            tp.Controls.Add(txtMemo);
            tabMemos.TabPages.Add(tp);
            fieldInfo.control = txtMemo;
            _memoInfos.Add(fieldInfo);
        }

        private void PnlFields_Resize(object sender, EventArgs e)
        {
            CalcResize();
        }

        private void CalcResize()
        {
            // The row height is twice the font height, the label takes 30% of the panel's client
            // width, and the editor fills the rest minus 20-pixel gaps. Example: a width of 981
            // gives a label of 294, a left edge of 314 and an editor width of 647.
            _controlHeight = (this.Font.Height * 2);
            _labelWidth = (int)(this.pnlControls.ClientSize.Width * 0.3);
            _controlLeft = _labelWidth + 20;
            _controlWidth = (int)(pnlControls.ClientSize.Width - (_controlLeft + 20));
            // Only widths and left edges of existing rows change; their vertical positions stay as
            // placed, and rows added later use the new height.
            foreach (FieldInfo fi in _fieldInfos)
            {
                fi.labelControl.Width = _labelWidth;
                fi.control.Left = _controlLeft;
                fi.control.Width = _controlWidth;
            }
        }

        private void pnlControls_Resize(object sender, EventArgs e)
        {
            // Resize of both this panel and the whole control runs CalcResize, so editor widths
            // follow either one.
            CalcResize();
        }
    }
}

/*
 * Lets the user search a QcActionNames catalogue and pick an action name in a Windows Forms
 * dialog. setup stores the catalogue and fills a two-column list of ids and descriptions. Each
 * edit of the find box rebuilds a case-insensitive pattern and selects the first matching row, and
 * Find Next and Find Prev move forward or backward from the selected row. Select or a double-click
 * stores the selected id in _sSelected and closes the dialog; Cancel closes without touching it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.UI
{
	public class DlgFindAction : Form
	{
		private QcActionNames _objANs = null;
		Regex _objRegEx;
		/// <summary>
		/// The caller reads this after the dialog closes. It is "" when Select is pressed with no
		/// row selected.
		/// </summary>
		public string _sSelected = "";

		private IContainer components = null;
		private ListView lvActionList;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private Button btnCancel;
		private Button btnSelect;
		private Button btnFindPrev;
		private Button btnFindNext;
		private CheckBox chkRegEx;
		private TextBox txtFind;
		private Label label1;

		public DlgFindAction()
		{
			InitializeComponent();
		}

		private void txtFind_TextChanged(object sender, EventArgs e)
		{
			try
			{
				// The pattern is used as typed, so with the regex box checked "close" matches any
				// id or description containing it in any case, such as "CA_Close_Req".
				_objRegEx = new Regex(".*" + txtFind.Text + ".*", RegexOptions.IgnoreCase);
			}
			catch (ArgumentException)
			{
				// Not a complete pattern yet, so match the text literally.
				_objRegEx = new Regex(".*" + Regex.Escape(txtFind.Text) + ".*", RegexOptions.IgnoreCase);
			}
			// An edit with no match clears the selection, which leaves Find Next and Find Prev
			// with no starting row.
			findFirst(txtFind.Text);
		}

		private void findFirst(string sText)
		{
			//here's where we need to search for the first match
			for (int i = 0; i < lvActionList.Items.Count; i++)
			{
				ListViewItem lvi = lvActionList.Items[i];
				if (checkMatch(lvi, sText))
				{
					selectItem(lvi, i);
					return;
				}
			}
			lvActionList.SelectedIndices.Clear();
		}

		private void selectItem(ListViewItem lvi, int iIndex)
		{
			lvActionList.SelectedIndices.Clear();			// Clear the selection
			lvActionList.SelectedIndices.Add(iIndex);		// Add this selection
			lvActionList.TopItem = lvi;						// Scroll the list control to this item
		}

		public void setup(QcActionNames objANs)
		{
			_objANs = objANs;
			refreshList();
		}

		/// <summary>
		/// Rows are added in dictionary order, but the list sorts ascending by id, so searches walk
		/// the rows in id order.
		/// </summary>
		private void refreshList()
		{
			lvActionList.Items.Clear();

			foreach (QcActionName objAN in _objANs.getActionNames().Values)
			{
				ListViewItem lvi = new ListViewItem();
				lvi.Text = objAN.Id;
				lvi.SubItems.Add(objAN.Desc);
				lvi.Tag = objAN;

				lvActionList.Items.Add(lvi);
			}
		}

		private void btnFindNext_Click(object sender, EventArgs e)
		{
			string sText = txtFind.Text;
			try
			{
				//find the next one that matches...
				for (int i = lvActionList.SelectedIndices[0] + 1; i < lvActionList.Items.Count; i++)
				{
					ListViewItem lvi = lvActionList.Items[i];
					if (checkMatch(lvi, sText))
					{
						selectItem(lvi, i);
						return;
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		private bool checkMatch(ListViewItem lvi, string sText)
		{
			if (!chkRegEx.Checked)
			{
				// Without the regex box, the text must equal the id or the description exactly,
				// including case.
				if (lvi.Text.Equals(sText)) return true;
				if (lvi.SubItems[1].Text.Equals(sText)) return true;
			}
			else
			{
				if (_objRegEx.Matches(lvi.Text).Count > 0) return true;
				if (_objRegEx.Matches(lvi.SubItems[1].Text).Count > 0) return true;
			}
			return false;
		}

		private void btnFindPrev_Click(object sender, EventArgs e)
		{
			string sText = txtFind.Text;
			try
			{
				//find the previous one that matches...
				for (int i = lvActionList.SelectedIndices[0] - 1; i >= 0; i--)
				{
					ListViewItem lvi = lvActionList.Items[i];
					if (checkMatch(lvi, sText))
					{
						selectItem(lvi, i);
						return;
					}
				}
			}
			catch
			{
				//do nothing
			}
		}

		private void btnSelect_Click(object sender, EventArgs e)
		{
			if (lvActionList.SelectedItems.Count > 0) _sSelected = lvActionList.SelectedItems[0].Text;
			else _sSelected = "";
			Close();
		}

		private void btnCancel_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void lvActionList_DoubleClick(object sender, EventArgs e)
		{
			if (lvActionList.SelectedItems.Count > 0) _sSelected = lvActionList.SelectedItems[0].Text;
			else _sSelected = "";
			Close();
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.lvActionList = new ListView();
			this.columnHeader1 = new ColumnHeader();
			this.columnHeader2 = new ColumnHeader();
			this.btnCancel = new Button();
			this.btnSelect = new Button();
			this.btnFindPrev = new Button();
			this.btnFindNext = new Button();
			this.chkRegEx = new CheckBox();
			this.txtFind = new TextBox();
			this.label1 = new Label();
			this.SuspendLayout();
			// 
			// lvActionList
			// 
			this.lvActionList.Anchor = ((AnchorStyles)((((AnchorStyles.Top | AnchorStyles.Bottom) | AnchorStyles.Left) | AnchorStyles.Right)));
			this.lvActionList.Columns.AddRange(new ColumnHeader[] {
				this.columnHeader1,
				this.columnHeader2});
			this.lvActionList.FullRowSelect = true;
			this.lvActionList.HeaderStyle = ColumnHeaderStyle.Nonclickable;
			this.lvActionList.HideSelection = false;
			this.lvActionList.Location = new Point(12, 66);
			this.lvActionList.Name = "lvActionList";
			this.lvActionList.Size = new Size(651, 158);
			this.lvActionList.Sorting = SortOrder.Ascending;
			this.lvActionList.TabIndex = 13;
			this.lvActionList.UseCompatibleStateImageBehavior = false;
			this.lvActionList.View = View.Details;
			this.lvActionList.DoubleClick += new EventHandler(this.lvActionList_DoubleClick);
			// 
			// columnHeader1
			// 
			this.columnHeader1.Text = "Action Name";
			this.columnHeader1.Width = 200;
			// 
			// columnHeader2
			// 
			this.columnHeader2.Text = "Description";
			this.columnHeader2.Width = 400;
			// 
			// btnCancel
			// 
			this.btnCancel.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btnCancel.Location = new Point(588, 230);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new Size(75, 25);
			this.btnCancel.TabIndex = 15;
			this.btnCancel.Text = "Cancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			this.btnCancel.Click += new EventHandler(this.btnCancel_Click);
			// 
			// btnSelect
			// 
			this.btnSelect.Anchor = ((AnchorStyles)((AnchorStyles.Bottom | AnchorStyles.Right)));
			this.btnSelect.Location = new Point(498, 230);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new Size(75, 25);
			this.btnSelect.TabIndex = 14;
			this.btnSelect.Text = "Select";
			this.btnSelect.UseVisualStyleBackColor = true;
			this.btnSelect.Click += new EventHandler(this.btnSelect_Click);
			// 
			// btnFindPrev
			// 
			this.btnFindPrev.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.btnFindPrev.Location = new Point(588, 35);
			this.btnFindPrev.Name = "btnFindPrev";
			this.btnFindPrev.Size = new Size(75, 21);
			this.btnFindPrev.TabIndex = 12;
			this.btnFindPrev.Text = "Find Prev";
			this.btnFindPrev.UseVisualStyleBackColor = true;
			this.btnFindPrev.Click += new EventHandler(this.btnFindPrev_Click);
			// 
			// btnFindNext
			// 
			this.btnFindNext.Anchor = ((AnchorStyles)((AnchorStyles.Top | AnchorStyles.Right)));
			this.btnFindNext.Location = new Point(498, 35);
			this.btnFindNext.Name = "btnFindNext";
			this.btnFindNext.Size = new Size(75, 21);
			this.btnFindNext.TabIndex = 11;
			this.btnFindNext.Text = "Find Next";
			this.btnFindNext.UseVisualStyleBackColor = true;
			this.btnFindNext.Click += new EventHandler(this.btnFindNext_Click);
			// 
			// chkRegEx
			// 
			this.chkRegEx.AutoSize = true;
			this.chkRegEx.Checked = true;
			this.chkRegEx.CheckState = CheckState.Checked;
			this.chkRegEx.Location = new Point(82, 39);
			this.chkRegEx.Name = "chkRegEx";
			this.chkRegEx.Size = new Size(117, 17);
			this.chkRegEx.TabIndex = 10;
			this.chkRegEx.Text = "Regular Expression";
			this.chkRegEx.UseVisualStyleBackColor = true;
			// 
			// txtFind
			// 
			this.txtFind.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
			this.txtFind.Location = new Point(78, 11);
			this.txtFind.Name = "txtFind";
			this.txtFind.Size = new Size(585, 20);
			this.txtFind.TabIndex = 9;
			this.txtFind.TextChanged += new EventHandler(this.txtFind_TextChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new Point(18, 14);
			this.label1.Name = "label1";
			this.label1.Size = new Size(54, 13);
			this.label1.TabIndex = 8;
			this.label1.Text = "Find Text:";
			// 
			// DlgFindAction
			// 
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(675, 266);
			this.Controls.Add(this.lvActionList);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.btnSelect);
			this.Controls.Add(this.btnFindPrev);
			this.Controls.Add(this.btnFindNext);
			this.Controls.Add(this.chkRegEx);
			this.Controls.Add(this.txtFind);
			this.Controls.Add(this.label1);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgFindAction";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Find Action Name";
			this.ResumeLayout(false);
			this.PerformLayout();
		}
	}
}

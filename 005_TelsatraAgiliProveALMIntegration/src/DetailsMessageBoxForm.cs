/*
 * WinForms view for the details dialog: a read-only rich text area above save, more-info and close
 * buttons. Its properties expose the text and button captions to the presenter. The save and
 * more-info clicks are forwarded to Presenter, so the view holds no logic of its own.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Telsatra.AgiliProve.Core.API.Interfaces.UI;

namespace Telsatra.AgiliProve.ALM.Integration.ClientDialog
{
    public class DetailsMessageBoxForm : Form, IDetailsMessageBoxView
    {
        private RichTextBox txtContents;
        private Button btnShowAddlInfo;
        private Button btnSaveToFile;
        private Button btnClose;

        /// <summary>
        /// These defaults apply when the caller's style switch sets no labels or file name.
        /// </summary>
        public string ShowAddlInfoLabel { get; set; } = "Show More Info";

        public string HideAddlInfoLabel { get; set; } = "Show Less Info";

        public string DefaultFileName { get; set; } = "AgiliProve_Info.txt";

        private IContainer components = null;

        public DetailsMessageBoxForm()
        {
            InitializeComponent();
        }

        public IDetailsMessageBoxPresenter Presenter { get; set; }

        public string Contents
        {
            get
            {
                // Each "\n" in the box text is widened to Environment.NewLine, so on Windows
                // "a\nb" reads back as "a\r\nb".
                var contents = txtContents.Text;
                contents = contents.Replace("\n", Environment.NewLine);
                return contents;
            }
            set { txtContents.Text = value; }
        }

        public string Title
        {
            get { return this.Text; }

            set { this.Text = value; }
        }

        public bool ShowAddlInfoButton
        {
            get { return btnShowAddlInfo.Visible; }
            set { btnShowAddlInfo.Visible = value; }
        }

        public string CurrentAddlInfoLabel
        {
            get { return btnShowAddlInfo.Text; }
            set { btnShowAddlInfo.Text = value; }
        }

        public string SaveToFileLabel
        {
            get { return btnSaveToFile.Text; }
            set { btnSaveToFile.Text = value; }
        }

        public string CloseLabel
        {
            get { return btnClose.Text; }
            set { btnClose.Text = value; }
        }

        public void ShowView()
        {
            // ShowDialog is modal, so this call blocks until the form closes.
            ShowDialog();
        }

        private void btnShowAddlInfo_Click(object sender, EventArgs e)
        {
            // Without an assigned Presenter the button does nothing.
            if (Presenter != null)
            {
                Presenter.ToggleShowAddlInfo();
            }
        }

        private void btnSaveToFile_Click(object sender, EventArgs e)
        {
            if (Presenter != null)
            {
                Presenter.SaveToFile();
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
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

        /// <summary>
        /// The text box is anchored on all sides and grows with the form. Save and more-info stay
        /// at the bottom left and Close at the bottom right. The form stays on top, opens centred
        /// on its parent and cannot shrink below 360 by 260.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtContents = new System.Windows.Forms.RichTextBox();
            this.btnShowAddlInfo = new System.Windows.Forms.Button();
            this.btnSaveToFile = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // txtContents
            // 
            this.txtContents.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtContents.Location = new System.Drawing.Point(13, 13);
            this.txtContents.Name = "txtContents";
            this.txtContents.ReadOnly = true;
            this.txtContents.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.txtContents.Size = new System.Drawing.Size(455, 285);
            this.txtContents.TabIndex = 0;
            this.txtContents.Text = "";
            // 
            // btnShowAddlInfo
            // 
            this.btnShowAddlInfo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnShowAddlInfo.Location = new System.Drawing.Point(119, 304);
            this.btnShowAddlInfo.Name = "btnShowAddlInfo";
            this.btnShowAddlInfo.Size = new System.Drawing.Size(100, 40);
            this.btnShowAddlInfo.TabIndex = 3;
            this.btnShowAddlInfo.Text = "Show More Info";
            this.btnShowAddlInfo.UseVisualStyleBackColor = true;
            this.btnShowAddlInfo.Click += new System.EventHandler(this.btnShowAddlInfo_Click);
            // 
            // btnSaveToFile
            // 
            this.btnSaveToFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnSaveToFile.Location = new System.Drawing.Point(13, 304);
            this.btnSaveToFile.Name = "btnSaveToFile";
            this.btnSaveToFile.Size = new System.Drawing.Size(100, 40);
            this.btnSaveToFile.TabIndex = 4;
            this.btnSaveToFile.Text = "Save to File...";
            this.btnSaveToFile.UseVisualStyleBackColor = true;
            this.btnSaveToFile.Click += new System.EventHandler(this.btnSaveToFile_Click);
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(368, 304);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 40);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // DetailsMessageBoxForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(480, 356);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnSaveToFile);
            this.Controls.Add(this.btnShowAddlInfo);
            this.Controls.Add(this.txtContents);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MinimumSize = new System.Drawing.Size(360, 260);
            this.Name = "DetailsMessageBoxForm";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "AgiliProve Notification";
            this.TopMost = true;
            this.ResumeLayout(false);

        }
    }
}

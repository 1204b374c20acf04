/*
 * Shows a dialog listing the attachments of the current ALM run, or of its current step, and lets
 * the user add files or clipboard content and delete attachments. The constructor gets the run or
 * step attachment factory through GetAttachFactory, fills the list view from it and records
 * whether any attachment existed. DoAttachments shows the dialog modally and returns that flag.
 * Each add or delete click first asks the ruleset's "Run" entity to execute a named ALM action,
 * and does nothing if that returns false. Each row keeps the attachment ID in Tag, which
 * DeleteAttachFile passes to the factory to remove the attachment before dropping the row.
 */
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;
using Telsatra.AgiliProve.ALM.Data;
using Telsatra.AgiliProve.ALM.Data.Interfaces;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Verifications.ExploratoryTesting
{
    /// <summary>
    /// The attachment dialog
    /// </summary>
    public partial class DlgAttachments : Form
    {
        /// <summary>
        /// Source of the ruleset context used to look up the "Run" entity that gates every action
        /// in this dialog.
        /// </summary>
        private IALMSystemEntitySupport _runSystemEntitySupport = null;
        private IAlmHelper _almHelper = null;
        private bool _isStep = false;
        /// <summary>
        /// Set only in the constructor from the count at opening. Attach and delete clicks don't
        /// change it, so DoAttachments reports whether attachments existed when the dialog opened.
        /// </summary>
        private bool _retVal = false;

        /// <summary>
        /// Initiate the dialog
        /// </summary>
        /// <param name="runSystemEntitySupport">The system entity support</param>
        /// <param name="isStep">IF the attachment are for a step</param>
        public DlgAttachments(IALMSystemEntitySupport runSystemEntitySupport, bool isStep)
        {
            InitializeComponent();

            _runSystemEntitySupport = runSystemEntitySupport;
            _almHelper = runSystemEntitySupport.ALMSystemSupport.AlmHelper;
            _isStep = isStep;

            if (!_isStep)
                Text = "Attach to Run";
            else
                Text = "Attach to Step";

            var af = GetAttachFactory();

            var thelist = af.NewList("[force_refresh]");
            _retVal = thelist.Count > 0;

            // Items are read with indexes 1..Count, as this loop does. An empty list leaves the
            // view empty and _retVal false.
            for (int i = 1; i <= thelist.Count; i++)
            {
                Mercury.TD.Client.Ota.QC9.Attachment attach = thelist[i];

                var lvi = lvAttachments.Items.Add(attach[Mercury.TD.Client.Ota.QC9.eAttachmentInfo.FILE_NAME]);

                lvi.Tag = attach.ID;   // do not need the files right now
                lvi.SubItems.Add(attach.FileSizeEx.ToString());
                lvi.SubItems.Add(attach.LastModified.ToString());
            }
        }

        /// <summary>
        /// Add attachments to a run or a step
        /// </summary>
        public static bool DoAttachments(IALMSystemEntitySupport runSystemEntitySupport, bool isStep)
        {
            DlgAttachments dlg = new DlgAttachments(runSystemEntitySupport, isStep);

            dlg.ShowDialog();

            return dlg._retVal;
        }

        /// <summary>
        /// Resolves the factory again on every call from the helper's run data, cast to the COM
        /// implementation. It picks the current step's attachments when _isStep is set and the
        /// run's otherwise.
        /// </summary>
        private Mercury.TD.Client.Ota.QC9.AttachmentFactory GetAttachFactory()
        {
            if (_isStep)
                return ((Telsatra.AgiliProve.ALM.Data.COM.AlmRunData)_almHelper.AlmRunData).GetOtaStep().Attachments;
            else
                return ((Telsatra.AgiliProve.ALM.Data.COM.AlmRunData)_almHelper.AlmRunData).GetOtaRun().Attachments;
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnAttachFile_Click(object sender, EventArgs e)
        {
            var run = (IAlmRulesetEntity)_runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");
            // The gate always names the "Run" entity, even when the dialog works on a step.
            if (!run.ExecuteALMAction("Run", "Attachment.AttachFile"))
                return;

            DialogResult result = OFD.ShowDialog();
            if (result == DialogResult.OK)
            {
                string fileName = OFD.FileName;
                AttachFile(fileName);
            }
        }

        private void btnAttachClipboard_Click(object sender, EventArgs e)
        {
            var run = (IAlmRulesetEntity)_runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");
            if (!run.ExecuteALMAction("Run", "Attachment.AttachClipboardInfo"))
                return;

            string temp = Path.GetTempPath();
            // Formats are tested in this order, so clipboard content that holds both text and an
            // image is attached as text only.
            if (Clipboard.ContainsText())
            {
                // Clipboard text and images are written to a fixed temp file name, attached, then
                // deleted. Dropped files below are attached from their own paths and left in
                // place.
                string fileName = temp + "\\clb_text.txt";
                File.WriteAllText(fileName, Clipboard.GetText());
                AttachFile(fileName);
                File.Delete(fileName);
            }
            else if (Clipboard.ContainsImage())
            {
                string fileName = temp + "\\clb_picture.png";
                Clipboard.GetImage().Save(fileName);
                AttachFile(fileName);
                File.Delete(fileName);
            }
            else if (Clipboard.ContainsFileDropList())
            {
                MessageBox.Show("File Drop List");
                var fileList = Clipboard.GetFileDropList();

                foreach (string s in fileList)
                {
                    AttachFile(s);
                }
            }
            else
            {
                MessageBox.Show("Unknown Format");
            }
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            var run = (IAlmRulesetEntity)_runSystemEntitySupport.RulesetContext.GetRulesetEntity("Run");
            if (!run.ExecuteALMAction("Run", "Attachment.Delete"))
                return;

            DeleteAttachFile();
        }

        private void AttachFile(string fileName)
        {
            Mercury.TD.Client.Ota.QC9.AttachmentFactory af = GetAttachFactory();
            // Creates a new file-type attachment on the chosen factory and posts it. The row is
            // then built from the refreshed item, so its size and modified date come from ALM.
            Mercury.TD.Client.Ota.QC9.Attachment attach = af.AddItem(DBNull.Value);

            attach.FileName = fileName;
            attach.Type = (int)Mercury.TD.Client.Ota.QC9.tagTDAPI_ATTACH_TYPE.TDATT_FILE;
            attach.Post();

            // this is needed to refresh
            attach.Refresh();

            var lvi = lvAttachments.Items.Add(attach[Mercury.TD.Client.Ota.QC9.eAttachmentInfo.FILE_NAME]);

            lvi.Tag = attach.ID;
            lvi.SubItems.Add(attach.FileSizeEx.ToString());
            lvi.SubItems.Add(attach.LastModified.ToString());
        }

        private void DeleteAttachFile()
        {
            // Reads the first selected row. This relies on btnDelete being enabled only while the
            // selection is non-empty, which lvAttachments_SelectedIndexChanged maintains.
            var lvi = lvAttachments.SelectedItems[0];

            Mercury.TD.Client.Ota.QC9.AttachmentFactory af = GetAttachFactory();
            af.RemoveItem(lvi.Tag);

            lvAttachments.Items.Remove(lvi);
        }

        private void lvAttachments_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (lvAttachments.SelectedItems.Count > 0)
            {
                btnDelete.Enabled = true;
            }
            else
            {
                btnDelete.Enabled = false;
            }
        }
    }
}

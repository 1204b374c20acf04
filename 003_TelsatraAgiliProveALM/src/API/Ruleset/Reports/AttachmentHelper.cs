/*
 * Adds an ALM entity's attachments to a Word report as a one-column table, and caps how many bytes
 * of attachment content get embedded. The constructor reads a per-file byte limit and a total byte
 * limit from ruleset variables. AddAttachments then writes a caption row for every attachment and
 * asks CheckAddSize whether its content still fits. If it fits, the content is embedded as an
 * inline image or attached as a file; if not, the refusal message is written instead. The running
 * total in _currentAttachmentSize carries over between AddAttachments calls on the same instance
 * until Reset sets it back to zero.
 */
using System.Drawing;
using Telsatra.AgiliProve.Core.API.Extensions;
using Telsatra.CoreReporting.Interfaces;
using Mercury.TD.Client.Ota.QC9;
using Telsatra.AgiliProve.ALM.API.Interfaces.Ruleset;

namespace Telsatra.AgiliProve.ALM.API.Ruleset.Reports
{
    public class AttachmentHelper
    {
        /// <summary>
        /// Limits are in bytes, and long.MaxValue means no limit.
        /// </summary>
        long _limitAttachmentSize = long.MaxValue;
        long _limitTotalAttachments = long.MaxValue;
        /// <summary>
        /// Counts the bytes already added by this instance; it grows with each accepted attachment,
        /// and only Reset or a new instance clears it.
        /// </summary>
        long _currentAttachmentSize = 0;

        public AttachmentHelper(IALMSystemEntitySupport almSystemEntitySupport)
        {
            string strAttachLimit = almSystemEntitySupport.RulesetContext.GetVariable("RPT_MAX_ATTACH_FILE");
            this._limitAttachmentSize = -1;
            // A missing, empty or non-numeric variable fails TryParse, which leaves 0 in the out
            // field, so the field is set back to -1. Both that -1 and an explicit "-1" value then
            // become long.MaxValue below.
            if (!long.TryParse(strAttachLimit, out this._limitAttachmentSize))
                this._limitAttachmentSize = -1;
            string strTotalAttachLimit = almSystemEntitySupport.RulesetContext.GetVariable("RPT_MAX_ATTACH_TOTAL");
            this._limitTotalAttachments = -1;
            if (!long.TryParse(strTotalAttachLimit, out this._limitTotalAttachments))
                this._limitTotalAttachments = -1;
            if (this._limitAttachmentSize == -1)
            {
                this._limitAttachmentSize = long.MaxValue;
            }
            if (this._limitTotalAttachments == -1)
            {
                this._limitTotalAttachments = long.MaxValue;
            }
            this._currentAttachmentSize = 0;
        }

        public void AddAttachments(IReport wordReport, List otaListAttachments, Color shadeColor)
        {

            // Row 0 holds the shaded header, and iSection is the next free row, advanced once per
            // cell written.
            ITable tblAttachments = wordReport.CreateTable(2, 1, false);
            int iSection = 0;
            tblAttachments.GetCell(iSection, 0).Shading(shadeColor).SetText("Attachments");
            iSection++;
            // The loop reads indices 1 through Count, treating the OTA list as 1-based.
            for (int i = 1; i <= otaListAttachments.Count; i++)
            {
                Attachment attachment = (Attachment)otaListAttachments[i];

                // Every attachment gets a caption row with attachment[0] and its size, whether or
                // not its content is added.
                IParagraph pAttachment = tblAttachments.GetCell(iSection, 0).SetText($"{attachment[0]} <{attachment.FileSizeEx.DataSizeString()}>");
                iSection++;
                long attachFileSize = attachment.FileSizeEx;
                var (showAttachment, msgNotAdded) = CheckAddSize(attachFileSize);
                // Attachments the report can embed as images go into a new row of their own; any
                // other attachment is attached to its caption paragraph.
                if (wordReport.IsImageEmbeddable(attachment[0]))
                {
                    if (showAttachment)
                    {
                        // The size is counted only when content is actually added, so refused
                        // files don't use up the total.
                        _currentAttachmentSize += attachFileSize;
                        string msg = "";
                        // The attachment is loaded before its FileName is handed to the report.
                        attachment.Load(true, ref msg);
                        pAttachment = tblAttachments.GetCell(iSection, 0).AddParagraph("");
                        wordReport.AddMainDocumentImage(pAttachment, attachment.FileName, 6, true);
                        iSection++;
                    }
                    else
                    {
                        pAttachment = tblAttachments.GetCell(iSection, 0).AddParagraph(msgNotAdded);
                        iSection++;
                    }
                }
                else
                {
                    if (showAttachment)
                    {
                        _currentAttachmentSize += attachFileSize;
                        string msg = "";
                        attachment.Load(true, ref msg);
                        wordReport.AddAttachment(pAttachment, attachment.FileName, attachment[0], false);
                        iSection++;
                    }
                    else
                    {
                        pAttachment = tblAttachments.GetCell(iSection, 0).AddParagraph(msgNotAdded);
                        iSection++;
                    }
                }
            }
            // The table is added to the body only after all its rows are filled.
            wordReport.AddParagraph();
            wordReport.AddBodyTable(tblAttachments);
        }

        internal void Reset()
        {
            // Starts a fresh total budget while keeping both limits as they are.
            _currentAttachmentSize = 0;
        }

        /// <summary>
        /// Returns whether one more file fits, plus the message to show when it doesn't; the total
        /// check comes first, and its message also names the file limit when that is exceeded too.
        /// Example with a file limit of 1000, a total limit of 5000 and 4500 already added: an
        /// 800-byte file gives 5300 &gt; 5000 and "Total Attachment Size Limit Reached", while a
        /// 1200-byte file gives "File/Total...". With nothing added yet, 1200 bytes gives "File
        /// Attachment Size Limit Reached".
        /// </summary>
        private (bool, string) CheckAddSize(long attachFileSize)
        {
            if ((attachFileSize + _currentAttachmentSize) > _limitTotalAttachments)
            {
                if (attachFileSize > _limitAttachmentSize)
                    return (false, "File/Total Attachment Size Limit Reached");
                else
                    return (false, "Total Attachment Size Limit Reached");
            }
            else if (attachFileSize > _limitAttachmentSize)
                return (false, "File Attachment Size Limit Reached");
            else return (true, "");
        }
    }
}

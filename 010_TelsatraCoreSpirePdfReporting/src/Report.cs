/*
 * Builds a single-section Spire.Doc document behind the reporting interfaces and writes it out as
 * DOCX or PDF, adding PDF file attachments after the save. InitNewFile must run first: it creates
 * the document and section that every Add and Create method writes into, and Close chooses the
 * output format from the ending of the path given there. Paragraph and table wrappers reach back
 * into the Spire objects through internal fields. Attachments are queued in a list and marked in
 * the text by bookmarks named after their keys. After a PDF is saved, it is reopened, each
 * bookmark whose title matches a key becomes an attachment annotation at its position, and that
 * bookmark is removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using Spire.Doc;
using Spire.Doc.Collections;
using Spire.Doc.Documents;
using Spire.Doc.Fields;
using Spire.Pdf;
using Telsatra.CoreReporting.Interfaces;
using Table = Spire.Doc.Table;
using Telsatra.CoreReporting;

namespace Telsatra.CoreSpirePdfReporting
{
    public class Report : IReport
    {
        /// <summary>
        /// Created by InitNewFile and null until then, so every Add and Create method depends on
        /// that call having run.
        /// </summary>
        internal Document _spDocument;
        internal Section _spSection;
        /// <summary>
        /// Set by InitNewFile; Close reads its ending to decide what to write.
        /// </summary>
        private string _FilePath;
        /// <summary>
        /// Filled by AddAttachment and read only when Close writes a PDF; a DOCX output ignores it.
        /// </summary>
        internal List<SpireAttach> _attachments = new List<SpireAttach>();

        /// <summary>
        /// Uses no instance state: it loads a DOCX and saves it as PDF, turning Word bookmarks and
        /// headings into PDF bookmarks.
        /// </summary>
        public void ConvertDocx(string sourceFile, string targetFile)
        {
            Document doc = new Document();
            doc.LoadFromFile(sourceFile, Spire.Doc.FileFormat.Docx);
            ToPdfParameterList toPdfParameter = new ToPdfParameterList();
            toPdfParameter.CreateWordBookmarks = true;
            toPdfParameter.CreateWordBookmarksUsingHeadings = true;

            doc.SaveToFile(targetFile, toPdfParameter);
        }

        /// <summary>
        /// Registers keys for both Spire libraries, then replaces the document and section with new
        /// empty ones; queued attachments from earlier calls are kept.
        /// </summary>
        public void InitNewFile(string filePath, bool useTemplate = true)
        {
            Spire.Doc.License.LicenseProvider.SetLicenseKey("SPIRE-LICENSE-KEY-PLACEHOLDER");
            Spire.Pdf.License.LicenseProvider.SetLicenseKey("SPIRE-LICENSE-KEY-PLACEHOLDER");

            _FilePath = filePath;

            _spDocument = new Document();
            _spSection = _spDocument.AddSection();
        }

        /// <summary>
        /// Endings are checked in order: docx, then docxpdf, then pdf. The docxpdf test must come
        /// before the pdf test because such a path also ends in pdf. A path with none of these
        /// endings saves nothing.
        /// </summary>
        public void Close(bool protect = false, string password = "Password")
        {
            if (_FilePath.EndsWith("docx", StringComparison.OrdinalIgnoreCase))
            {
                _spDocument.SaveToFile(_FilePath, Spire.Doc.FileFormat.Docx2013);
            }
            else if (_FilePath.EndsWith("docxpdf", StringComparison.OrdinalIgnoreCase))
            {
                // For "report.docxpdf" this writes "report.docxpdf.docx", reloads it, saves
                // "report.docxpdf.pdf" with fields updated, then deletes the intermediate DOCX.
                _spDocument.SaveToFile(_FilePath + ".docx", Spire.Doc.FileFormat.Docx2013);

                Document writer = new Document();
                writer.LoadFromFile(_FilePath + ".docx");

                var saveOptionsfinal = new ToPdfParameterList();
                saveOptionsfinal.CreateWordBookmarks = true;
                saveOptionsfinal.CreateWordBookmarksUsingHeadings = true;
                saveOptionsfinal.UpdateFields = true;

                writer.SaveToFile(_FilePath + ".pdf", saveOptionsfinal);

                File.Delete(_FilePath + ".docx");

                // Attachments are applied to the PDF already on disk, so this has to follow the
                // save.
                if (_attachments.Count > 0)
                {
                    DoSpireAttachments(_FilePath + ".pdf");
                }
            }
            else if (_FilePath.EndsWith("pdf", StringComparison.OrdinalIgnoreCase))
            {
                var saveOptionsfinal = new ToPdfParameterList();
                saveOptionsfinal.CreateWordBookmarks = true;
                saveOptionsfinal.CreateWordBookmarksUsingHeadings = true;
                saveOptionsfinal.UpdateFields = true;
                saveOptionsfinal.UsePSCoversion = true;

                _spDocument.SaveToFile(_FilePath, saveOptionsfinal);

                if (_attachments.Count > 0)
                {
                    DoSpireAttachments(_FilePath);
                }

            }
        }

        /// <summary>
        /// Appends to the body of the single section and wraps the result with a back reference to
        /// this report.
        /// </summary>
        public IParagraph AddParagraph()
        {
            return new Paragraph(_spSection.AddParagraph(), this);
        }

        public IParagraph AddParagraph(string textData, IFormatInfo formatInfo = null)
        {
            var para = AddParagraph();
            para.AddRun(textData, formatInfo);
            return para;
        }

        public IFormatInfo CreateFormatInfo()
        {
            return new FormatInfo();
        }

        public IFormatInfo CreateFormatInfo(string name, float size, bool bold, System.Drawing.Color color, HighlightColorValues highlightColor)
        {
            return new FormatInfo()
            {
                Name = name,
                Size = size,
                Bold = bold,
                Color = color,
                HighlightColor = highlightColor
            };
        }

        /// <summary>
        /// Registers a named paragraph style built from the format info; paragraphs pick it up
        /// later by name, for example through AddParagraphWithStyle.
        /// </summary>
        public void FormatAsStyle(string name, IFormatInfo formatInfo)
        {
            var paraStyle = new ParagraphStyle(_spDocument);
            paraStyle.Name = name;
            paraStyle.CharacterFormat.FontName = formatInfo.Name;
            paraStyle.CharacterFormat.Bold = formatInfo.Bold;
            paraStyle.CharacterFormat.TextColor = formatInfo.Color;
            paraStyle.CharacterFormat.HighlightColor = ColorHelper.GetColor(formatInfo.HighlightColor);
            paraStyle.CharacterFormat.FontSize = formatInfo.Size;
            _spDocument.Styles.Add(paraStyle);
        }

        public ITable CreateTable(int rowCount, int colCount, bool fixedLayout)
        {
            return new Table(this, rowCount, colCount, fixedLayout, 6.5f);
        }

        /// <summary>
        /// Appends after existing body content. The ITable must be this library's Table, or the
        /// cast throws.
        /// </summary>
        public void AddBodyTable(ITable tbl)
        {
            _spSection.Tables.Add(((Table)tbl)._spTable);
        }

        /// <summary>
        /// Uses a new empty body paragraph just to hold the break.
        /// </summary>
        public void AddPageBreak()
        {
            ((Paragraph)this.AddParagraph())._spParagraph.AppendBreak(BreakType.PageBreak);

        }

        public void AddFooterImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(filePath);
            if (maxWidth > 0 && picture.Width > maxWidth)
            {
                var newWidth = maxWidth * 72;   // convert inches --> points
                if (picture.Width > newWidth)  // only resize if required
                {
                    var scale = (newWidth / picture.Width) * 100;
                    picture.SetScale((float)scale);
                }
            }
        }

        /// <summary>
        /// The stream is copied into memory from its current position so Spire gets a byte array;
        /// the stream is not disposed here and stays the caller's.
        /// </summary>
        public void AddFooterImage(IParagraph para, string filePath, System.IO.Stream fileStream, double maxWidth = 0.0D, bool force = false)
        {
            byte[] bytes;
            using (var mStream = new MemoryStream())
            {
                fileStream.CopyTo(mStream);
                bytes = mStream.ToArray();
            }

            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(bytes);
            var newWidth = maxWidth * 72;   // convert inches --> points
            if (maxWidth > 0 && picture.Width > newWidth)
                picture.SetScale((float)((newWidth / picture.Width) * 100));
        }

        /// <summary>
        /// Each call adds another paragraph to the section footer.
        /// </summary>
        public IParagraph AddFooterParagraph()
        {
            return new Paragraph(_spSection.HeadersFooters.Footer.AddParagraph(), this);
        }

        /// <summary>
        /// Places the Spire table after any existing footer content.
        /// </summary>
        public void AddFooterTable(ITable table)
        {
            _spSection.HeadersFooters.Footer.ChildObjects.Add(((Table)table)._spTable);
        }

        /// <summary>
        /// maxWidth is in inches and converted to points at 72 per inch, and only wider pictures
        /// are shrunk. Example: maxWidth 2 gives 144 points, so a 288-point-wide picture gets scale
        /// (144 / 288) * 100 = 50.
        /// </summary>
        public void AddHeaderImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(filePath);
            var newWidth = maxWidth * 72;   // convert inches --> points
            if (maxWidth > 0 && picture.Width > newWidth) // only resize if required
            {
                var scale = (newWidth / picture.Width) * 100;
                picture.SetScale((float)scale);
            }
        }

        /// <summary>
        /// Same as the file overload, but the picture bytes come from the stream, which is read
        /// from its current position to its end.
        /// </summary>
        public void AddHeaderImage(IParagraph para, string filePath, System.IO.Stream fileStream, double maxWidth = 0, bool force = false)
        {
            byte[] bytes;
            var newWidth = maxWidth * 72;   // convert inches --> points
            using (var mStream = new MemoryStream())
            {
                fileStream.CopyTo(mStream);
                bytes = mStream.ToArray();
            }

            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(bytes);
            if (maxWidth > 0 && picture.Width > newWidth) // only resize if required
            {
                var scale = (newWidth / picture.Width) * 100;
                picture.SetScale((float)scale);
            }
        }

        public IParagraph AddHeaderParagraph()
        {
            return new Paragraph(_spSection.HeadersFooters.Header.AddParagraph(), this);
        }

        public void AddHeaderTable(ITable table)
        {
            // Places the Spire table after any existing header content.
            _spSection.HeadersFooters.Header.ChildObjects.Add(((Table)table)._spTable);
        }

        public void AddMainDocumentImage(IParagraph para, string filePath, double maxWidth = 0, bool force = false)
        {
            var newWidth = maxWidth * 72;   // convert inches --> points
            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(filePath);

            if (maxWidth > 0 && picture.Width > newWidth)  // only resize if required
            {
                var scale = (newWidth / picture.Width) * 100;
                picture.SetScale((float)scale);
            }
        }

        public void AddMainDocumentImage(IParagraph para, string fileName, System.IO.Stream fileStream, double maxWidth = 0.0, bool force = false)
        {
            byte[] bytes;
            var newWidth = maxWidth * 72;   // convert inches --> points
            using (var mStream = new MemoryStream())
            {
                fileStream.CopyTo(mStream);
                bytes = mStream.ToArray();
            }

            DocPicture picture = ((Paragraph)para)._spParagraph.AppendPicture(bytes);
            if (maxWidth > 0 && picture.Width > newWidth)
            {
                var scale = (newWidth / picture.Width) * 100;
                picture.SetScale((float)scale);
            }
        }

        /// <summary>
        /// In the text, the attachment is marked only by a bookmark named after its key. The file
        /// is embedded only when Close writes a PDF, and RealFileName is read at that point, so the
        /// file must still exist then.
        /// </summary>
        public void AddAttachment(IParagraph para, string realFileName, string displayFileName, bool ForceAsFileOnly = false)
        {
            SpireAttach newAttach = new SpireAttach();
            newAttach.RealFileName = realFileName;
            newAttach.DisplayFileName = displayFileName;
            newAttach.Stream = null;

            para.AddBookmark(newAttach.Key ?? "");
            _attachments.Add(newAttach);
        }

        /// <summary>
        /// Reopens the saved PDF, turns matching bookmarks into attachments and overwrites the same
        /// file.
        /// </summary>
        private void DoSpireAttachments(string pdfFile)
        {
            Spire.Doc.License.LicenseProvider.SetLicenseKey("SPIRE-LICENSE-KEY-PLACEHOLDER");
            Spire.Pdf.License.LicenseProvider.SetLicenseKey("SPIRE-LICENSE-KEY-PLACEHOLDER");

            PdfDocument spirePdfDoc = new PdfDocument();
            spirePdfDoc.LoadFromFile(pdfFile);

            DoSpireAttachmentsAttach(spirePdfDoc.Bookmarks);

            spirePdfDoc.SaveToFile(pdfFile);
        }

        /// <summary>
        /// Walks from last to first so RemoveAt does not shift entries that have not been visited
        /// yet. A bookmark with no matching attachment is searched recursively for matches among
        /// its children.
        /// </summary>
        private void DoSpireAttachmentsAttach(Spire.Pdf.Bookmarks.PdfBookmarkCollection spireBkmarks)
        {
            for (var loop = spireBkmarks.Count - 1; loop >= 0; loop--)
            {
                var spireBkMark = spireBkmarks[loop];
                // Matches the bookmark title against attachment keys; if several attachments share
                // a key, the first one is used.
                var attach = _attachments.FirstOrDefault(o => o.Key.Equals(spireBkMark.Title));
                if (attach == null)
                {
                    if (spireBkMark.Count > 0)
                    {
                        DoSpireAttachmentsAttach(spireBkMark);
                    }

                    continue;
                }

                var spireDest = spireBkMark.Destination;
                var spirePage = spireDest.Page;
                var spireLoc = spireDest.Location;
                // The icon is a fixed 10 by 10 square anchored at the bookmark's destination point
                // on that page.
                RectangleF rec = new RectangleF(spireLoc.X, spireLoc.Y, 10, 10);

                Spire.Pdf.Annotations.PdfAttachmentAnnotation attachment = null;
                // Stream attachments are embedded under the display name; file attachments are
                // embedded from RealFileName.
                if (attach.Stream != null)
                {
                    attachment = new Spire.Pdf.Annotations.PdfAttachmentAnnotation(rec, attach.DisplayFileName, attach.Stream);
                }
                else
                    attachment = new Spire.Pdf.Annotations.PdfAttachmentAnnotation(rec, attach.RealFileName);

                attachment.Color = new Spire.Pdf.Graphics.PdfRGBColor(Color.DarkBlue);
                attachment.Flags = Spire.Pdf.Annotations.PdfAnnotationFlags.ReadOnly;
                attachment.Icon = Spire.Pdf.Annotations.PdfAttachmentIcon.Tag;
                attachment.Text = attach.DisplayFileName;

                spirePage.Annotations.Add(attachment);
                // Marks the entry as processed; the queue itself is not cleared.
                attach.Attached = true;

                // The bookmark is removed so only the attachment icon remains at that spot.
                spireBkmarks.RemoveAt(loop);
            }
        }

        /// <summary>
        /// Only the stream reference is stored and it is read during Close, so it must stay open
        /// and readable until then.
        /// </summary>
        public void AddAttachment(IParagraph para, Stream fileStream, string displayFileName, bool ForceAsFileOnly = false)
        {
            SpireAttach newAttach = new SpireAttach();
            newAttach.DisplayFileName = displayFileName;
            newAttach.Stream = fileStream;

            para.AddBookmark(newAttach.Key ?? "");
            _attachments.Add(newAttach);
        }

        /// <summary>
        /// Finds the paragraph by reference in its section's paragraph collection and inserts a new
        /// empty paragraph right after it. If it is not found there, the method falls back to
        /// appending at the end of the body.
        /// </summary>
        public IParagraph AddParagraphAfter(IParagraph para)
        {
            Spire.Doc.Documents.Paragraph currentPara = ((Paragraph)para)._spParagraph;
            ParagraphCollection paraCollection = currentPara.ParentSection.Paragraphs;
            for (int i = 0; i < paraCollection.Count; i++)
            {
                if (paraCollection[i] == currentPara)
                {
                    Spire.Doc.Documents.Paragraph paraNext = new Spire.Doc.Documents.Paragraph(_spDocument);
                    paraCollection.Insert(i + 1, paraNext);
                    return new Paragraph(paraNext, this);
                }
            }
            return AddParagraph();
        }

        /// <summary>
        /// The style is set before any text is added; an empty style name is passed on unchanged.
        /// </summary>
        public IParagraph AddParagraphWithStyle(string textData, string styleName = "")
        {
            var para = AddParagraph();
            para.SetStyle(styleName);
            para.AddRun(textData);
            return para;
        }

        public ITable CreateTable(int rowCount, int colCount, bool fixedLayout, List<float> colWidths)
        {
            return new Table(this, rowCount, colCount, fixedLayout, colWidths);
        }

        /// <summary>
        /// Footer paragraphs and tables are created on demand by the footer methods, so no setup is
        /// needed here.
        /// </summary>
        public void InitializeFooter()
        {
            //nothing to do
        }

        /// <summary>
        /// Each call adds another header paragraph and returns it for further content, whether or
        /// not the draft text is added.
        /// </summary>
        public IParagraph InitializeHeader(bool addDraftWatermark = false, bool addDraftHeader = false)
        {
            //add page header
            Paragraph pHeader = new Paragraph(_spSection.HeadersFooters.Header.AddParagraph(), this);

            if (addDraftHeader)
            {
                pHeader.AddRun("-- Draft --                    -- Draft --                    -- Draft --");
                pHeader.ParaJustification(enumJustificationValues.Center);

            }

            if (addDraftWatermark)
                AddDraftWatermark(_spSection);

            return pHeader;
        }

        /// <summary>
        /// The watermark is assigned to the whole document that owns the section, replacing any
        /// earlier watermark.
        /// </summary>
        private void AddDraftWatermark(Section section)
        {

            //Insert text to WordArt style Watermark
            TextWatermark text = new TextWatermark();
            text.Text = "DRAFT";                     //Set text
            text.FontSize = 75;                     //Set text size
            text.Color = System.Drawing.Color.Blue; //Set text color
            text.Layout = WatermarkLayout.Diagonal;    //Set text layout
            section.Document.Watermark = text;      //Apply the watermark

        }

        /// <summary>
        /// Decides by extension only, upper-cased so case does not matter; for example "logo.Png"
        /// gives PNG and returns true. The file contents are not read.
        /// </summary>
        public bool IsImageEmbeddable(string filePath)
        {
            var ext = filePath.GetTextAfterLast(".").ToUpper();
            if (ext == "BMP" || ext == "GIF" || ext == "PNG" || ext == "TIFF" || ext == "JPG" || ext == "JPEG")
                return true;
            else
                return false;
        }
    }

    /// <summary>
    /// Wraps one Spire text range. AddText, AddTab and SetBold return this same run, while breaks
    /// and fields return a new run from the parent paragraph so that later text lands after them.
    /// </summary>
    internal class Run : Telsatra.CoreReporting.Interfaces.IRun
    {
        internal readonly Paragraph _paragraph;
        internal readonly Spire.Doc.Fields.TextRange _spTextRange;

        public Run(Spire.Doc.Fields.TextRange spireTextRange, Paragraph paragraph)
        {
            _spTextRange = spireTextRange;
            _paragraph = paragraph;
        }

        /// <summary>
        /// The format is applied to the whole range, so it also restyles text added earlier to this
        /// run; new text is appended and never replaces existing text.
        /// </summary>
        public IRun AddText(string textData, IFormatInfo formatInfo = null)
        {
            if (formatInfo != null)
            {
                Helpers.SetFormatInfo(_spTextRange, formatInfo);
            }
            _spTextRange.Text = _spTextRange.Text + textData;
            return this;
        }

        public IRun AddBreak()
        {
            return _paragraph.AddBreak();
        }

        /// <summary>
        /// The break goes on the paragraph after this run, and the new run that is returned
        /// receives the following text.
        /// </summary>
        public IRun AddPageBreak()
        {
            _paragraph._spParagraph.AppendBreak(BreakType.PageBreak);
            return _paragraph.AddRun();
        }

        /// <summary>
        /// The instruction is matched case-insensitively; anything other than PAGE or NUMPAGES adds
        /// no field but still returns a new run.
        /// </summary>
        public IRun AddSimpleField(string instruction)
        {
            switch (instruction.ToUpper())
            {
                case "PAGE":
                    _paragraph._spParagraph.AppendField("page number", Spire.Doc.FieldType.FieldPage);
                    break;
                case "NUMPAGES":
                    _paragraph._spParagraph.AppendField("num pages", Spire.Doc.FieldType.FieldNumPages);
                    break;
            }
            return _paragraph.AddRun();
        }

        public IRun AddTab()
        {
            // The tab is appended to the existing text, keeping the range's current formatting.
            _spTextRange.Text = _spTextRange.Text + "\t";
            return this;
        }

        public IRun SetBold()
        {
            _spTextRange.CharacterFormat.Bold = true;
            return this;
        }

        /// <summary>
        /// Applies the named style to this run's whole text range.
        /// </summary>
        public void SetStyle(string styleName)
        {
            _spTextRange.ApplyStyle(styleName);
        }
    }
}

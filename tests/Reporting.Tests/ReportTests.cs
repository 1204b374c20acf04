using System;
using System.Drawing;
using System.IO;
using System.Linq;
using DocumentFormat.OpenXml.Packaging;
using Telsatra.CoreReporting.Interfaces;
using Telsatra.CoreSpirePdfReporting;
using UglyToad.PdfPig;
using UglyToad.PdfPig.Annotations;
using UglyToad.PdfPig.Content;
using UglyToad.PdfPig.Outline;
using Xunit;
using W = DocumentFormat.OpenXml.Wordprocessing;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Reporting.Tests
{
    public class ReportTests : IDisposable
    {
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "reporting-" + Guid.NewGuid().ToString("N"));

        public void Dispose() { if (Directory.Exists(_dir)) Directory.Delete(_dir, true); }

        /// <summary>Writes what a report consequence writes: a header, a footer with the page number, a heading,
        /// a paragraph with runs and tab stops, a table with a shaded row and a merged cell, a memo in HTML,
        /// an image and an attachment.</summary>
        private void Write(IReport report, string file)
        {
            Directory.CreateDirectory(_dir);
            string image = Path.Combine(_dir, "chart.png"), attachment = Path.Combine(_dir, "notes.txt");
            using (Bitmap bmp = new Bitmap(120, 60))
            using (Graphics g = Graphics.FromImage(bmp)) { g.Clear(Color.SteelBlue); bmp.Save(image); }
            File.WriteAllText(attachment, "attached notes");

            report.InitNewFile(file, true);
            report.InitializeHeader().AddRun("Requirement Report");
            report.InitializeFooter();
            report.AddFooterParagraph().AddRun("Page ").AddSimpleField("PAGE");
            report.AddParagraphWithStyle("REQ-1 : Login", "Heading1");
            IParagraph para = report.AddParagraph();
            para.AddTabStop(3.25f, enumTabStopValues.Center);
            para.AddTabStop(6.5f, enumTabStopValues.Right);
            para.AddRun("Status:", report.CreateFormatInfo("Arial", 11, true, Color.Black, HighlightColorValues.Yellow));
            para.AddRun(" Approved").AddTab().AddText("Owner").AddTab().AddText("v2");
            ITable table = report.CreateTable(2, 2, true);
            table.GetRow(0).Shading("D9D9D9");
            table.GetCell(0, 0).SetText("Field");
            table.GetCell(0, 1).SetText("Value");
            table.GetRow(1).CellColSpan(0, 2);
            table.GetCell(1, 0).SetText("Merged cell");
            report.AddBodyTable(table);
            report.AddParagraph("Description:").AppendHtml(report, "<div>Memo <b>bold</b><br/>next line</div><ul><li>first item</li></ul>");
            report.AddMainDocumentImage(report.AddParagraph(), image, 2);
            report.AddAttachment(report.AddParagraph("Attachment:"), attachment, "notes.txt");
            report.Close();
        }

        [Fact]
        public void WordReportWritesDocx()
        {
            string file = Path.Combine(_dir, "report.docx");
            Write(Telsatra.OpenXmlReporting.WordReportFactory.CreateWordReport(), file);

            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
            {
                MainDocumentPart main = doc.MainDocumentPart;
                W.Body body = main.Document.Body;
                Assert.Contains(body.Elements<W.Paragraph>(), p => p.ParagraphProperties?.ParagraphStyleId?.Val == "Heading1" && p.InnerText == "REQ-1 : Login");
                W.Paragraph para = body.Elements<W.Paragraph>().Single(p => p.InnerText.StartsWith("Status:"));
                Assert.Equal(new[] { W.TabStopValues.Center, W.TabStopValues.Right }, para.ParagraphProperties.Tabs.Elements<W.TabStop>().Select(t => t.Val.Value).ToArray());
                Assert.Equal(2, para.Descendants<W.TabChar>().Count());
                Assert.Equal(W.HighlightColorValues.Yellow, para.Descendants<W.Highlight>().First().Val.Value);
                W.TableRow[] rows = body.Descendants<W.TableRow>().ToArray();
                Assert.All(rows[0].Elements<W.TableCell>(), c => Assert.Equal("D9D9D9", c.TableCellProperties.Shading.Fill.Value));
                Assert.Equal(2, rows[1].Elements<W.TableCell>().Single().TableCellProperties.GridSpan.Val.Value);
                Assert.Equal("Merged cell", rows[1].InnerText);
                Assert.Equal("Requirement Report", main.HeaderParts.Single().Header.InnerText);
                Assert.Equal(" PAGE ", main.FooterParts.Single().Footer.Descendants<W.FieldCode>().Single().Text);
                Assert.IsType<W.SectionProperties>(body.LastChild);   // after the content, so the header and footer apply
                Assert.Contains(body.Descendants<W.Run>(), r => r.RunProperties?.Bold != null && r.InnerText == "bold");
                Assert.Contains(body.Descendants<W.Paragraph>(), p => p.InnerText == "\u2022 first item");
                Assert.Equal(2, main.ImageParts.Count());   // the picture and the attachment's icon
                Assert.Single(main.EmbeddedObjectParts);
            }
        }

        [Fact]
        public void AStyleSetOnARunWithTextJoinsItsPropertiesAheadOfTheText()
        {
            string file = Path.Combine(_dir, "styled.docx");
            Directory.CreateDirectory(_dir);
            IReport report = Telsatra.OpenXmlReporting.WordReportFactory.CreateWordReport();
            report.InitNewFile(file, true);
            report.AddParagraph().AddRun("Owner").SetBold().SetStyle("Strong");
            report.Close();

            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
            {
                W.Run run = doc.MainDocumentPart.Document.Body.Descendants<W.Run>().Single(r => r.InnerText == "Owner");
                W.RunProperties props = Assert.IsType<W.RunProperties>(run.FirstChild);   // the schema puts rPr first, once
                Assert.Single(run.Elements<W.RunProperties>());
                Assert.Equal("Strong", props.RunStyle.Val.Value);
                Assert.NotNull(props.Bold);
            }
        }

        [Fact]
        public void EveryReportEnumMemberNamesAnOpenXmlValue()
        {
            // The Word writer converts the report enums to the OpenXml ones by member name.
            void Parses(Type from, Type to) { foreach (string name in Enum.GetNames(from)) Enum.Parse(to, name); }
            Parses(typeof(HighlightColorValues), typeof(W.HighlightColorValues));
            Parses(typeof(enumJustificationValues), typeof(W.JustificationValues));
            Parses(typeof(enumTabStopValues), typeof(W.TabStopValues));
            Parses(typeof(enumTableVerticalAlignmentValues), typeof(W.TableVerticalAlignmentValues));
            Parses(typeof(BorderType), typeof(W.BorderValues));
        }

        [Theory]
        [InlineData("report.pdf", "report.pdf")]
        [InlineData("report.docxpdf", "report.docxpdf.pdf")]
        public void SpireReportWritesPdf(string name, string written)
        {
            Write(SpireReportingFactory.CreateReport(), Path.Combine(_dir, name));

            using (PdfDocument pdf = PdfDocument.Open(Path.Combine(_dir, written)))
            {
                Page page = pdf.GetPage(1);
                string text = string.Join(" ", page.GetWords().Select(w => w.Text));
                foreach (string expected in new[] { "Requirement Report", "REQ-1 : Login", "Status: Approved Owner v2", "Field Value", "Merged cell", "Memo bold next line", "first item", "Attachment:", "Page 1" })
                    Assert.Contains(expected, text);
                Assert.Single(page.GetImages());
                Annotation attachment = page.ExperimentalAccess.GetAnnotations().Single(a => a.Type == AnnotationType.FileAttachment);
                Assert.Equal("notes.txt", attachment.Content);
                Assert.True(pdf.TryGetBookmarks(out Bookmarks bookmarks));
                Assert.Equal("REQ-1 : Login", bookmarks.Roots.Single().Title);   // the attachment's marker bookmark is gone
            }
        }

        [Fact]
        public void SpireReportWritesDocx()
        {
            string file = Path.Combine(_dir, "report.docx");
            Write(SpireReportingFactory.CreateReport(), file);

            using (WordprocessingDocument doc = WordprocessingDocument.Open(file, false))
            {
                MainDocumentPart main = doc.MainDocumentPart;
                W.Body body = main.Document.Body;
                Assert.Contains(body.Elements<W.Paragraph>(), p => p.ParagraphProperties?.ParagraphStyleId?.Val == "Heading1" && p.InnerText == "REQ-1 : Login");
                W.Paragraph para = body.Elements<W.Paragraph>().Single(p => p.InnerText.StartsWith("Status:"));
                Assert.Equal(new[] { 4680, 9360 }, para.ParagraphProperties.Tabs.Elements<W.TabStop>().Select(t => t.Position.Value).ToArray());
                Assert.Equal(W.HighlightColorValues.Yellow, para.Descendants<W.Highlight>().Single().Val.Value);
                W.TableRow[] rows = body.Descendants<W.TableRow>().ToArray();
                Assert.All(rows[0].Elements<W.TableCell>(), c => Assert.Equal("D9D9D9", c.TableCellProperties.Shading.Fill.Value));
                Assert.Equal("9360", rows[1].Elements<W.TableCell>().Single().TableCellProperties.TableCellWidth.Width.Value);
                Assert.Equal("Requirement Report", main.HeaderParts.Single().Header.InnerText.Trim());
                Assert.Equal(" PAGE ", main.FooterParts.Single().Footer.Descendants<W.SimpleField>().Single().Instruction.Value);
                Assert.Single(main.ImageParts);
                Assert.Single(body.Descendants<W.BookmarkStart>());   // the attachment's place, used when writing a PDF
            }
        }
    }
}

using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin;
using BravoTia.AgiliProve.ExcelAddin.Helpers;
using Telsatra.AgiliProve.ALM.API.Models.ExcelAddin;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

namespace ExcelAddin.Tests
{
    public class CollectorTests
    {
        private readonly Excel.Application excel = new Excel.Application();
        private readonly Label info = Driver.OnUiThread(() => new Label());

        [Fact]
        public void ARowWithTestFieldsStartsATestAndEveryRowMayAddAStep()
        {
            var sheet = Sheets.Make(excel, "Tests",
                new[] { "Test Name", "S:Step Name", "S:Expected Result", "C:Name" },
                new string[0],
                new[] { "Login", "Open", "Page shows", "Log in" },
                new[] { null, "Sign in", "Home shows" },
                new[] { "Logout" });

            var data = InfoCollector.CollectTestInfo(Sheets.Window(excel, null, sheet), SelectionType.Sheet, 1, true, info);

            Assert.Equal(new[] { 3, 5 }, data.Items.Select(i => i.ExcelRow));
            Assert.Equal(new[] { "Open", "Sign in" }, data.Items[0].SubEntities.Select(s => s.Fields["Step Name"]));
            Assert.Equal("Log in", data.Items[0].CoverageFields["Name"]);
            Assert.Empty(data.Items[1].SubEntities);
        }

        [Fact]
        public void ASelectedSheetWithOnlyTheLabelRowIsSkipped()
        {
            var tests = Sheets.Make(excel, "Tests", new[] { "Test Name" }, new[] { "Login" });
            var reqs = Sheets.Make(excel, "Reqs", new[] { "Name" }, new[] { "A" });

            var collect = Task.Run(() => new[]
            {
                InfoCollector.CollectTestInfo(Sheets.Window(excel, null, tests, Sheets.Make(excel, "More", new[] { "Test Name" })), SelectionType.Sheet, 1, true, info),
                InfoCollector.CollectReqInfo(Sheets.Window(excel, null, reqs, Sheets.Make(excel, "More", new[] { "Name" })), SelectionType.Sheet, 1, true, info),
            });

            Assert.True(collect.Wait(30000), "The collection never ended");
            Assert.All(collect.Result, data => Assert.Equal(new[] { 2 }, data.Items.Select(i => i.ExcelRow)));
        }

        [Fact]
        public void RequirementRowsOfARangeKeepTheirTextLinksAndAttachments()
        {
            var file = Path.Combine(Path.GetTempPath(), "excel-addin-collect.txt");
            File.WriteAllText(file, "x");
            var sheet = Sheets.Make(excel, "Reqs",
                new[] { "Name", "Description", "TRC:Name", "Attachment" },
                new[] { "A", "line1\nline2", null, file },
                new string[0],
                new[] { "B", "b", "A", file });
            var window = Sheets.Window(excel, sheet.Range[sheet.Cells[2, 1], sheet.Cells[4, 4]], sheet);

            var data = InfoCollector.CollectReqInfo(window, SelectionType.Selection, 1, true, info);

            Assert.Equal(new[] { 2, 4 }, data.Items.Select(i => i.ExcelRow));
            Assert.Equal("<html><body>line1<br/>line2</body></html>", data.Items[0].Fields["Description"]);
            Assert.Equal("A", data.Items[1].TRCFields["Name"]);
            Assert.Equal("excel-addin-collect.txt", data.Attachments.Single().FileName);
            Assert.Equal(new[] { file }, data.Items[1].AttachmentFiles);

            sheet.Set(4, 4, file + ".missing");
            Assert.Throws<InvalidAttachmentException>(() => InfoCollector.CollectReqInfo(window, SelectionType.Selection, 1, true, info));
        }

        [Fact]
        public void ADuplicateLabelOrSheetsWithOtherLabelsAreRejected()
        {
            var duplicate = Sheets.Make(excel, "Dup", new[] { "Name", "Name*" }, new[] { "A", "B" });
            Assert.Throws<DuplicateFieldException>(() => InfoCollector.CollectReqInfo(Sheets.Window(excel, null, duplicate), SelectionType.Sheet, 1, true, info));

            var first = Sheets.Make(excel, "One", new[] { "Name", "Description" }, new[] { "A", "a" });
            var second = Sheets.Make(excel, "Two", new[] { "Name", "Priority" }, new[] { "B", "b" });
            var ex = Assert.Throws<SheetLabelFieldException>(() => InfoCollector.CollectReqInfo(Sheets.Window(excel, null, first, second), SelectionType.Sheet, 1, true, info));
            Assert.Contains("Expected [2]:[Description]", ex.Message);
        }

        [Fact]
        public void RichTextBecomesHtmlWithItsColoursAndStyles()
        {
            var sheet = Sheets.Make(excel, "Reqs", new[] { "Name", "Description*" }, new[] { "A" });
            sheet.Set(2, 2, ("a <b>", new Excel.Font()), ("red", new Excel.Font { Color = 255, Bold = true }), ("\nnext", new Excel.Font { Italic = true, Underline = 2 }));

            var data = InfoCollector.CollectReqInfo(Sheets.Window(excel, null, sheet), SelectionType.Sheet, 1, true, info);

            Assert.Equal("<html><body>\n"
                + "<div align=\"left\" style=\"min-height: 9pt; \"><font face=\"Arial\"><span dir=\"ltr\" style=\"font-size:8pt\">a&nbsp;&lt;b&gt;</span></font>"
                + "<font face=\"Arial\" color=\"#FF0000\"><span dir=\"ltr\" style=\"font-size:8pt\"><b>red</b></span></font></div>\n"
                + "<div align=\"left\" style=\"min-height: 9pt; \"><font face=\"Arial\"><span dir=\"ltr\" style=\"font-size:8pt\"><i><u>\nnext</u></i></span></font></div>\n"
                + "</body></html>\n", data.Items[0].Fields["Description"], ignoreLineEndingDifferences: true);
        }
    }
}

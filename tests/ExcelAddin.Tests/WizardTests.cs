using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using BravoTia.AgiliProve.ExcelAddin;
using BravoTia.AgiliProve.ExcelAddin.UI;
using Microsoft.Office.Tools.Excel;
using Xunit;
using Excel = Microsoft.Office.Interop.Excel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ExcelAddin.Tests
{
    public class WizardTests
    {
        [Fact]
        public void ImportDataOnTheRibbonImportsTheSheetWithItsAttachment()
        {
            var project = Server.Fresh();
            var attachment = Path.Combine(Path.GetTempPath(), "excel-addin-spec.txt");
            File.WriteAllText(attachment, "spec");
            var excel = new Excel.Application();
            var sheet = Sheets.Make(excel, "Reqs",
                new[] { "Name", "Description*", "Priority", "Attachment" },
                new[] { "Log in", null, "3-high", attachment },
                new[] { "Import", "Rows become requirements", "1-Low" });
            sheet.Set(2, 2, ("must ", new Excel.Font()), ("sign in", new Excel.Font { Bold = true }));
            var window = Sheets.Window(excel, null, sheet);
            var ribbon = new ThisAddIn(new ApplicationFactory(), excel).CreateRibbonObjects().Single();
            ribbon.PerformLoad();
            List<string> analysed = null, imported = null;
            string copied = null;

            Driver.Run(() => ribbon.FindButton("Import Data").PerformClick(window), Driver.SignIn().Concat(new (string, Action<Form>)[]
            {
                Driver.ImportRequirements(false),
                ("ucAnalyzeResults", w => { analysed = Driver.Rows(w); Driver.Click(w, "btnNext"); }),
                ("ucProcessResults", w => { imported = Driver.Rows(w); Driver.Click(w, "btnCopy"); copied = Clipboard.GetText(); Driver.Click(w, "btnCancel"); }),
            }).ToArray());

            Assert.Equal(new[] { "[Reqs] 2 |Will attempt to insert Requirement", "[Reqs] 2 |Priority <3-high> taken as <3-High>", "[Reqs] 3 |Will attempt to insert Requirement" }, analysed);
            Assert.Equal(new[] { "[Reqs] 2 |Inserted Requirement [ 1 ]", "[Reqs] 2 |Attachment <excel-addin-spec.txt> added", "[Reqs] 3 |Inserted Requirement [ 2 ]" }, imported);
            Assert.Contains("Reqs-3                        Inserted Requirement [ 2 ]", copied);
            var login = project.Requirements[0];
            Assert.Equal("3-High", login.Fields["Priority"]);
            Assert.Contains("<b>sign&nbsp;in</b>", login.Fields["Description"]);
            Assert.Equal("spec", Encoding.UTF8.GetString(login.Attachments["excel-addin-spec.txt"]));
        }

        [Fact]
        public void RowsAlreadyImportedAreAnalysedAsUpdatesOrSkips()
        {
            Server.Fresh();
            var excel = new Excel.Application();
            var sheet = Sheets.Make(excel, "Reqs", new[] { "Name", "Description" }, new[] { "A", "one" }, new[] { "B", "two" }, new[] { "C", "three" });
            var window = Sheets.Window(excel, null, sheet);
            Driver.Run(() => new DlgImportWizard(window).Start(), Driver.SignIn().Concat(new (string, Action<Form>)[]
            {
                Driver.ImportRequirements(false),
                ("ucAnalyzeResults", w => Driver.Click(w, "btnNext")),
                ("ucProcessResults", w => Driver.Click(w, "btnCancel")),
            }).ToArray());

            sheet.Set(3, 2, "two, changed");
            excel.Selection = sheet.Range[sheet.Cells[2, 1], sheet.Cells[3, 2]];
            string server = null;
            List<string> analysed = null;
            Driver.Run(() => new DlgImportWizard(window).Start(), new (string, Action<Form>)[] { ("ucConnect", w => server = Driver.Get<TextBox>(w, "txtServer").Text) }
                .Concat(Driver.SignIn()).Concat(new (string, Action<Form>)[]
            {
                Driver.ImportRequirements(true),
                ("ucAnalyzeResults", w => analysed = Driver.Rows(w)),
            }).ToArray());

            Assert.Equal(Server.Url, server);
            Assert.Equal(new[] { "[Reqs] 2 |Will skip Requirement", "[Reqs] 3 |Will attempt to update Requirement [ 2 ]" }, analysed);
        }

        [Fact]
        public void LabelsThatTheProjectLacksAreRejectedAndTheWizardGoesBack()
        {
            Server.Fresh();
            var excel = new Excel.Application();
            var window = Sheets.Window(excel, null, Sheets.Make(excel, "Reqs", new[] { "Name", "Colour" }, new[] { "A", "red" }));

            var driver = Driver.Run(() => new DlgImportWizard(window).Start(), Driver.SignIn().Concat(new (string, Action<Form>)[]
            {
                Driver.ImportRequirements(false),
                ("ucImportType", w => { }),
            }).ToArray());

            Assert.Equal(": The column labels don't match the project's fields\n    Column 2: no field <Colour>\n", driver.Messages.Single(), ignoreLineEndingDifferences: true);
        }

        [Fact]
        public void ASheetRejectedForItsLabelsCanBeMendedAndImportedWithoutLeavingTheWizard()
        {
            Server.Fresh();
            var excel = new Excel.Application();
            var sheet = Sheets.Make(excel, "Reqs", new[] { "Name", "Name*" }, new[] { "A", "a" });
            var window = Sheets.Window(excel, null, sheet);
            List<string> analysed = null;

            var driver = Driver.Run(() => new DlgImportWizard(window).Start(), Driver.SignIn().Concat(new (string, Action<Form>)[]
            {
                Driver.ImportRequirements(false),
                ("ucImportType", w => { sheet.Set(1, 2, "Description"); Driver.Click(w, "btnNext"); }),
                ("ucAnalyzeResults", w => analysed = Driver.Rows(w)),
            }).ToArray());

            Assert.StartsWith("Error with Selected Data: ", driver.Messages.Single());
            Assert.Equal(new[] { "[Reqs] 2 |Will attempt to insert Requirement" }, analysed);
        }

        [Fact]
        public void BackFromTheImportTypeAfterTheServerForgotTheSessionReturnsToTheProjectChoice()
        {
            Server.Fresh();
            var excel = new Excel.Application();
            var window = Sheets.Window(excel, null, Sheets.Make(excel, "Reqs", new[] { "Name" }, new[] { "A" }));
            string page = null;

            Driver.Run(() => new DlgImportWizard(window).Start(), Driver.SignIn().Concat(new (string, Action<Form>)[]
            {
                ("ucImportType", w => { Server.Fresh(); Driver.Click(w, "btnBack"); page = Driver.Page(w); }),
            }).ToArray());

            Assert.Equal("ucDomainProject", page);
        }

        [Fact]
        public void ABadServerUrlKeepsTheWizardOnTheConnectPage()
        {
            var excel = new Excel.Application();
            var window = Sheets.Window(excel, null, Sheets.Make(excel, "Reqs", new[] { "Name" }));
            string page = null;

            var driver = Driver.Run(() => new DlgImportWizard(window).Start(),
                ("ucConnect", w => { Driver.Get<TextBox>(w, "txtServer").Text = "127.0.0.1:1"; Driver.Click(w, "btnNext"); page = Driver.Page(w); }));

            Assert.Equal("ucConnect", page);
            Assert.NotEmpty(driver.Messages.Single());
        }
    }
}

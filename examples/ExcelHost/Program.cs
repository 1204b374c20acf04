// The example host: does Excel's part for the add-in and no more. It holds a workbook with a sheet
// of requirements (label row, three rows, one rich-text cell, one attachment column), loads the
// add-in's ribbon and clicks "Import Data"; the import wizard then runs as a user drives it.
// Start the server stand-in first (see README).
using System;
using System.IO;
using BravoTia.AgiliProve.ExcelAddin;
using Microsoft.Office.Tools.Excel;
using Excel = Microsoft.Office.Interop.Excel;

static class Program
{
    [STAThread]
    static void Main()
    {
        System.Windows.Forms.Application.EnableVisualStyles();
        var excel = new Excel.Application();
        var sheet = new Excel.Worksheet(excel, "Requirements");
        string[] labels = { "Name", "Description*", "Priority", "Req Type", "Attachment" };
        for (int column = 1; column <= labels.Length; column++) sheet.Set(1, column, labels[column - 1]);

        var plain = new Excel.Font();
        var boldRed = new Excel.Font { Bold = true, Color = 255 };
        sheet.Set(2, 1, "Log in");
        sheet.Set(2, 2, ("The user ", plain), ("must", boldRed), (" sign in before any other page.", plain));
        sheet.Set(2, 3, "3-High");
        sheet.Set(2, 4, "Functional");
        sheet.Set(2, 5, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "login-spec.txt"));
        sheet.Set(3, 1, "Import rows");
        sheet.Set(3, 2, "Each row of the sheet becomes a requirement.");
        sheet.Set(3, 3, "2-medium");
        sheet.Set(3, 4, "Functional");
        sheet.Set(4, 1, "Show results");
        sheet.Set(4, 2, "Each row's outcome is listed.");
        sheet.Set(4, 3, "1-Low");
        sheet.Set(4, 4, "Business");

        excel.ActiveSheet = sheet;
        excel.Selection = sheet.Cells[2, 1];
        var window = new Excel.Window(excel, sheet);

        var addIn = new ThisAddIn(new ApplicationFactory(), excel);
        foreach (var ribbon in addIn.CreateRibbonObjects())
        {
            ribbon.PerformLoad();
            ribbon.FindButton("Import Data")?.PerformClick(window);
        }
    }
}

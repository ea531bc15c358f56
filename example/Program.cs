/*
 * Does Excel's part on Windows: builds a stand-in Application (stubs/Excel) with a worksheet of
 * sample values, opens the export window on it, then the import window at cell H1.
 */
using System;
using Microsoft.Office.Interop.Excel;
using RendaTro.Excel.DbfMate.UI;

namespace RendaTro.Excel.DbfMate.Example
{
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            var application = new Application();
            var sheet = new Worksheet(application, "Sheet1");
            application.ActiveSheet = sheet;
            sheet.Range["A1:E3"].Value2 = new object[,]
                {
                    { "Name", "Amount", "Born", "Active", "Notes" },
                    { "Anna", 12.5, new DateTime(1990, 5, 17), true, new string('a', 300) },
                    { "Boris", -3.0, new DateTime(1985, 1, 2), false, "short note" }
                };
            application.ActiveWorkbook.Names.Add("People", "=Sheet1!$A$1:$E$3");
            sheet.Range["A1:E3"].Select();

            var wpf = new System.Windows.Application { ShutdownMode = System.Windows.ShutdownMode.OnExplicitShutdown };
            AddInEntry.ShowExportWindow(application);
            application.ActiveCell = sheet.Range["H1"];
            AddInEntry.ShowImportWindow(application);
            wpf.Shutdown();
        }
    }
}

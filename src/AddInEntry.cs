/*
 * The add-in's start: Excel's add-in calls one method per window with its Application.
 */
using Microsoft.Office.Interop.Excel;

namespace RendaTro.Excel.DbfMate.UI
{
    public static class AddInEntry
    {
        /// <summary>
        /// Shows the export window modally and disposes it after it closes.
        /// </summary>
        public static void ShowExportWindow(Application application)
        {
            using (var window = new DataExportWindow(application))
            {
                window.ShowDialog();
            }
        }

        /// <summary>
        /// Shows the import window modally and disposes it after it closes.
        /// </summary>
        public static void ShowImportWindow(Application application)
        {
            using (var window = new DataImportWindow(application))
            {
                window.ShowDialog();
            }
        }
    }
}

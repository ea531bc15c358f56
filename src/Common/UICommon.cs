/*
 * Window helpers shared by the windows and view models: the .dbf open-file dialog, removal of the
 * minimize and maximize boxes, and the row slice used by the import preview.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Common UI routines.
    /// </summary>
    public static class UICommon
    {
        private const int GWL_STYLE = -16;
        private const int WS_MAXIMIZEBOX = 0x10000;
        private const int WS_MINIMIZEBOX = 0x20000;

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);

        /// <summary>
        /// Shows an open-file dialog for tables.
        /// </summary>
        /// <returns>The chosen path, or null when the dialog is cancelled.</returns>
        public static string OpenSourceFile()
        {
            var openFile = new OpenFileDialog
                               {
                                   DefaultExt = ".dbf",
                                   Filter = "DBF tables (.dbf)|*.dbf|All files (*.*)|*.*",
                                   CheckFileExists = true
                               };
            return openFile.ShowDialog() == true ? openFile.FileName : null;
        }

        /// <summary>
        /// SourceInitialized handler that removes the window's minimize and maximize boxes.
        /// </summary>
        public static void WindowHideMaxMinBoxes(object sender, EventArgs e)
        {
            var handle = new WindowInteropHelper((Window)sender).Handle;
            SetWindowLong(handle, GWL_STYLE, GetWindowLong(handle, GWL_STYLE) & ~WS_MAXIMIZEBOX & ~WS_MINIMIZEBOX);
        }

        /// <summary>
        /// Gets the values of one row of a two-dimensional array.
        /// </summary>
        public static IEnumerable<object> Slice(this object[,] array, int row)
        {
            return Enumerable.Range(array.GetLowerBound(1), array.GetLength(1)).Select(column => array[row, column]);
        }
    }
}

/*
 * Hosts the export dialog: it creates a DataExportPresenter from the Excel application and this
 * window, binds it as DataContext, makes Excel's window the owner, and appends a demo tag or the
 * assembly version to the title. Disposing the window disposes the presenter once.
 */
using System;
using System.Windows;
using Microsoft.Office.Interop.Excel;
using RendaTro.Excel.DbfMate.Common;
using RendaTro.Excel.DbfMate.Data;
using Application = Microsoft.Office.Interop.Excel.Application;

#pragma warning disable 1591

namespace RendaTro.Excel.DbfMate.UI
{
    public partial class DataExportWindow : IDisposable
    {
        private bool _disposed;
        public DataExportPresenter Presenter { get; private set; }

        public DataExportWindow(Application application)
        {
            // Runs before DataContext and Title are touched, since both rely on the loaded markup.
            InitializeComponent();
            Presenter = new DataExportPresenter(application, this);
            DataContext = Presenter;
            AdjustMainWindow(application);
        }

        private void AdjustMainWindow(Application application)
        {
            // set main window property
            SourceInitialized += UICommon.WindowHideMaxMinBoxes;
            // set excel instance as the owner of the current Window
            var window = GetWindow(this);
            if (window != null)
            {
                // application.Hwnd is Excel's main window handle; as owner, it keeps this window
                // above Excel.
                new System.Windows.Interop.WindowInteropHelper(window).Owner = (IntPtr)application.Hwnd;
            }
            AdjustWindowTitle();
        }

        private void AdjustWindowTitle()
        {
            if (DataCommon.IsDemoVersion())
            {
                Title += " (Demo)";
            }
            else
            {
                // Non-demo builds get the executing assembly's version appended after two spaces.
                Title += string.Format("  ver. {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        private void OnCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region IDisposable members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The presenter is disposed and cleared once; later calls do nothing.
                if (disposing && Presenter != null)
                {
                    Presenter.Dispose();
                    Presenter = null;
                }
                _disposed = true;
            }
        }

        #endregion
    }
}

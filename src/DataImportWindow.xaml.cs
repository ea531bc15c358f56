/*
 * Runs the DBF import window. The constructor creates a DataImportPresenter, binds it as the
 * DataContext, makes Excel's main window the owner and adds a demo mark or the assembly version to
 * the title. Switching to the Preview tab asks the presenter's MainVM to fill the preview grid.
 * Dispose passes disposal on to the presenter.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RendaTro.Excel.DbfMate.Common;
using RendaTro.Excel.DbfMate.Data;
using Application = Microsoft.Office.Interop.Excel.Application;

#pragma warning disable 1591

namespace RendaTro.Excel.DbfMate.UI
{
    public partial class DataImportWindow : IDisposable
    {
        private bool _disposed;
        public DataImportPresenter Presenter { get; private set; }

        public DataImportWindow(Application application)
        {
            InitializeComponent();
            Presenter = new DataImportPresenter(application, this);
            DataContext = Presenter;
            AdjustMainWindow(application);
        }

        private void AdjustMainWindow(Application application)
        {
            // The handler runs when the native window is created, which happens after this
            // constructor has returned.
            SourceInitialized += UICommon.WindowHideMaxMinBoxes;
            // set excel instance as the owner of the current Window
            var window = GetWindow(this);
            if (window != null)
            {
                // With Excel's main window as owner, this window stays in front of Excel instead
                // of falling behind it.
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
                Title += string.Format("  ver. {0}", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version);
            }
        }

        private void OnMainTabSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selection changes of the grids inside the tabs bubble up here too; only the tab
            // control's own change to the Preview tab, with a table loaded, fills the preview.
            if (e.OriginalSource == MainTabs && PreviewTab.IsSelected && !Presenter.MainVM.SourceFileError)
            {
                Presenter.MainVM.PopulateDataPreview(PreviewGrid);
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
            // The flag makes a second Dispose call do nothing, so the presenter is disposed only
            // once.
            if (!_disposed)
            {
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

/*
 * Connects the export window to its view model: the constructor builds a DataExportViewModel from
 * the Excel application and the window. When the presenter releases managed resources, it disposes
 * that view model and drops the reference.
 */
using Microsoft.Office.Interop.Excel;
using RendaTro.Excel.DbfMate.Common;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Presenter for <see cref="DataExportWindow"/>.
    /// </summary>
    public class DataExportPresenter: PresenterBase
    {
        #region Public properties

        /// <summary>
        /// Gets or sets main view model..
        /// </summary>
        /// <value>The main view model.</value>
        public DataExportViewModel MainVM { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="DataExportPresenter"/> class.
        /// </summary>
        /// <param name="application">The Excel <see cref="Application"/>.</param>
        /// <param name="mainWindow">The main window to be presented.</param>
        public DataExportPresenter(Application application, DataExportWindow mainWindow)
        {
            // The view model receives both the Excel application and the window it backs.
            MainVM = new DataExportViewModel(application, mainWindow);
        } 
        #endregion

        #region Methods

        /// <summary>
        /// Releases managed resources.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // The null check and the reset below make a repeated release do nothing.
            if (MainVM != null)
            {
                MainVM.Dispose();

                MainVM = null;
            }
        }
        #endregion
    }
}

/*
 * Connects the import window to its view model: the constructor builds a DataImportViewModel from
 * the Excel application and the window. When the presenter releases managed resources, it disposes
 * that view model, which stores the window settings.
 */
using RendaTro.Excel.DbfMate.Common;
using Microsoft.Office.Interop.Excel;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Presenter for <see cref="DataImportWindow"/>.
    /// </summary>
    public class DataImportPresenter: PresenterBase
    {
        #region Public properties

        /// <summary>
        /// Gets or sets main view model..
        /// </summary>
        /// <value>The main view model.</value>
        public DataImportViewModel MainVM { get; set; }

        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="DataImportPresenter"/> class.
        /// </summary>
        /// <param name="application">The Excel <see cref="Application"/>.</param>
        /// <param name="mainWindow">The main window to be presented.</param>
        public DataImportPresenter(Application application, DataImportWindow mainWindow)
        {
            // The view model receives both the Excel application and the window it backs.
            MainVM = new DataImportViewModel(application, mainWindow);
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

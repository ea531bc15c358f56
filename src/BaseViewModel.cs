/*
 * Base for the window view models: it holds the hosting window and an about command that is always
 * enabled. Executing that command shows an AboutAppWindow and disposes it once the call returns.
 */
using System.Windows;
using RendaTro.Excel.DbfMate.Common;

namespace RendaTro.Excel.DbfMate.UI
{
    public class BaseViewModel: NotifyPropertyBase
    {
        #region Public properties

        /// <summary>
        /// Gets or sets the main application window.
        /// </summary>
        /// <value>The main application window.</value>
        public Window MainWindow { get; set; }

        /// <summary>
        /// Gets or sets the about application command.
        /// </summary>
        /// <value>The about application command.</value>
        public RootedCommandBase AboutAppCommand { get; set; } 
        #endregion

        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseViewModel" /> class.
        /// </summary>
        public BaseViewModel()
        {
            // The can-execute delegate returns true unconditionally, so the about command is never
            // disabled.
            AboutAppCommand = new RootedCommandBase(AboutAppCommandExecute, () => true);
        } 
        #endregion

        #region ========== Command methods ==========

        /// <summary>
        /// Executes <see cref="AboutAppCommand"/>.
        /// </summary>
        private void AboutAppCommandExecute()
        {
            var aboutAppWindow = new AboutAppWindow();

            aboutAppWindow.PopulateAndShowDialog();
            // The about window is disposed immediately after PopulateAndShowDialog returns, so each
            // execution builds a fresh window.
            aboutAppWindow.Dispose();
        }
        #endregion
    }
}

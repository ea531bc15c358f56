#region using

using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Navigation;
using RendaTro.Excel.DbfMate.Data;

#endregion using

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Dialog that shows information about the application
    /// </summary>
    public partial class AboutAppWindow : Window, IDisposable
    {
        #region Private Fields

        private bool _disposed;

        #endregion Private Fields

        #region Public Properties

        /// <summary>
        /// An ObservableCollection of TablePropertyDisplay instances that holds the name-value pairs displayed in the dialog
        /// </summary>
        public ObservableCollection<TablePropertyDisplay> AboutAppProperties { get; private set; }
        public string AppVersion { get { return string.Format("{0}, {1}", Assembly.GetExecutingAssembly().GetName().Version.ToString(), DataCommon.IsDemoVersion() ? "demo" : "full version"); } } 

        #endregion Public Properties

        #region Constructors

        /// <summary>
        /// Instantiates a new instance of AboutAppWindow, and initializes its GUI
        /// </summary>
        public AboutAppWindow()
        {
            this.InitializeComponent();
        }

        #endregion Constructors

        #region Public Methods
        /// <summary>
        /// Populates the displayed properties, then does the same thing as "ShowDialog" method inherited from Window class.
        /// </summary>
        public void PopulateAndShowDialog()
        {
            // Must run before ShowDialog so the bindings find the populated collection when the
            // window first renders.
            OnDlgInitialized();
            this.ShowDialog();
        }
        #endregion Public Methods

        #region Private Methods
        /// <summary>
        /// Called from PopulateAndShowDialog rather than from a window event. Each call replaces the
        /// collection with a new one.
        /// </summary>
        private void OnDlgInitialized()
        {
            // populate properties
            AboutAppProperties = new ObservableCollection<TablePropertyDisplay>();
            PopulateProperties();
            
            // DataContext is set only after the collection exists. AboutAppProperties raises no
            // change notice, so a collection assigned after this line would not reach the binding.
            this.DataContext = this;
        }
        private void PopulateProperties()
        {
            AboutAppProperties.Clear();

            AboutAppProperties.Add(new TablePropertyDisplay ("Version", AppVersion));
            // The end year is never below 2015, even if the system clock is set earlier. In 2020
            // this reads "© 2014-2020 Sample Works Ltd.".
            AboutAppProperties.Add(new TablePropertyDisplay("Copyright", string.Format("© 2014-{0} Sample Works Ltd.", Math.Max(2015, DateTime.Now.Year))));
        }
        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            Close();
        }
        #endregion Private Methods

        #region IDisposable Members

        /// <summary>
        /// Implements IDisposable. Do not make this method virtual.
        /// A derived class should not be able to override this method.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);

            // This object will be cleaned up by the Dispose method.
            // Therefore, you should call GC.SupressFinalize to
            // take this object off the finalization queue
            // and prevent finalization code for this object
            // from executing a second time.
            GC.SuppressFinalize(this);
        }

        // Dispose(bool disposing) executes in two distinct scenarios.
        // If disposing equals true, the method has been called directly
        // or indirectly by a user's code. Managed and unmanaged resources
        // can be disposed.
        // If disposing equals false, the method has been called by the
        // runtime from inside the finalizer and you should not reference
        // other objects. Only unmanaged resources can be disposed.
        protected virtual void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (!_disposed)
            {
                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (disposing)
                {
                    // Dispose managed resources.
                    if (AboutAppProperties != null)
                    { AboutAppProperties.Clear(); AboutAppProperties = null; }
                }

                // Set even when called from a finalizer, so later calls do nothing.
                _disposed = true;
            }
        }
        #endregion IDisposable Members

        private void OnNavigateToUrl(object sender, RequestNavigateEventArgs e)
        {
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            // Marks the navigation as handled, since Process.Start has already opened the link in
            // the default browser.
            e.Handled = true;
        }
    }
}

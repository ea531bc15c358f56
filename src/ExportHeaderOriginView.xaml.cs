/*
 * Code-behind that only loads the layout declared in the matching XAML through InitializeComponent
 * and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Interaction logic for ExportHeaderOriginView.xaml
    /// </summary>
    public partial class ExportHeaderOriginView : UserControl
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportHeaderOriginView"/> class.
        /// </summary>
        public ExportHeaderOriginView()
        {
            InitializeComponent();
        } 

        #endregion
    }
}

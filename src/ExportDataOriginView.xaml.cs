/*
 * Code-behind that only loads the layout declared in the matching XAML through InitializeComponent
 * and adds no behaviour of its own.
 */
using System.Windows.Controls;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Interaction logic for ExportDataOriginView.xaml
    /// </summary>
    public partial class ExportDataOriginView : UserControl
    {
        #region Constructor(s)

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportDataOriginView"/> class.
        /// </summary>
        public ExportDataOriginView()
        {
            InitializeComponent();
        } 

        #endregion
    }
}

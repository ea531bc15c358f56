/*
 * Snapshot of the import window's settings that is serialized to XML and read back: the window
 * position. The constructor taking a DataImportViewModel captures the current state. The
 * parameterless constructor serves the deserializer.
 */
using RendaTro.Excel.DbfMate.Common;
using System.Xml.Serialization;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Settings contract of the import window.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [System.Serializable]
    public class AppSettingsImport
    {
        /// <summary>
        /// Gets or sets the main window position.
        /// </summary>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WindowPosition MainWindowPosition { get; set; }

        public AppSettingsImport() { }

        public AppSettingsImport(DataImportViewModel viewModel)
        {
            MainWindowPosition = new WindowPosition(viewModel.MainWindow);
        }
    }
}

/*
 * Snapshot of the export window's settings that is serialized to XML and read back: selected
 * format, code page, output file, open-after-export flag, window position and recent files. The
 * constructor taking a DataExportViewModel captures the current state. The parameterless
 * constructor serves the deserializer.
 */
using System.Collections.Generic;
using System.Linq;
using RendaTro.Excel.DbfMate.Common;
using RendaTro.Excel.DbfMate.Data;
using System.Xml.Serialization;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Settings contract. This class gets used for serialization and deserialization of application settings.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [System.Serializable]
    public class AppSettingsExport
    {
        /// <summary>
        ///  Gets or sets the selected export format.
        /// </summary>
        /// <value>The selected export format.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public ExportFormat SelectedExportFormat { get; set; }
        /// <summary>
        /// Gets or sets the code page version.
        /// </summary>
        public CodePageMark SelectedCodePageMark { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether we should open the dbf file once the export finishes.
        /// </summary>
        /// <value><c>true</c> if file should be opened; otherwise, <c>false</c>.</value>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public bool OpenOutputFile { get; set; }
        /// <summary>
        /// Gets or sets the name of the output file.
        /// </summary>
        /// <value>The name of the output file.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string OutputFileName { get; set; }
        /// <summary>
        /// Gets or sets the main window position.
        /// </summary>
        /// <value>The main window position.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public WindowPosition MainWindowPosition { get; set; }
        /// <summary>
        /// Gets or sets the recent files.
        /// </summary>
        /// <value>The recent files.</value>
        [XmlElement(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public List<string> RecentFiles { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppSettingsExport" /> class.
        /// </summary>
        public AppSettingsExport() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="AppSettingsExport" /> class based on previous instance of the <see cref="DataExportViewModel" />.
        /// </summary>
        /// <param name="viewModel">The view model.</param>
        public AppSettingsExport(DataExportViewModel viewModel)
        {
            // A selected format is cloned through SerializationManager, so the snapshot gets its
            // own ExportFormat instance. With no selection it falls back to the first entry of
            // ExportFormats, or null if that list is empty.
            SelectedExportFormat = viewModel.SelectedExportFormat != null ?
                                                                              SerializationManager.CloneInstance(viewModel.SelectedExportFormat)
                                                                              :
                                                        viewModel.ExportFormats.FirstOrDefault();

            // Stores a new CodePageMark built from the view model's selection. With no XML
            // attribute of its own, it serializes as an element.
            SelectedCodePageMark = new CodePageMark(viewModel.SelectedCodePageMark);
            OutputFileName = viewModel.OutputFileName;
            OpenOutputFile = viewModel.OpenOutputFile;
            // Captures the export window's current placement from MainWindow.
            MainWindowPosition = new WindowPosition(viewModel.MainWindow);
            // Drops null or empty names and removes duplicates, keeping first-seen order, e.g.
            // ["a.dbf", "", "a.dbf", "b.dbf"] becomes ["a.dbf", "b.dbf"]. The default comparer is
            // case-sensitive, so "A.dbf" and "a.dbf" both stay.
            RecentFiles = new List<string>(viewModel.OutputFileNames.Where(f => !string.IsNullOrEmpty(f)).Distinct());
        }
    }
}

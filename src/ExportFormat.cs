/*
 * Value object for one output file type shown in file dialogs: a dBase file type id, a display
 * name, a default extension and a dialog filter. All four serialize as XML attributes, and it also
 * serves as the selected format inside AppSettingsExport.
 */
using System.Xml.Serialization;
using RendaTro.Excel.DbfMate.Data;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Simple value object to represent a FileFormat in FileDialogs.
    /// </summary>
    [XmlType(AnonymousType = true)]
    [XmlRoot(Namespace = "", IsNullable = false)]
    [System.Serializable]
    public class ExportFormat
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>The id.</value>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public DataCommon.DbaseFileType Id { get; set; }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Name { get; set; }
        /// <summary>
        /// Gets or sets the default extension.
        /// </summary>
        /// <value>The default extension.</value>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string DefaultExtension { get; set; }
        /// <summary>
        /// Gets or sets the filter.
        /// </summary>
        /// <value>The filter.</value>
        [XmlAttribute(Form = System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public string Filter { get; set; }

        /// <summary>
        /// The parameterless constructor lets XmlSerializer create instances during
        /// deserialization.
        /// </summary>
        public ExportFormat() { }

        /// <summary>
        /// Sets all four values at once for code that builds the format list.
        /// </summary>
        public ExportFormat(DataCommon.DbaseFileType id, string name, string defaultExtension, string filter)
        {
            Id = id;
            Name = name;
            DefaultExtension = defaultExtension;
            Filter = filter;
        }
    }
}

/*
 * Name and text pair shown as one row in the import window's table property list, with both parts
 * trimmed on construction.
 */
namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Simple display object to designate a property of imported table.
    /// </summary>
    public class TablePropertyDisplay
    {
        /// <summary>
        /// Gets or sets the name of the property.
        /// </summary>
        /// <value>The name of the property.</value>
        public string PropertyName { get; set; }
        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        /// <value>The value of the property.</value>
        public string PropertyValue { get; set; }

        public TablePropertyDisplay(string propertyName, object propertyValue)
        {
            PropertyName = propertyName.Trim();
            // A null value becomes an empty string. Any other value is converted with ToString and
            // trimmed, e.g. "  dBase III " becomes "dBase III".
            PropertyValue = (propertyValue == null ? string.Empty : propertyValue.ToString()).Trim();
        }
    }
}

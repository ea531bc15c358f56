/*
 * Pairs a display name with a dBase field type so that type lists can be bound in the UI.
 * FieldType raises a change notification on every assignment, while Name does not notify at all.
 */
using RendaTro.Excel.DbfMate.Common;
using RendaTro.Excel.DbfMate.Data;

namespace RendaTro.Excel.DbfMate.UI
{
    /// <summary>
    /// Value object to bind displayed <see cref="DataCommon.FieldType"/> to UI elements.
    /// </summary>
    public class FieldTypeEntity : NotifyPropertyBase
    {
        private DataCommon.FieldType _fieldType;

        /// <summary>
        /// Gets or sets the type of the field.
        /// </summary>
        /// <value>The type of the field.</value>
        public DataCommon.FieldType FieldType
        {
            get { return _fieldType; }
            set
            {
                // No equality check, so assigning the same type still raises FieldType.
                _fieldType = value; 
                OnPropertyChanged("FieldType");
            }
        }
        /// <summary>
        /// Gets or sets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="FieldTypeEntity" /> class.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <param name="fieldType">Type of the field.</param>
        public FieldTypeEntity(string name, DataCommon.FieldType fieldType)
        {
            Name = name;
            // Assigning through the property raises the notification during construction, before
            // any listener can be attached.
            FieldType = fieldType;
        }
    }
}

/*
 * Base for bindable objects: raises PropertyChanged for the property name it is given.
 */
using System.ComponentModel;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Implements <see cref="INotifyPropertyChanged"/> for view models and data objects.
    /// </summary>
    public class NotifyPropertyBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises <see cref="PropertyChanged"/> for the named property.
        /// </summary>
        /// <param name="propertyName">Name of the changed property.</param>
        protected void OnPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

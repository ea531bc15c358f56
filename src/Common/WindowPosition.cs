/*
 * A window's placement, taken from a window, stored in the settings XML and applied again.
 */
using System.Windows;
using System.Xml.Serialization;

namespace RendaTro.Excel.DbfMate.Common
{
    /// <summary>
    /// Serializable window placement.
    /// </summary>
    [System.Serializable]
    public class WindowPosition
    {
        /// <summary>
        /// Left, Top, Width and Height are stored as attributes of one element, so the window's
        /// placement is saved and read back as a single settings element.
        /// </summary>
        [XmlAttribute]
        public double Left { get; set; }
        [XmlAttribute]
        public double Top { get; set; }
        [XmlAttribute]
        public double Width { get; set; }
        [XmlAttribute]
        public double Height { get; set; }

        public WindowPosition() { }

        public WindowPosition(Window window)
        {
            Left = window.Left;
            Top = window.Top;
            Width = window.Width;
            Height = window.Height;
        }

        /// <summary>
        /// WindowStartupLocation is set to Manual first; otherwise WPF would place the window by
        /// its startup location and ignore the saved Left and Top.
        /// </summary>
        public void ApplyToWindow(Window window)
        {
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = Left;
            window.Top = Top;
            // A window whose size was never set reports NaN, and NaN > 0 is false. So a saved NaN,
            // or the zero of an empty instance, leaves the window's own size in place.
            if (Width > 0) window.Width = Width;
            if (Height > 0) window.Height = Height;
        }
    }
}

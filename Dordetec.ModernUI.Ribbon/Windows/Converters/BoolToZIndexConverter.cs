/*
 * Maps a bool to a ZIndex for one-way bindings: true gives -1, which places the element behind
 * siblings at 0, and false gives 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace Dordetec.ModernUI.Ribbon.Windows.Converters
{
    public class BoolToZIndexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A null or non-bool value makes this cast throw.
            return (bool) value ? -1 : 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

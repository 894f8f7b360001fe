/*
 * Turns a bool into Visibility for one-way bindings: true shows the element, while false or null
 * collapses it. A non-bool value throws InvalidCastException at the cast.
 */
using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;

namespace SelriVan.Converters
{
    public class BooleanToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value != null)
                return ((bool)value ? Visibility.Visible : Visibility.Collapsed);
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}

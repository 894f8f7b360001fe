/*
 * Inverse of the plain converter for one-way bindings: false shows the element and true collapses
 * it. Null still collapses rather than shows, so a missing value hides the element either way.
 */
using System.Windows;
using System.Windows.Data;
using System;
using System.Globalization;

namespace SelriVan.Converters
{

    public class NegatingBooleanToVisibilityConverter: IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value!= null)
                return !(bool)value ? Visibility.Visible : Visibility.Collapsed;
            else return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

    }

    
    
    
}

/*
 * Maps a bool to an Xceed cell editor display condition: true yields None, while false or null
 * yields CellIsCurrent combined with None. Only one-way binding works, since ConvertBack throws.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Xceed.Wpf.DataGrid;

namespace SelriVan.Converters
{
    /// <summary>
    /// Converter to show or hide the the DataGridCell Editor.
    /// </summary>
	public class BooleanToCellEditorDisplayConditionConverter : IValueConverter
	{
		public object Convert( object value, Type targetType, object parameter, CultureInfo culture )
		{
            if( ( value != null ) )
            {
                // A non-null value that is not a bool throws InvalidCastException.
                return ( ( bool )value ) ? CellEditorDisplayConditions.None : CellEditorDisplayConditions.CellIsCurrent | CellEditorDisplayConditions.None;
            }
            else
            {
                return ( CellEditorDisplayConditions.CellIsCurrent | CellEditorDisplayConditions.None );
            }
		}

		public object ConvertBack( object value, Type targetType, object parameter, CultureInfo culture )
		{
			throw new NotImplementedException();
		}
	}
}

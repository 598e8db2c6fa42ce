using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using ralroto.Services.Tables;

namespace ralroto.Forms.Drawings
{
    /// <summary>
    /// Takes the search result, the row item and the cell's column, and tells whether that cell
    /// is a match.
    /// </summary>
    internal sealed class DrawingSearchMatchConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            if (values == null || values.Length < 3) return false;
            var result = values[0] as TableSearchResult<DrawingSearchCell>;
            var item = values[1] as DrawingProcessingTableItem;
            var column = values[2] as DataGridColumn;
            return result != null && item != null && column != null
                && result.Contains(new DrawingSearchCell(item, column));
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

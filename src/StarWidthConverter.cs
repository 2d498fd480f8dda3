using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Controls;

namespace HealthMonitor
{
    /// <summary>
    /// Gives a ListView column the width left over after all fixed-width columns.
    /// </summary>
    class StarWidthConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter,
                              CultureInfo culture)
        {

            // The binding must pass a ListView whose View is a GridView; anything else throws
            // here.
            var listView = value as ListView;

            // Get the total availalble width.
            var newWidth = listView.ActualWidth;
            // Reduce the space available by the width of the columns that have a set width.
            var gridView = listView.View as GridView;


            for (int i = 0; i < gridView.Columns.Count; i++)
            {
                // Columns with Width NaN (auto) are skipped, so only fixed widths reduce the
                // space.
                if (!Double.IsNaN(gridView.Columns[i].Width))
                    newWidth -= gridView.Columns[i].Width;

            }
            // The 5-unit margin stops a horizontal scroll bar. Example: 400 wide, fixed columns
            // 100 and 150, gives 145.
            return newWidth - 5;
        }

        public object ConvertBack(object value, Type targetType, object parameter,
                                  CultureInfo culture)
        {
            // One-way only; nothing is written back.
            return null;
        }
    }
}

/*
 * Computes a width for a GridView column of a ListView from a multi-binding of the ListView, a
 * width string and a column index. The converter parameter is either a fraction or a fixed width,
 * and only the one-way conversion is provided.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;

namespace WindowsUI.DataImport
{
        public class ListViewColumnWidthConverter : IMultiValueConverter
        {
            public ListView listview { get; set; }
            public int columnIndex { get; set; }
            public double percent { get; set; }

            public object Convert(object[] value, Type targetType, object parameter, CultureInfo culture)
            {
                listview = value[0] as ListView;
                if(listview != null)
                {
                    double listViewWidth = double.Parse(value[1] as string, System.Globalization.CultureInfo.InvariantCulture);
                    int columnIndex = System.Convert.ToInt32(value[2].ToString());

                    GridView gridView = listview.View as GridView;
                    ScrollViewer scrollViewer = FMUtils.FindVisualChild<ScrollViewer>(listview);
                    double width = 10;
                    // A parameter below 1 is a share of the list's actual width left after
                    // subtracting value[1]; otherwise it is the width itself. Example: ActualWidth
                    // 600, value[1] "100" and parameter "0.5" give 250.
                    double listViewWidthPercentual = double.Parse(parameter as string, System.Globalization.CultureInfo.InvariantCulture);

                    if (listViewWidthPercentual < 1)
                    {
                        width = Math.Max((listview.ActualWidth - listViewWidth) * listViewWidthPercentual, 0.0);
                    }
                    else
                    {
                        width = listViewWidthPercentual;
                    }
                    // The last column gives up 25 units when the vertical scrollbar is showing,
                    // else 5, so 250 becomes 225 or 245.
                    if (columnIndex == gridView.Columns.Count - 1)
                    {
                        bool isVisible = scrollViewer == null ? false : scrollViewer.ComputedVerticalScrollBarVisibility == System.Windows.Visibility.Visible;
                        width = width - (isVisible ? 25 : 5);
                    }
                    return width;
                }
                else
                {
                    // Returned when the first bound value is not a ListView.
                    return 0;
                }
            }

            public object[] ConvertBack(object value, Type[] targetType, object parameter, CultureInfo culture)
            {
                throw new NotSupportedException();
            }
        }
}

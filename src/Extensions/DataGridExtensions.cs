/*
 * Lets XAML set a bool on a DataGrid so that, once the grid has loaded, its last column fills the
 * remaining width and every earlier column gets a minimum width. The property's change callback
 * attaches or detaches the Loaded handler. The handler does all the sizing, once per Loaded event.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Linq;

namespace LorraVo.Extensions {
  public class DataGridExtensions {
    public static readonly DependencyProperty LastColumnFillProperty =
      DependencyProperty.RegisterAttached(
        "LastColumnFill", typeof(bool), typeof(DataGridExtensions), new PropertyMetadata(false, (c, d) => {
          if (!(c is DataGrid dataGrid)) {
            return;
          }

          // Removing the handler first keeps a repeated property change from attaching it twice;
          // it is attached again only while the property is true.
          dataGrid.Loaded -= OnDataGridLoaded;
          if ((bool) d.NewValue) {
            dataGrid.Loaded += OnDataGridLoaded;
          }
        })
      );

    public static void SetLastColumnFill(DataGrid element, bool value) {
      element.SetValue(LastColumnFillProperty, value);
    }

    public static bool GetLastColumnFill(DataGrid element) {
      return (bool) element.GetValue(LastColumnFillProperty);
    }
    
    private static void OnDataGridLoaded(object sender, RoutedEventArgs e) {
      if (!(sender is DataGrid dataGrid)) {
        return;
      }

      // On a grid with no columns this is null and the loop below does nothing.
      DataGridColumn lastColumn = dataGrid.Columns.LastOrDefault();
      if (lastColumn != null) {
        // A star width of 1 gives this column all space the other columns leave free.
        lastColumn.Width = new DataGridLength(1.0, DataGridLengthUnitType.Star);
      }

      foreach (DataGridColumn column in dataGrid.Columns) {
        // Only use widths up to last column, as last but one is targeted
        if (column == lastColumn) {
          break;
        }

        // Each column is measured three ways by switching its Width and reading ActualWidth. The
        // Width stays SizeToHeader afterwards, and MinWidth keeps the column at least as wide as
        // the widest measurement.
        double columnWidth = column.ActualWidth;
          column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToCells);
        double longestCellWidth = column.ActualWidth;
          column.Width = new DataGridLength(1.0, DataGridLengthUnitType.SizeToHeader);
        double headerWidth = column.ActualWidth;
        column.MinWidth = Math.Max(columnWidth, Math.Max(longestCellWidth, headerWidth));
      }
    }
  }
}

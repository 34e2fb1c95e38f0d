/*
 * Grid column whose cells each show a ControlStateView, styled from the application resource
 * CheckBoxColumnStyle and bound to the row's Items entry for this column.
 */
using System.Windows;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElbeBex.RcuV2
{
  public class CheckBoxColumn : ExtendedGridColumnWithCell
  {
    public CheckBoxColumn(int columnIndex) : base("CheckBoxColumn" + columnIndex, columnIndex)
    {
      Width = DataGridLength.SizeToCells;

      FrameworkElementFactory visualTree = new FrameworkElementFactory(typeof (ControlStateView));

      DataTemplate template = new DataTemplate
      {
        VisualTree = visualTree
      };

      // With a Source and no path, the bound value is the Style object itself.
      visualTree.SetBinding(FrameworkElement.StyleProperty, new Binding
      {
        Source = Application.Current.Resources["CheckBoxColumnStyle"],
      });

      // The index is fixed into the path when the column is built: with index 3, each cell's
      // DataContext is its row's Items[3].
      visualTree.SetBinding(FrameworkElement.DataContextProperty, new Binding($"Items[{ColumnIndex}]"));

      CellTemplate = template;
    }
  }

  
}

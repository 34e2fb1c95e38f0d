/*
 * Grid column whose cells use the application resource RefreshIndicatorColumnDataTemplate; only
 * the parameterless constructor sizes the column to its cells.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
  public class RefreshIndicatorColumn : ExtendedGridColumn
  {
    public RefreshIndicatorColumn() : this("RefreshIndicatorColumn")
    {
      Width = DataGridLength.SizeToCells;
    }
    public RefreshIndicatorColumn(string id) : base(id)
    {
      CellTemplate = Application.Current.Resources["RefreshIndicatorColumnDataTemplate"] as DataTemplate;
    }
  }
}

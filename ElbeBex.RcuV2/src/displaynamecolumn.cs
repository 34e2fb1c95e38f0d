/*
 * Grid column whose cells use the application resource DisplayNameColumnDataTemplate; the
 * parameterless constructor supplies a default id.
 */
using System.Windows;
using Caliburn.Micro;
using System.Windows.Controls;

namespace ElbeBex.RcuV2
{
  public class DisplayNameColumn : ExtendedGridColumn
  {
    
    public DisplayNameColumn() : this("DisplayNameColumn")
    {
    }
    public DisplayNameColumn(string id) : base(id)
    {
      CellTemplate = Application.Current.Resources["DisplayNameColumnDataTemplate"] as DataTemplate;
    }
  }
}

/*
 * Lets the user click a series entry in the list to toggle that chart series between visible and
 * hidden. When a series is shown again, the view model is asked for a manual update.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using LiveCharts.Wpf;

namespace ElbeBex.RcuV2
{
  public partial class DmeV21ShapeView : UserControl
  {
    public DmeV21ShapeView()
    {
      InitializeComponent();
    }

    private void CartesianChart_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
      // Maps the clicked element to its containing ListBoxItem; clicks outside any item give null
      // and are ignored.
      var item = ItemsControl.ContainerFromElement(this.ListBox, (DependencyObject)e.OriginalSource) as ListBoxItem;
      if (item == null)
      {
        return;
      }

      var series = (LineSeries)item.Content;
      // Hidden, rather than Collapsed, is used, so the series is toggled only between these two
      // states.
      series.Visibility = series.Visibility == Visibility.Visible ? Visibility.Hidden : Visibility.Visible;

      if (series.Visibility == Visibility.Visible)
      {
        ((DmeV21ShapeViewModel)this.DataContext).ManualUpdate();
      }
    }
  }
}

/*
 * Builds a grid column whose cells each render a LimitedValueView bound to the row's Items entry
 * at the given column index. Four display settings live on the column as dependency properties and
 * are bound two-way into every cell's view. Setting one on the column therefore updates all cells,
 * and a change made in a view flows back to the column. The setters marshal their writes onto the
 * UI thread, so they can be called from other threads.
 */
using System.Windows;
using Caliburn.Micro;
using System.Windows.Controls;
using System.Windows.Data;

namespace ElbeBex.RcuV2
{
  public class LimitedValueColumn : ExtendedGridColumnWithCell
  {
    public LimitedValueColumn(int columnIndex) : base("LimitedValueColumn" + columnIndex, columnIndex)
    {
      FrameworkElementFactory visualTree = new FrameworkElementFactory(typeof (LimitedValueView));
      DataTemplate template = new DataTemplate
      {
        VisualTree = visualTree
      };
      
      // A binding with a Source and no path hands the Style resource itself to each cell's view.
      visualTree.SetBinding(FrameworkElement.StyleProperty, new Binding
      {
        Source = Application.Current.Resources["LimitedValueColumnStyle"],
      });

      // Uses the constructor argument: with columnIndex 2, each cell's DataContext is its row's
      // Items[2].
      visualTree.SetBinding(FrameworkElement.DataContextProperty, new Binding($"Items[{columnIndex}]"));

      visualTree.SetBinding(LimitedValueView.FormatStringProperty, new Binding
      {
        Path = new PropertyPath(FormatStringProperty.Name),
        Source = this,
        Mode = BindingMode.TwoWay,
      });

      visualTree.SetBinding(LimitedValueView.IsLimitTextVisibleProperty, new Binding
      {
        Path = new PropertyPath(IsLimitTextVisibleProperty.Name),
        Source = this,
        Mode = BindingMode.TwoWay,
      });

      visualTree.SetBinding(LimitedValueView.IsSliderVisibleProperty, new Binding
      {
        Path = new PropertyPath(IsSliderVisibleProperty.Name),
        Source = this,
        Mode = BindingMode.TwoWay,
      });

      visualTree.SetBinding(LimitedValueView.IsValueTextVisibleProperty, new Binding
      {
        Path = new PropertyPath(IsValueTextVisibleProperty.Name),
        Source = this,
        Mode = BindingMode.TwoWay,
      });
     
      CellTemplate = template;
    }

    public bool IsValueTextVisible
    {
      get { return (bool) GetValue(IsValueTextVisibleProperty); }

      set
      {
        // Execute.OnUIThread runs the write on the UI thread, because a DependencyObject may only
        // be set from the thread that owns it; the getter has no such step.
        Execute.OnUIThread(() => SetValue(IsValueTextVisibleProperty, value));
      }
    }

    public bool IsSliderVisible
    {
      get { return (bool) GetValue(IsSliderVisibleProperty); }

      set
      {
        Execute.OnUIThread(() => SetValue(IsSliderVisibleProperty, value));
      }
    }

    public bool IsLimitTextVisible
    {
      get { return (bool)GetValue(IsLimitTextVisibleProperty); }

      set
      {
        Execute.OnUIThread(() => SetValue(IsLimitTextVisibleProperty, value));
      }
    }

    public string FormatString
    {
      get { return (string)GetValue(FormatStringProperty); }

      set
      {
        Execute.OnUIThread(()=>SetValue(FormatStringProperty, value));
      }
    }

    public static readonly DependencyProperty IsValueTextVisibleProperty = DependencyProperty.Register("IsValueTextVisible", typeof (bool),
      typeof (LimitedValueColumn), new PropertyMetadata(true));

    public static readonly DependencyProperty IsSliderVisibleProperty = DependencyProperty.Register("IsSliderVisible", typeof(bool),
      typeof(LimitedValueColumn), new PropertyMetadata(true));

    public static readonly DependencyProperty IsLimitTextVisibleProperty = DependencyProperty.Register("IsLimitTextVisible", typeof(bool),
      typeof(LimitedValueColumn), new PropertyMetadata(false));

    /// <summary>
    /// Custom format with positive;negative;zero sections: 3.14 shows as "+03.1", -3.14 as "-03.1"
    /// and 0 as "+00.0".
    /// </summary>
    public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register("FormatString", typeof(string), typeof(LimitedValueColumn), new PropertyMetadata("+00.0;-00.0;+00.0"));

  }

}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    /// <summary>
    /// View of a ControlsGroupViewModel: a titled group, shown while the group is visible, whose
    /// ItemsControl shows the group's child screens (each through its own view). Built in code, so
    /// that views declared in XAML can take it as their root and the code-only views can derive
    /// from it.
    /// </summary>
    public class ControlsGroupView : UserControl
    {
        public ControlsGroupView()
        {
            ItemsControl = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(StackPanel)))
            };
            ItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            var item = new FrameworkElementFactory(typeof(ContentControl));
            item.SetBinding(Caliburn.Micro.View.ModelProperty, new Binding());
            ItemsControl.ItemTemplate = new DataTemplate { VisualTree = item };

            var group = new GroupBox { Content = ItemsControl };
            group.SetBinding(HeaderedContentControl.HeaderProperty, new Binding("DisplayName"));
            group.SetBinding(IsEnabledProperty, new Binding("IsEnabled"));
            group.SetBinding(VisibilityProperty, new Binding("IsVisible") { Converter = new BooleanToVisibilityConverter() });
            Content = group;
        }

        public ItemsControl ItemsControl { get; }
    }
}

/*
 * Views built in code for four Mds screens, each bound by name to its view model through WPF
 * bindings and Caliburn.Micro. Child screens are shown in ContentControls whose View.Model is
 * bound, so Caliburn finds and attaches a view for each. Button presses reach the model as
 * Caliburn messages that name its methods: CloseClick, UpClick and DownClick. The closing group
 * reworks the base group's content, so it relies on the ControlsGroupView constructor having
 * already set Content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    /// <summary>
    /// View of a ControlsGroupWithClosingViewModel: the group, with a close button above it.
    /// </summary>
    public class ControlsGroupWithClosingView : ControlsGroupView
    {
        public ControlsGroupWithClosingView()
        {
            var close = new Button { Content = "✕", HorizontalAlignment = HorizontalAlignment.Right };
            Message.SetAttach(close, "CloseClick");
            // The base GroupBox is taken out, and Content is cleared before the GroupBox joins the
            // panel. A WPF element can have only one logical parent, so adding it while it is
            // still the content would throw.
            var group = (UIElement)Content;
            Content = null;
            var panel = new DockPanel();
            // Docked on top, the close button takes its own row. The group is added last, so it
            // fills the remaining space.
            DockPanel.SetDock(close, Dock.Top);
            panel.Children.Add(close);
            panel.Children.Add(group);
            Content = panel;
        }
    }

    /// <summary>
    /// View of a WidgetsPanelViewModel: its widgets side by side, each through its own view.
    /// </summary>
    public class WidgetsPanelView : UserControl
    {
        public WidgetsPanelView()
        {
            ItemsControl = new ItemsControl
            {
                ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)))
            };
            ItemsControl.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            var item = new FrameworkElementFactory(typeof(ContentControl));
            // A binding with no path passes each item itself, so every widget is shown through the
            // view Caliburn finds for it.
            item.SetBinding(Caliburn.Micro.View.ModelProperty, new Binding());
            ItemsControl.ItemTemplate = new DataTemplate { VisualTree = item };
            Content = new ScrollViewer { Content = ItemsControl };
        }

        public ItemsControl ItemsControl { get; }
    }

    /// <summary>
    /// View of a ComboBoxWithUpDownViewModel: caption, the list and two step buttons.
    /// </summary>
    public class ComboBoxWithUpDownView : UserControl
    {
        public ComboBoxWithUpDownView()
        {
            var caption = new TextBlock();
            caption.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
            var list = new ComboBox { DisplayMemberPath = "DisplayName", MinWidth = 100 };
            list.SetBinding(ItemsControl.ItemsSourceProperty, new Binding("Items"));
            // TwoWay, so a choice made in the list is written back to the model's SelectedItem.
            list.SetBinding(Selector.SelectedItemProperty, new Binding("SelectedItem") { Mode = BindingMode.TwoWay });
            var up = new Button { Content = "▲" };
            Message.SetAttach(up, "UpClick");
            var down = new Button { Content = "▼" };
            Message.SetAttach(down, "DownClick");
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(caption);
            panel.Children.Add(list);
            panel.Children.Add(up);
            panel.Children.Add(down);
            // Set on the panel, so the caption, the list and both buttons are disabled together.
            panel.SetBinding(IsEnabledProperty, new Binding("IsEnabled"));
            Content = panel;
        }
    }

    /// <summary>
    /// View of a ToggleSwitchButtonViewModel: its caption and its toggle button (Button, through its own view).
    /// </summary>
    public class ToggleSwitchButtonView : UserControl
    {
        public ToggleSwitchButtonView()
        {
            var caption = new TextBlock { Margin = new Thickness(0, 0, 5, 0), VerticalAlignment = VerticalAlignment.Center };
            caption.SetBinding(TextBlock.TextProperty, new Binding("DisplayName"));
            var toggle = new ContentControl();
            // Button holds a model, not a control, so Caliburn picks the view that shows it.
            toggle.SetBinding(Caliburn.Micro.View.ModelProperty, new Binding("Button"));
            var panel = new DockPanel();
            DockPanel.SetDock(caption, Dock.Left);
            panel.Children.Add(caption);
            panel.Children.Add(toggle);
            Content = panel;
        }
    }
}

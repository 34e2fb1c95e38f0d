// Stand-in for MahApps.Metro.Controls.HamburgerMenu, ItemClickEventArgs and ItemClickEventHandler:
// a plain menu of ItemsSource items (drawn with ItemTemplate) beside a content area (Content drawn
// with ContentTemplate). A click on an item raises ItemClick with that item; SelectedIndex and
// SelectedItem follow the menu's selection. The layout is the default style in Themes/Generic.xaml.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class ItemClickEventArgs : RoutedEventArgs
    {
        public ItemClickEventArgs(object clickedObject)
        {
            ClickedItem = clickedObject;
        }

        public object ClickedItem { get; }
    }

    public delegate void ItemClickEventHandler(object sender, ItemClickEventArgs e);

    /// <summary>
    /// Only the main item list is kept, while MahApps' HamburgerMenu also has an options list
    /// (OptionsItemsSource, OptionsItemClick), a collapsible pane (IsPaneOpen, DisplayMode) and a
    /// hamburger toggle button, none of which this stub offers.
    /// </summary>
    [TemplatePart(Name = PartButtonsListView, Type = typeof(ListBox))]
    public class HamburgerMenu : ContentControl
    {
        private const string PartButtonsListView = "PART_ButtonsListView";

        private ListBox _buttonsListView;

        public static readonly DependencyProperty ItemsSourceProperty =
            DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty ItemTemplateProperty =
            DependencyProperty.Register(nameof(ItemTemplate), typeof(DataTemplate), typeof(HamburgerMenu), new PropertyMetadata(null));

        public static readonly DependencyProperty SelectedIndexProperty =
            DependencyProperty.Register(nameof(SelectedIndex), typeof(int), typeof(HamburgerMenu),
                new FrameworkPropertyMetadata(-1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty SelectedItemProperty =
            DependencyProperty.Register(nameof(SelectedItem), typeof(object), typeof(HamburgerMenu),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        static HamburgerMenu()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(HamburgerMenu), new FrameworkPropertyMetadata(typeof(HamburgerMenu)));
        }

        public event ItemClickEventHandler ItemClick;

        public IEnumerable ItemsSource
        {
            get => (IEnumerable)GetValue(ItemsSourceProperty);
            set => SetValue(ItemsSourceProperty, value);
        }

        public DataTemplate ItemTemplate
        {
            get => (DataTemplate)GetValue(ItemTemplateProperty);
            set => SetValue(ItemTemplateProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        public object SelectedItem
        {
            get => GetValue(SelectedItemProperty);
            set => SetValue(SelectedItemProperty, value);
        }

        public override void OnApplyTemplate()
        {
            if (_buttonsListView != null)
                _buttonsListView.PreviewMouseLeftButtonUp -= ButtonsListView_PreviewMouseLeftButtonUp;

            base.OnApplyTemplate();

            _buttonsListView = GetTemplateChild(PartButtonsListView) as ListBox;
            if (_buttonsListView != null)
                _buttonsListView.PreviewMouseLeftButtonUp += ButtonsListView_PreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// ItemClick fires here only when the left mouse button is released over an item container,
        /// so a selection made with the keyboard raises nothing. A release over empty space between
        /// items finds no container and is dropped.
        /// </summary>
        private void ButtonsListView_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var container = ItemsControl.ContainerFromElement(_buttonsListView, (DependencyObject)e.OriginalSource) as ListBoxItem;
            if (container == null)
                return;

            var item = _buttonsListView.ItemContainerGenerator.ItemFromContainer(container);
            ItemClick?.Invoke(this, new ItemClickEventArgs(item));
        }
    }
}

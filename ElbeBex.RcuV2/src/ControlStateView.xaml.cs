/*
 * Shows a nullable boolean cell value through an inner toggle control and reports whether that
 * control has focus. The constructor links three bindings. The view's Value and IsEditing are
 * bound two-way to the same-named properties of the DataContext. The inner control's checked state
 * is bound two-way to Value, so a click reaches the data object through Value. Focus events on the
 * inner control set IsEditing, which then flows back to the DataContext.
 */
namespace ElbeBex.RcuV2
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// Interaction logic for ControlStateView.xaml
    /// </summary>
    public partial class ControlStateView : UserControl
    {
        private static readonly BooleanToVisibilityConverter converter = new BooleanToVisibilityConverter();

        public ControlStateView()
        {
            // Must run before the inner control is used below, because that named element is
            // created here from the XAML.
            this.InitializeComponent();
            // The cell's edited value and editing state are bound here, as local values: this view writes them
            // itself, and a written value would replace a binding set by the column's style.
            this.SetBinding(ValueProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
            this.SetBinding(IsEditingProperty, new Binding("IsEditing") { Mode = BindingMode.TwoWay });
            // GotFocus and LostFocus are routed events that bubble, so focus moving to an element
            // inside the inner control also reaches these handlers.
            this.Control.GotFocus += this.GainTextBoxGotFocus;
            this.Control.LostFocus += this.GainTextBoxLostFocus;
            // The source is the view itself, so the control writes Value, and Value's own binding
            // carries the change to the DataContext; each change is pushed at once.
            this.Control.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(ValueProperty.Name),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        /// <summary>
        /// Leaving the control ends editing.
        /// </summary>
        private void GainTextBoxLostFocus(object sender, RoutedEventArgs e)
        {
            this.IsEditing = false;
        }

        /// <summary>
        /// Entering the control starts editing.
        /// </summary>
        private void GainTextBoxGotFocus(object sender, RoutedEventArgs e)
        {
            this.IsEditing = true;
        }

        public static readonly DependencyProperty IsEditingProperty = DependencyProperty.Register(
                "IsEditing",
                typeof(bool),
                typeof(ControlStateView),
                new PropertyMetadata(false));

        public bool IsEditing
        {
            get { return (bool)this.GetValue(IsEditingProperty); }
            set { this.SetValue(IsEditingProperty, value); }
        }

        // control value
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value",
            typeof(bool?),
            typeof(ControlStateView),
            new PropertyMetadata(null));

        /// <summary>
        /// A null value maps to the indeterminate checked state of the toggle control.
        /// </summary>
        public bool? Value
        {
            get { return (bool?)this.GetValue(ValueProperty); }
            set { this.SetValue(ValueProperty, value); }
        }

        // busy control
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register(
            "IsBusy", 
            typeof(bool), 
            typeof(ControlStateView),
            new PropertyMetadata(false, (o, args) => { }));

        public bool IsBusy
        {
            get { return (bool)this.GetValue(IsBusyProperty); }
            set { this.SetValue(IsBusyProperty, value); }
        }
    }
}

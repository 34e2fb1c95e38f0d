/*
 * Combines a masked PasswordBox and a plain Reveal TextBox around one Password dependency
 * property. Both inner controls are bound two-way to that property, the PasswordBox through
 * BoundPasswordBox's attached value, so text typed in either one reaches the other through
 * Password. Watermark is forwarded to the PasswordBox's MahApps watermark. The button toggles
 * IsVisibleMode, which shows or collapses Reveal.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using MahApps.Metro.Controls;

namespace ElbeBex.View
{
    public partial class ExPasswordBox
    {
        public static readonly DependencyProperty WatermarkProperty = DependencyProperty.Register("Watermark", typeof(string), typeof(ExPasswordBox), new PropertyMetadata(null));
        public string Watermark
        {
            get
            {
                return (string)GetValue(WatermarkProperty);
            }
            set
            {
                SetValue(WatermarkProperty, value);
            }
        }

        public static readonly DependencyProperty PasswordProperty = DependencyProperty.Register("Password", typeof(string), typeof(ExPasswordBox), new PropertyMetadata(null, PasswordUpdate));
        private static void PasswordUpdate(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
         }

        public string Password
        {
            get
            {
                return (string)GetValue(PasswordProperty);
            }
            set
            {
                SetValue(PasswordProperty, value);
            }
        }


        /// <summary>
        /// The callback runs only when the value changes, so the default false does not touch
        /// Reveal at start-up.
        /// </summary>
        public static readonly DependencyProperty IsVisibleModeProperty = DependencyProperty.Register("IsVisibleMode", typeof(bool), typeof(ExPasswordBox), new PropertyMetadata(false, PropertyChangedCallback));

        private static void PropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs dependencyPropertyChangedEventArgs)
        {
            ((ExPasswordBox)dependencyObject).UpdateVisibleMode((bool)dependencyPropertyChangedEventArgs.NewValue);
        }

        /// <summary>
        /// Only Reveal's visibility changes here; the masked box and both icons are left as they
        /// are.
        /// </summary>
        void UpdateVisibleMode(bool val)
        {
            Reveal.Visibility = val ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool IsVisibleMode
        {
            get
            {
                return (bool)GetValue(IsVisibleModeProperty);
            }
            set
            {
                SetValue(IsVisibleModeProperty, value);
            }
        }


        public ExPasswordBox()
        {
            InitializeComponent();

            // UpdateSourceTrigger.PropertyChanged pushes each keystroke into Password at once
            // rather than when focus is lost.
            PasswordBox.SetBinding(BoundPasswordBox.BoundPasswordProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(PasswordProperty.Name),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            PasswordBox.SetBinding(TextBoxHelper.WatermarkProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(WatermarkProperty.Name),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });

            Reveal.SetBinding(TextBox.TextProperty, new Binding
            {
                Source = this,
                Path = new PropertyPath(PasswordProperty.Name),
                Mode = BindingMode.TwoWay,
                UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged
            });
        }

        /// <summary>
        /// The icons are switched here and not in the property callback, so setting IsVisibleMode
        /// from code or a binding changes Reveal but not the icons.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            IsVisibleMode = !IsVisibleMode;
            VisibleIcon.Visibility =  !IsVisibleMode ? Visibility.Visible : Visibility.Hidden;
            InvisibleIcon.Visibility = IsVisibleMode ? Visibility.Visible : Visibility.Hidden;
        }
    }
}

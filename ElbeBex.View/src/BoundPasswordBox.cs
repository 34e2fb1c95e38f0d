/*
 * Lets a PasswordBox's password take part in data binding through the attached BoundPassword
 * string. A change to the attached value is written into the box, and each PasswordChanged writes
 * the box's password back into the attached value.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.View
{
    public class BoundPasswordBox
    {
        public static readonly DependencyProperty BoundPasswordProperty = DependencyProperty.RegisterAttached("BoundPassword", typeof(string), typeof(BoundPasswordBox), new FrameworkPropertyMetadata(string.Empty,  OnBoundPasswordChanged));

        public static string GetBoundPassword(DependencyObject d)
        {
            return (string)d.GetValue(BoundPasswordProperty);
        }

        public static void SetBoundPassword(DependencyObject d, string value)
        {
            d.SetValue(BoundPasswordProperty, value);
        }

        /// <summary>
        /// Shared by all boxes. It is raised only while a write-back runs, so the change callback
        /// it causes does not assign the same text to Password again.
        /// </summary>
        static bool _updating = false;


        static void OnBoundPasswordChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PasswordBox passwordBox = d as PasswordBox;
            if (passwordBox != null)
                passwordBox.PasswordChanged -= PasswordChanged;
            if (e.NewValue != null)
            {
                if (!_updating)
                    passwordBox.Password = e.NewValue.ToString();
            }
            else
            {
                passwordBox.Password = string.Empty;
            }
            passwordBox.PasswordChanged += PasswordChanged;
        }

        private static void PasswordChanged(object sender, RoutedEventArgs e)
        {
            PasswordBox passwordBox = sender as PasswordBox;
            _updating = true;
            SetBoundPassword(passwordBox, passwordBox.Password);
            _updating = false;
        }
    }
}

// Stand-in for MahApps.Metro.Controls.Dialogs.DialogParticipation: the Register attached property
// the xaml sets (a view registers its view model as a dialog context), kept as a plain attached
// property.
using System.Windows;

namespace MahApps.Metro.Controls.Dialogs
{
    public static class DialogParticipation
    {
        public static readonly DependencyProperty RegisterProperty =
            DependencyProperty.RegisterAttached("Register", typeof(object), typeof(DialogParticipation),
                new PropertyMetadata(null));

        public static object GetRegister(DependencyObject element)
        {
            return element.GetValue(RegisterProperty);
        }

        public static void SetRegister(DependencyObject element, object context)
        {
            element.SetValue(RegisterProperty, context);
        }
    }
}

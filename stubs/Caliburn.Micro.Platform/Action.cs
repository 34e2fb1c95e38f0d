// Stand-in for Caliburn.Micro 3 (WPF platform): the cal:Action.TargetWithoutContext attached property. The
// cal:Message.Attach actions of the element and of the elements inside it call their method on this object
// when it has one, before any DataContext is asked; the DataContext stays as it is. The class stands in a
// namespace of its own, mapped to the cal: xaml namespace: the code calls System.Action by its short name
// beside `using Caliburn.Micro;`.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://www.caliburnproject.org", "Caliburn.Micro.Xaml")]

namespace Caliburn.Micro.Xaml
{
    public static class Action
    {
        public static readonly DependencyProperty TargetWithoutContextProperty = DependencyProperty.RegisterAttached(
            "TargetWithoutContext", typeof(object), typeof(Action), new PropertyMetadata(null));

        public static object GetTargetWithoutContext(DependencyObject d) => d.GetValue(TargetWithoutContextProperty);

        public static void SetTargetWithoutContext(DependencyObject d, object value) => d.SetValue(TargetWithoutContextProperty, value);
    }
}

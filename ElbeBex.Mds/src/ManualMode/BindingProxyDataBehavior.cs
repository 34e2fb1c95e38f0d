/*
 * Holds one arbitrary object in the Data dependency property; as a Freezable it can be declared as
 * a resource and still act as a binding target.
 */
using System.Windows;

namespace ElbeBex.Mds.ManualMode
{
    public class BindingProxyDataBehavior : Freezable
    {
        protected override Freezable CreateInstanceCore()
        {
            return new BindingProxyDataBehavior();
        }

        public static readonly DependencyProperty DataProperty =
            DependencyProperty.Register("Data",
                typeof(object), typeof(BindingProxyDataBehavior), new UIPropertyMetadata(null));

        public object Data
        {
            get => GetValue(DataProperty);
            set => SetValue(DataProperty, value);
        }
    }
}

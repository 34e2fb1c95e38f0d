// Stand-in for Caliburn.Micro 3 (WPF platform): the cal:View.Model attached property. Setting it on a
// ContentControl puts the located, bound view of the model in it as its content.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Caliburn.Micro
{
    public static class View
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.RegisterAttached(
            "Model", typeof(object), typeof(View), new PropertyMetadata(null, OnModelChanged));

        public static object GetModel(DependencyObject d) => d.GetValue(ModelProperty);

        public static void SetModel(DependencyObject d, object value) => d.SetValue(ModelProperty, value);

        /// <summary>A template that shows an item through its own view (ContentControl with View.Model bound to the item).</summary>
        internal static DataTemplate DefaultTemplate
        {
            get
            {
                var content = new FrameworkElementFactory(typeof(ContentControl));
                content.SetBinding(ModelProperty, new Binding());
                content.SetValue(Control.IsTabStopProperty, false);
                return new DataTemplate { VisualTree = content };
            }
        }

        private static void OnModelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is ContentControl host) || e.OldValue == e.NewValue)
                return;
            if (e.NewValue == null)
            {
                host.Content = null;
                return;
            }
            var view = ViewLocator.LocateForModel(e.NewValue);
            ViewLocator.Bind(e.NewValue, view);
            host.Content = view;
        }
    }
}

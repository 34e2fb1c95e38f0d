// Stand-in for Caliburn.Micro 3 (WPF platform): the cal:View.Model and cal:View.Context attached properties.
// Setting the model on a ContentControl puts the located, bound view of the model in it as its content; the
// context, where set, picks the model's view for that context (ViewLocator), and a new context re-locates it.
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

        public static readonly DependencyProperty ContextProperty = DependencyProperty.RegisterAttached(
            "Context", typeof(object), typeof(View), new PropertyMetadata(null, OnContextChanged));

        public static object GetContext(DependencyObject d) => d.GetValue(ContextProperty);

        public static void SetContext(DependencyObject d, object value) => d.SetValue(ContextProperty, value);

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
            if (e.OldValue != e.NewValue)
                Show(d, e.NewValue);
        }

        private static void OnContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!Equals(e.OldValue, e.NewValue) && GetModel(d) != null)
                Show(d, GetModel(d));
        }

        private static void Show(DependencyObject d, object model)
        {
            if (!(d is ContentControl host))
                return;
            if (model == null)
            {
                host.Content = null;
                return;
            }
            var context = GetContext(d);
            var view = ViewLocator.LocateForModel(model, context);
            ViewLocator.Bind(model, view, context);
            host.Content = view;
        }
    }
}

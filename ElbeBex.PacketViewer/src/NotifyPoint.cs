/*
 * A data point held as a WPF dependency object, so its Index, Value and ToolTip can be binding
 * targets and take part in property change notification.
 */
using System.Windows;

namespace ElbeBex.PacketViewer
{
    public class NotifyPoint : DependencyObject
    {
        /// <summary>
        /// Index and Value default to 0.0 and ToolTip to null. The CLR properties only wrap
        /// GetValue and SetValue, so bindings that set the dependency property directly bypass
        /// them.
        /// </summary>
        public static readonly DependencyProperty IndexProperty = DependencyProperty.Register("Index", typeof(double), typeof(NotifyPoint), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double), typeof(NotifyPoint), new PropertyMetadata(0.0));
        public static readonly DependencyProperty ToolTipProperty = DependencyProperty.Register("ToolTip", typeof(string), typeof(NotifyPoint), new PropertyMetadata(null));

        public double Index
        {
            get { return (double)GetValue(IndexProperty); }
            set { SetValue(IndexProperty, value); }
        }

        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public string ToolTip
        {
            get { return (string)GetValue(ToolTipProperty); }
            set { SetValue(ToolTipProperty, value); }
        }
    }
}

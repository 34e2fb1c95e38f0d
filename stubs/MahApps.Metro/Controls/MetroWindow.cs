// Stand-in for MahApps.Metro.Controls.MetroWindow: a plain WPF Window. The title-bar settings the
// xaml sets are kept as dependency properties (the operating system draws the title bar), and the
// Flyouts the xaml declares are shown over the window's content by the default style
// (Themes/Generic.xaml).
using System.Windows;
using System.Windows.Media;

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
        /// <summary>
        /// This and the four title-bar properties below are stored, but nothing reads them, so the
        /// operating system's title bar and buttons stay unchanged. MahApps hides or recolours its
        /// own drawn title bar, buttons and glow border from them.
        /// </summary>
        public static readonly DependencyProperty ShowTitleBarProperty =
            DependencyProperty.Register(nameof(ShowTitleBar), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMinButtonProperty =
            DependencyProperty.Register(nameof(ShowMinButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty ShowMaxRestoreButtonProperty =
            DependencyProperty.Register(nameof(ShowMaxRestoreButton), typeof(bool), typeof(MetroWindow), new PropertyMetadata(true));

        public static readonly DependencyProperty GlowBrushProperty =
            DependencyProperty.Register(nameof(GlowBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty WindowTitleBrushProperty =
            DependencyProperty.Register(nameof(WindowTitleBrush), typeof(Brush), typeof(MetroWindow), new PropertyMetadata(null));

        public static readonly DependencyProperty FlyoutsProperty =
            DependencyProperty.Register(nameof(Flyouts), typeof(FlyoutsControl), typeof(MetroWindow), new PropertyMetadata(null));

        static MetroWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(MetroWindow), new FrameworkPropertyMetadata(typeof(MetroWindow)));
        }

        public bool ShowTitleBar
        {
            get => (bool)GetValue(ShowTitleBarProperty);
            set => SetValue(ShowTitleBarProperty, value);
        }

        public bool ShowMinButton
        {
            get => (bool)GetValue(ShowMinButtonProperty);
            set => SetValue(ShowMinButtonProperty, value);
        }

        public bool ShowMaxRestoreButton
        {
            get => (bool)GetValue(ShowMaxRestoreButtonProperty);
            set => SetValue(ShowMaxRestoreButtonProperty, value);
        }

        public Brush GlowBrush
        {
            get => (Brush)GetValue(GlowBrushProperty);
            set => SetValue(GlowBrushProperty, value);
        }

        public Brush WindowTitleBrush
        {
            get => (Brush)GetValue(WindowTitleBrushProperty);
            set => SetValue(WindowTitleBrushProperty, value);
        }

        public FlyoutsControl Flyouts
        {
            get => (FlyoutsControl)GetValue(FlyoutsProperty);
            set => SetValue(FlyoutsProperty, value);
        }
    }
}

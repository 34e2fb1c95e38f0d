/*
 * User control with a FillColor brush dependency property, null by default, so XAML can set or
 * bind it. GlyphViewModel reads it when the view loads and lets it override the icon brush.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ElbeBex.View
{
    /// <summary>
    /// Interaction logic for GlyphView.xaml
    /// </summary>
    public partial class GlyphView : UserControl
    {
        public static readonly DependencyProperty FillColorProperty = DependencyProperty.Register("FillColor", typeof(Brush), typeof(GlyphView), new PropertyMetadata(null));

        public GlyphView()
        {
            InitializeComponent();
        }

        public Brush FillColor
        {
            get => (Brush)GetValue(FillColorProperty);
            set => SetValue(FillColorProperty, value);
        }
    }
}

/*
 * A WPF control whose look comes from a style keyed by its own type; it exposes one bindable flag,
 * IsActive, which defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace ElbeBex.View
{
	public class RefreshImage : Control
	{
        public static readonly DependencyProperty IsActiveProperty;

	    static RefreshImage()
		{
		       IsActiveProperty = DependencyProperty.Register(
               "IsActive",
                typeof(bool),
                typeof(RefreshImage),
                new PropertyMetadata(false));

            // Without this override WPF would apply Control's default style instead of one defined
            // for RefreshImage.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(RefreshImage), new FrameworkPropertyMetadata(typeof(RefreshImage)));
		}

        public bool IsActive
        {
            get { return (bool)GetValue(IsActiveProperty); }
            set { SetValue(IsActiveProperty, value); }
        }

    }
}

/*
 * Shows one of three named icons, Ok, Warn or Err, according to the Rating dependency property.
 * Changing Rating runs Update, which sets each icon's visibility so that at most one is visible.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Net.Services.CDMEv21;

namespace ElbeBex.RcuV2
{
    /// <summary>
    /// Логика взаимодействия для StateIcon.xaml
    /// </summary>
    public partial class StateIcon : UserControl
    {
        /// <summary>
        /// WPF calls the change callback only when the value changes, so the default NotPresent
        /// never triggers Update by itself, and the icons keep their XAML visibility until Rating
        /// is first set to another value.
        /// </summary>
        public static readonly DependencyProperty RatingProperty = DependencyProperty.Register("Rating", typeof(RatingEnum), typeof(StateIcon), new PropertyMetadata(RatingEnum.NotPresent, Update));

      
        public StateIcon()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Static bridge required by PropertyMetadata; the cast holds because the property is
        /// registered on StateIcon.
        /// </summary>
        private static void Update(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((StateIcon)d).Update();
        }

        private void Update()
        {
            // Hidden rather than Collapsed keeps each icon's layout space, so the control's size
            // does not change between ratings.
            switch (Rating)
            {
                case RatingEnum.NotPresent:
                    Ok.Visibility = System.Windows.Visibility.Hidden;
                    Warn.Visibility = System.Windows.Visibility.Hidden;
                    Err.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case RatingEnum.Ok:
                    Ok.Visibility = Visibility.Visible;
                    Warn.Visibility = System.Windows.Visibility.Hidden;
                    Err.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case RatingEnum.Warning:
                    Ok.Visibility = Visibility.Hidden;
                    Warn.Visibility = System.Windows.Visibility.Visible;
                    Err.Visibility = System.Windows.Visibility.Hidden;
                    break;
                case RatingEnum.Error:
                    Ok.Visibility = Visibility.Hidden;
                    Warn.Visibility = System.Windows.Visibility.Hidden;
                    Err.Visibility = System.Windows.Visibility.Visible;
                    break;
                // ErrorOff shows the same Err icon as Error.
                case RatingEnum.ErrorOff:
                    Ok.Visibility = Visibility.Hidden;
                    Warn.Visibility = System.Windows.Visibility.Hidden;
                    Err.Visibility = System.Windows.Visibility.Visible;
                    break;
                default:
                    // A rating outside the listed values throws from within the property change,
                    // reaching whoever set Rating.
                    throw new ArgumentOutOfRangeException();
            }
        }



        public RatingEnum Rating
        {
            get { return (RatingEnum) GetValue(RatingProperty); }
            set { SetValue(RatingProperty, value); }
        }
        
    }
}

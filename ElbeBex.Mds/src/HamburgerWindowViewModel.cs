/*
 * Base view model for a hamburger-style window: a Caliburn.Micro conductor over screens that also
 * carries an icon name and an icon brush, each raising change notification only when the value
 * actually changes.
 */
using System.Windows.Media;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class HamburgerWindowViewModel : ConductorActiveWithEvents<IScreen>
    {
        private Brush _iconBrush;
        private string _iconName;

        /// <summary>
        /// Nothing to set up here; derived windows fill Items themselves.
        /// </summary>
        public HamburgerWindowViewModel()
        {
            
        }

        public string IconName
        {
            get { return _iconName; }
            set
            {
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        public Brush IconBrush
        {
            get { return _iconBrush; }
            set
            {
                if (Equals(value, _iconBrush)) return;
                _iconBrush = value;
                NotifyOfPropertyChange(() => IconBrush);
            }
        }
    }
}

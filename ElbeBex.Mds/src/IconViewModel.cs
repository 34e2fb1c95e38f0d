/*
 * Bindable description of an icon: its name, brush, visibility, animation flag and display name.
 * Every setter ignores a value equal to the current one and otherwise stores it and raises
 * PropertyChanged, so views refresh only on real changes. Other view models, such as the
 * value-with-state rows, change the icon by setting these properties.
 */
using System.Windows;
using System.Windows.Media;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    public class IconViewModel: PropertyChangedBase, IHaveDisplayName
    {
        /// <summary>
        /// Black until a caller assigns another brush.
        /// </summary>
        private Brush _iconBrush = Brushes.Black;
        private string _iconName;
        /// <summary>
        /// Left at its default value, which is Visibility.Visible.
        /// </summary>
        private Visibility _visibility;
        /// <summary>
        /// Starts as true, so a new icon is animated unless it is switched off.
        /// </summary>
        private bool _isAnimated = true;
        private string _displayName;

        public Visibility Visibility
        {
            get { return _visibility; }
            set
            {
                if (value == _visibility) return;
                _visibility = value;
                NotifyOfPropertyChange(() => Visibility);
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

        public bool IsAnimated
        {
            get { return _isAnimated; }
            set
            {
                if (value == _isAnimated) return;
                _isAnimated = value;
                NotifyOfPropertyChange(() => IsAnimated);
            }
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

        public string DisplayName
        {
            get { return _displayName; }
            set
            {
                if (value == _displayName) return;
                _displayName = value;
                NotifyOfPropertyChange(() => DisplayName);
            }
        }
    }
}

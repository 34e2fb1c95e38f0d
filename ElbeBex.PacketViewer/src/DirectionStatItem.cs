/*
 * A named statistic for display: a DisplayName and a string Value, each raising a change
 * notification only when the new value differs from the stored one.
 */
using Caliburn.Micro;

namespace ElbeBex.PacketViewer
{
    public class DirectionStatItem : PropertyChangedBase, IHaveDisplayName
    {
        private string _displayName;
        private string _value;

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

        public string Value
        {
            get { return _value; }
            set
            {
                if (value == _value) return;
                _value = value;
                NotifyOfPropertyChange(() => Value);
            }
        }
    }
}

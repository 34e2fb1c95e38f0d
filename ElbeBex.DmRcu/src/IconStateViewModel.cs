/*
 * Maps a Dm734Status to an icon name for binding and also holds the icon's width. Change
 * notifications are raised only when a value actually differs.
 */
using Caliburn.Micro;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class IconStateViewModel : PropertyChangedBase
    {

        private string _iconName;
        private double _width;
        private Dm734Status _status;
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

        public Dm734Status Status
        {
            get { return _status; }
            set
            {
                // Until an icon is chosen, the icon is derived even when the new status equals the
                // stored one. Without this, assigning a status equal to the field's initial value
                // would leave IconName null.
                if(IconName == null)
                    OnStatusUpdated(value);

                if (value == _status) return;
                _status = value;
                OnStatusUpdated(value);
                NotifyOfPropertyChange(() => Status);
            }
        }

        public double Width
        {
            get { return _width; }
            set
            {
                if (value.Equals(_width)) return;
                _width = value;
                NotifyOfPropertyChange(() => Width);
            }
        }

        private void OnStatusUpdated(Dm734Status value)
        {
            switch (value)
            {
                case Dm734Status.Undefined:
                    IconName = "help_circle";
                    break;
                case Dm734Status.OK:
                    IconName = "information";
                    break;
                case Dm734Status.Attention:
                    IconName = "alert";
                    break;
                // Attention and Failure share the same icon, so only the status value tells them
                // apart.
                case Dm734Status.Failure:
                    IconName = "alert";
                    break;
                // Any value outside the four handled members throws, so a newly added status must
                // be mapped here.
                default:
                    throw new System.ArgumentOutOfRangeException(nameof(value), value, null);
            }
        }
    }
}

/*
 * Status bar made of an icon child and a message child, both created and activated in the
 * constructor. UpdateMessage sets the message text and the icon status in one call.
 */
using Caliburn.Micro;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class StatusBarViewModel :
        Caliburn.Micro.Conductor<PropertyChangedBase>.Collection.OneActive
    {
        private IconStateViewModel _icon;
        private StatusMessageViewModel _message;

        public StatusBarViewModel()
        {
            // The width is fixed at 16 here, while the icon name stays null until the first Status
            // assignment.
            ActivateItem(Icon = new IconStateViewModel
            {
                Width = 16
            });

            ActivateItem(Message = new StatusMessageViewModel());
        }

        public IconStateViewModel Icon
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                NotifyOfPropertyChange(() => Icon);
            }
        }

        public StatusMessageViewModel Message
        {
            get { return _message; }
            set
            {
                if (Equals(value, _message)) return;
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public void UpdateMessage(Dm734Status status, string message)
        {
            // Both children must be set, as the constructor does; setting Icon or Message to null
            // would make this call throw.
            Message.Value = message;
            Icon.Status = status;
        }
    }
}

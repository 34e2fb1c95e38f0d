/*
 * Dialog model for help text: Message holds the text to show, and SayOk closes the window through
 * TryClose.
 */
using Caliburn.Micro;

namespace ElbeBex.PacketViewer
{
    public class HelpMessageViewModel : Screen
    {
        private string _message;

        public string Message
        {
            get { return _message; }
            set
            {
                _message = value;
                NotifyOfPropertyChange(() => Message);
            }
        }

        public void SayOk()
        {
            TryClose();
        }
    }
}

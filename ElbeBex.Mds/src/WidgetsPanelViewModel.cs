/*
 * Panel of widget screens conducted by the base class, plus a notifying icon name and status-bar
 * text; the status message starts as an empty string rather than null.
 */
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class WidgetsPanelViewModel : ConductorAllActiveWithEvents<WidgetViewModel>
    {
        private string _statusBarMessage = string.Empty;
        private string _iconName;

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

        public string StatusBarMessage
        {
            get { return _statusBarMessage; }
            set
            {
                if (value == _statusBarMessage) return;
                _statusBarMessage = value;
                NotifyOfPropertyChange(() => StatusBarMessage);
            }
        }
    }
}

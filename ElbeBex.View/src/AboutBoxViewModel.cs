/*
 * Holds the text shown in an about dialog: application name, version, build date, a fixed
 * designation, and the version and build date of a second component. It also lets the view copy
 * four of these strings to the clipboard and close the dialog in one of three ways. Every string
 * setter raises a change notification only when the value actually changes. Each closing method
 * first records the choice in DialogResult and then calls TryClose with true. Because the window
 * result is true in every case, the code that showed the dialog must read DialogResult to tell the
 * choices apart.
 */
using System.ComponentModel.Composition;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Threading;
using Caliburn.Micro;
using ElbeBex.Core;

namespace ElbeBex.View
{
    /// <summary>
    /// Export registers the class with MEF so it can be obtained from the composition container.
    /// </summary>
    [Export]
    public class AboutBoxViewModel : Screen
    {
        private string _appName;
        private string _appVersion;
        private string _uddbVersion;
        private string _buildDate;
        private string _appAbout;

        public string AppName
        {
            get { return _appName; }
            set
            {
                if (value == _appName) return;
                _appName = value;
                NotifyOfPropertyChange(() => AppName);
            }
        }

        /// <summary>
        /// Fixed text with no setter, so it never raises a change notification.
        /// </summary>
        public string Designation
        {
            get { return "РАПГ.467005.100"; }
        }

        public string UddbVersion
        {
            get { return _uddbVersion; }
            set
            {
                if (value == _uddbVersion) return;
                _uddbVersion = value;
                NotifyOfPropertyChange(() => UddbVersion);
            }
        }
        private string _uddbBuildDate;

        public string UddbBuildDate
        {
            get { return _uddbBuildDate; }
            set
            {
                if (value == _uddbBuildDate) return;
                _uddbBuildDate = value;
                NotifyOfPropertyChange(() => UddbBuildDate);
            }
        }


        public string AppVersion
        {
            get { return _appVersion; }
            set
            {
                if (value == _appVersion) return;
                _appVersion = value;
                NotifyOfPropertyChange(() => AppVersion);
            }
        }

        public string AppAbout
        {
            get { return _appAbout; }
            set
            {
                if (value == _appAbout) return;
                _appAbout = value;
                NotifyOfPropertyChange(() => AppAbout);
            }
        }

        /// <summary>
        /// Each Copy method puts the current value of one property on the Windows clipboard as
        /// plain text.
        /// </summary>
        public void CopyBuildDate()
        {
            Clipboard.SetText(BuildDate);
        }

        public void CopyUddbVersion()
        {
            Clipboard.SetText(UddbVersion);
        }

        public void CopyAppVersion()
        {
            Clipboard.SetText(AppVersion);
        }

        public void CopyUddbBuildDate()
        {
            Clipboard.SetText(UddbBuildDate);
        }

        /// <summary>
        /// Set only by the closing methods below, just before TryClose, so it holds the chosen
        /// action once the dialog has closed.
        /// </summary>
        public AboutBoxResult DialogResult { get; private set; }


        public string BuildDate
        {
            get { return _buildDate; }
            set
            {
                if (value == _buildDate) return;
                _buildDate = value;
                NotifyOfPropertyChange(() => BuildDate);
            }
        }
        private bool _isBuildDateVisible;

        /// <summary>
        /// A flag for the view; nothing in this class sets it, so its value comes from whoever
        /// configures the dialog.
        /// </summary>
        public bool IsBuildDateVisible
        {
            get { return _isBuildDateVisible; }
            set
            {
                if (value == _isBuildDateVisible) return;
                _isBuildDateVisible = value;
                NotifyOfPropertyChange(() => IsBuildDateVisible);
            }
        }

        /// <summary>
        /// Gives the same outcome as SayBack: both report Ok.
        /// </summary>
        public void SayOk()
        {
            SayBack();
        }

        public void SayBack()
        {
            DialogResult = AboutBoxResult.Ok;
            this.TryClose(dialogResult: true);
        }

        public void OpenLog()
        {
            DialogResult = AboutBoxResult.OpenLog;
            this.TryClose(dialogResult: true);
        }

        public void OpenConsole()
        {
            DialogResult = AboutBoxResult.OpenConsole;
            this.TryClose(dialogResult: true);
        }
    }
}

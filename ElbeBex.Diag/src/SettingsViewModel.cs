/*
 * Supplies the settings tab with a fixed display name and icon. IconName notifies bindings on
 * change, while IsEnabled is a plain auto-property that starts false and raises no change
 * notification.
 */
using Caliburn.Micro;

namespace ElbeBex.Diag
{
    /// <summary>
    /// Общие настройки.
    /// </summary>
    public class SettingsViewModel : Screen, ITileContent
    {
        private string _icon;

        public SettingsViewModel()
        {
            DisplayName = DiagRS.SettingsViewModel_DisplayName_Settings;
            IconName = "settings_outline";            
        }


        #region ITileContent

        public string IconName
        {
            get { return _icon; }
            set
            {
                if (Equals(value, _icon)) return;
                _icon = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }

        public bool IsEnabled { get; set; }

        #endregion
	    

    }
}

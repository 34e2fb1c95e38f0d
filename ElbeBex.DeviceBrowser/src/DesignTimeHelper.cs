/*
 * Supplies sample data for the designer: five link view models with a fixed icon, name and
 * description, all visible and executable.
 */
using System;
using System.Windows;
using Caliburn.Micro;
using ElbeBex.DeviceBrowser.Properties;

namespace ElbeBex.DeviceBrowser
{
	public class DesignTimeHelper
	{
	    /// <summary>
	    /// Merges the icon dictionary into the application resources once, before the first
	    /// instance is built, so that the "appbar_medical_pulse" lookup in the constructor can
	    /// resolve.
	    /// </summary>
	    static DesignTimeHelper()
	    {
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary() { Source = new Uri("pack://application:,,,/ElbeBex.DeviceBrowser;component/Images/Icons.xaml", UriKind.Absolute) });
		}

	    /// <summary>
	    /// Returns a new helper, with its own five items, on each read.
	    /// </summary>
	    public static DesignTimeHelper Instance => new DesignTimeHelper();

	    public DesignTimeHelper()
        {
            DeviceApps = new BindableCollection<DeviceAppLinkViewModel>();
            for (var i = 0; i < 5; ++i)
                DeviceApps.Add(
                    new DeviceAppLinkViewModel()
                    {
                        Icon = Application.Current.Resources["appbar_medical_pulse"],
                        CanExecute = true,
                        IsVisible = true,
                        Description = "description",
                        DisplayName = ElbeBex.DeviceBrowser.Properties.Resources.DesignTimeHelper_DesignTimeHelper_DisplayName
                    });
        }

	    public BindableCollection<DeviceAppLinkViewModel> DeviceApps
	    {
	        get;
	        private set;
	    }
	}
}

using System.IO;
using System.Windows.Media;
using ElbeBex.View;
using ElbeBex.View.Properties;

namespace ElbeBex
{
    /// <summary>
    /// What the splash screen and the about box show of the program: the core's title, the program's
    /// version and build date, and the version and build date of the loaded device database.
    /// </summary>
    public class AppInfo : IAppInfo
    {
        public AppInfo(ElbeBex.Core.IAppInfo core)
        {
            var assembly = typeof(AppInfo).Assembly;
            AppTitle = core.AppTitle;
            AppSubTitle = Resources.TextBlock_Text_Airport_Zalvilix;
            Organization = Resources.TextBlock_Text_OrganizationName;
            AppOwner = Resources.TextBlock_Text_OrganizationName;
            CurrentVersion = assembly.GetName().Version.ToString();
            BuildDate = File.GetLastWriteTime(assembly.Location).ToString("d");
        }

        public string AppTitle { get; private set; }

        public string AppSubTitle { get; private set; }

        public string Organization { get; private set; }

        public string AppOwner { get; private set; }

        public ImageSource AppIcon { get; set; }

        public string CurrentVersion { get; private set; }

        public string BuildDate { get; private set; }

        /// <summary>
        /// Set by the start once the network is loaded.
        /// </summary>
        public string UdbbInfo { get; set; }

        public string UddbBuildDate { get; set; }

        public string AppAbout { get; set; }
    }
}

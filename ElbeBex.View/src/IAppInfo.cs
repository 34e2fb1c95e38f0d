/*
 * Read-only application descriptors: titles, organization, owner, icon, current version, build
 * dates, further build info and about text.
 */
using System.Windows.Media;

namespace ElbeBex.View
{
    public interface IAppInfo
    {
        string AppTitle { get; }

        string AppSubTitle { get; }

        string Organization { get; }

        string AppOwner { get; }

        ImageSource AppIcon { get; }

        string CurrentVersion { get; }

        string BuildDate { get; }

        string UdbbInfo { get; }

        string UddbBuildDate { get; }

        string AppAbout { get; }
    }
}

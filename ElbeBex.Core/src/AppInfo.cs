/*
 * Builds the application's fixed paths once at construction: a folder named after the title under
 * the user's roaming application data folder, and the account file inside that folder. MEF shares
 * one instance with all importers.
 */
using System;
using System.ComponentModel.Composition;
using System.IO;

namespace ElbeBex.Core
{
    [Export(typeof(IAppInfo))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AppInfo : IAppInfo
    {
        public AppInfo()
        {
            AppTitle = "Tormeno";
            var appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            AppDataFolder = Path.Combine(appData, AppTitle);
            // Same folder as AppDataFolder plus the file name; AuthRepository reads and writes
            // this path.
            AuthFilePath = Path.Combine(appData, AppTitle, "acc.acc");
        }

        public string AppTitle { get; private set; }

        public string AppDataFolder { get; private set; }

        public string AuthFilePath { get; private set; }

    }
}

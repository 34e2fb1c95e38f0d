using System;
using System.IO;
using ElbeBex.Core;
using ElbeBex.UrbNet;

namespace ElbeBex
{
    /// <summary>
    /// The network settings the start loads with. Loads no WPF type.
    /// </summary>
    public static class StartSettings
    {
        /// <summary>
        /// 009's settings page saves the database folder and the ports; the first start takes the database
        /// shipped beside the program and a new serial number, and saves them so that the next start reads them.
        /// </summary>
        public static UrbNetSettings LoadNetSettings(IUserSettingsProvider settings, Func<uint> generateSerialNumber)
        {
            var netSettings = settings.GetAllUserSetting<UrbNetSettings>();
            if (string.IsNullOrEmpty(netSettings?.UddbPath))
                netSettings = new UrbNetSettings(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "uddb"),
                    generateSerialNumber(), "ru");
            if (netSettings.SerialNumber == 0)
                netSettings.SerialNumber = generateSerialNumber();
            if (netSettings.Ports == null)
                netSettings.Ports = new PortSettings[0];
            settings.SetAllUserSetting(netSettings);
            return netSettings;
        }
    }
}

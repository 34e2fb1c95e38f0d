using System;
using System.Threading.Tasks;
using ElbeBex.Core;
using ElbeBex.Events;
using ElbeBex.UrbNet;
using NLog;

namespace ElbeBex
{
    /// <summary>
    /// The devices the event journal listened to, as its settings section (012) saved them: the start hands them
    /// back to the event service. Loads no WPF type of its own.
    /// </summary>
    public static class ListenedDevices
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        /// <summary>A device that can't be listened to (not found on the net) is logged and the others still are.</summary>
        public static async Task Restore(IUserSettingsProvider settings, IEventService events)
        {
            foreach (var path in settings.GetAllUserSetting<EventSettingsData>()?.ConnectedDevices ?? new string[0])
            {
                try
                {
                    await events.AddListenDevice(path);
                }
                catch (Exception ex)
                {
                    Logger.Warn(ex, "The saved listened device {0} is not listened to", path);
                }
            }
        }
    }
}

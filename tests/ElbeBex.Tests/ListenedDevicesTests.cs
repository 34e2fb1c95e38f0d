using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using ElbeBex.Core;
using ElbeBex.Events;
using ElbeBex.UrbNet;
using Xunit;
using MethodInfo = System.Reflection.MethodInfo;

namespace ElbeBex.Tests
{
    /// <summary>
    /// The event journal's settings section saves the listened devices as EventSettingsData; the start hands them
    /// back to the event service. The service (027 EventService) is a WPF DispatcherObject, so here it is a double
    /// that records the devices it is asked to listen to; the settings go through 007's providers to JSON and back.
    /// </summary>
    public class ListenedDevicesTests
    {
        class Memory : ISettingsStorage
        {
            readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
            public void Save(string key, string settingsSource, string secureString = null) => _saved[key] = settingsSource;
            public string Load(string key, string secureString = null) => _saved.TryGetValue(key, out var s) ? s : null;
        }

        public class Events : DispatchProxy
        {
            public readonly List<string> Listened = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                if (method.Name != nameof(IEventService.AddListenDevice))
                    throw new NotSupportedException(method.Name);
                var path = (string)args[0];
                if (path == "22")
                    return Task.FromException(new DeviceNotFoundException("Couldn't connect event listener. Device 22 not found"));
                Listened.Add(path);
                return Task.CompletedTask;
            }
        }

        [Fact]
        public async Task The_saved_listened_devices_are_listened_to_again_and_one_not_found_does_not_stop_the_others()
        {
            var settings = new UserSettingProvider(new SettingsProvider(new Memory()), null);
            var events = DispatchProxy.Create<IEventService, Events>();
            var listened = ((Events)(object)events).Listened;

            // The first start: nothing saved.
            await ListenedDevices.Restore(settings, events);
            Assert.Empty(listened);

            // As EventSettingsViewModel.SaveSettings saves them.
            settings.SetAllUserSetting(new EventSettingsData { ConnectedDevices = new[] { "21", "22", "3.1" } }, false);
            await ListenedDevices.Restore(settings, events);

            Assert.Equal(new[] { "21", "3.1" }, listened);
        }
    }
}

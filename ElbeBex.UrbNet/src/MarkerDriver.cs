/*
 * Drives a marker device over the Urb network. Connect looks the device up in the network map,
 * sets Version from its Vid and initialises the Urb driver with a matching profile; every read or
 * write then goes through a named property of that driver. Connect must run first: most members
 * check for an assigned driver and throw otherwise, while the user-config pair relies on
 * CanReadWriteUserConfig, which only a Ver3 device turns on. GetWorkModeItems offers a fifth,
 * user-defined mode only for Ver3.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Tormeno.Net;
using Newtonsoft.Json.Linq;
using NLog;

namespace ElbeBex.UrbNet
{
    public class MarkerDriver : IMarkerDriver
    {
        /// <summary>
        /// Assigned only by Connect and null until then, which InternalCheckInit turns into an
        /// exception.
        /// </summary>
        private IUrbDriver _urb;

        public Task<MarkerPowerSupply> ReadPowerSupply()
        {
            InternalCheckInit();
            return _urb.Property("powerSupply").Read<MarkerPowerSupply>();
        }


        public async Task Connect(string virtualPath)
        {
            _urb = UrbNetHelper.GetUrb(UrbNetService.Instance);

            var device = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(virtualPath);

            // Vid 322 selects MarkerVer2, and 323 selects MarkerVer3 with user config. With any
            // other Vid, _urb is assigned but Init is not called, and Version keeps its default
            // value.
            if (device.Vid == 322)
            {
                Version = MarkerVersion.MarkerVer2;
                await _urb.Init(virtualPath, "MarkerVer2");
            }
            if (device.Vid == 323)
            {
                Version = MarkerVersion.MarkerVer3;
                await _urb.Init(virtualPath, "MarkerVer3");
                CanReadWriteUserConfig = true;
            }
        }

        public Task<MarkerErrorState> GetErrorState()
        {
            InternalCheckInit();
            return _urb.Property("alarmCause").Read<MarkerErrorState>();
        }

        public MarkerVersion Version { get; private set; }
        /// <summary>
        /// Returns four modes, or five when Version is MarkerVer3, as a new list on each call.
        /// </summary>
        public System.Collections.Generic.IEnumerable<System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>> GetWorkModeItems()
        {
            var result =
                new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>>
                {
                    new System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>(MarkerWorkModeEnum.InsideMarker,
                        "Внутренний маркер"),
                    new System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>(MarkerWorkModeEnum.NearMarker,
                        "Ближний маркер"),
                    new System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>(MarkerWorkModeEnum.MiddleMarker,
                        "Средний маркер"),
                    new System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>(MarkerWorkModeEnum.FarMarker,
                        "Внешний (дальний) маркер"),
                };
            // CanReadWriteUserConfig is also turned on when a Ver3 device is connected.
            if (Version == MarkerVersion.MarkerVer3)
            {
                result.Add(new System.Collections.Generic.KeyValuePair<MarkerWorkModeEnum, string>(MarkerWorkModeEnum.UserType,
                    "Пользовательский тип"));
                CanReadWriteUserConfig = true;
            }

            return result;
        }

        public bool CanReadWriteUserConfig { get; private set; }


        public Task<ModulationManipulationConfig> ReadUserConfig()
        {
            // There is no InternalCheckInit here because the flag is only set after Connect has
            // assigned _urb.
            if (!CanReadWriteUserConfig)
                throw new InvalidOperationException("User config is not supported by this device");

            return _urb.Property("mmConfig").Read<ModulationManipulationConfig>();
        }

        public Task WriteUserConfig(ModulationManipulationConfig value)
        {
            if (!CanReadWriteUserConfig)
                throw new InvalidOperationException("User config is not supported by this device");

            return _urb.Property("mmConfig").Write(value);
        }

        /// <summary>
        /// Guards against use before Connect; it checks only that _urb is assigned, not that Init
        /// ran.
        /// </summary>
        private void InternalCheckInit()
        {
            if (_urb == null)
                throw new Exception("Driver Marker not init");
        }

        #region Implementation of IAsyncDisposable

        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Skips the Urb driver when Connect never ran, and marks the driver disposed either way.
        /// </summary>
        public async Task DisposeAsync()
        {
            if (_urb != null)
                await _urb.DisposeAsync();

            IsDisposed = true;
        }

        #endregion

        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public Task<MarkerConfigParam> ReadConfig()
        {
            InternalCheckInit();
            // WriteConfig writes the same configParam property that this reads.
            return _urb.Property("configParam").Read<MarkerConfigParam>();
        }

        public Task WriteConfig(MarkerConfigParam config)
        {
            InternalCheckInit();
            return _urb.Property("configParam").Write(config);
        }

        public Task<MarkerRealTimeTelemetry> ReadTelemetry()
        {
            InternalCheckInit();
            return _urb.Property("rtt").Read<MarkerRealTimeTelemetry>();
        }
    }
}

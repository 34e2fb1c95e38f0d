/*
 * Tracks one GSPN-1 device on the device map, matched by the vid and cid read from the uddb
 * service, and keeps a driver for it while it is connected. The constructor subscribes to map
 * change events and starts Refresh on a long-running task. Refresh first connects to any matching
 * device already listed, then asks the map service to rescan. OnEvent connects when a matching
 * device appears while none is held, and drops or updates the held device when events for its
 * virtual path arrive. Every state change is stored in State and also pushed through
 * DeviceOnState.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Guid;
using ElbeBex.UrbNet;

namespace ElbeBex.Mds.Drivers {

    public class GspnGenerator : IGenerator, IDisposable {
        private readonly Subject<ConnectionState> _deviceOnState = new Subject<ConnectionState>();
        private readonly IDisposable _deviceSubscribe;
        private readonly IUrbHost _host;
        private readonly IDeviceMapService _mapService;
        /// <summary>
        /// The device currently held, or null when there is none; OnEvent uses this to choose
        /// between connecting and handling removal or update.
        /// </summary>
        private ElbeBex.UrbNet.DeviceInfo _gspnInfo;
        private IGspn1 _driver;
        private readonly ProgressCallback _progress;
        private readonly int _vid;
        private readonly int _cid;

        public GspnGenerator(IUrbHost host, ProgressCallback progress = null) {
            // A null callback is replaced with a no-op, so later progress calls need no null
            // check.
            _progress = progress ?? ((m,d) => { });
            _host = host;
            var uddbNet = _host.IoC.Resolve<IUddbNetService>();
            _mapService = UrbNetService.Instance.CreateService<IDeviceMapService>();
            _vid = Gspn1Helper.GetGspn1DeviceVid(uddbNet);
            _cid = Gspn1Helper.GetGspn1DeviceCid(uddbNet);
            State = ConnectionState.Off;
            _deviceSubscribe = _mapService.OnDeviceMapChanged.Subscribe(OnEvent);
            // Initial discovery is not awaited, so State stays Off until Refresh has connected.
            Task.Factory.StartNew(Refresh, TaskCreationOptions.LongRunning);
        }

        public async Task Refresh() {
            await UpdateExistGenerators();
            await _mapService.RefeshDevices();//ищем новые устройства
        }

        private bool IsGspn(ElbeBex.UrbNet.DeviceInfo dev) {
            if (dev == null) {
                return false;
            }
            // A device matches only when both vid and cid match.
            return dev.Vid == _vid && dev.Cid == _cid;
        }

        private void OnEvent(DeviceMapEvent deviceMapEvent) {
            if (_gspnInfo == null) {
                if (!IsGspn(deviceMapEvent.NewInfo)) {
                    return;
                }
                // Connecting is awaited on a worker task, so On is published only after the driver
                // has been obtained. If that fails, State stays Off and the held device is cleared
                // so a later event can connect again.
                Task.Factory.StartNew(async () => {
                    try {
                        await CreateGspn(deviceMapEvent.NewInfo);
                    }
                    catch (Exception) {
                        _gspnInfo = null;
                        _driver = null;
                        return;
                    }
                    State = ConnectionState.On;
                    _deviceOnState.OnNext(ConnectionState.On);
                });
                return;
            }
            // While a device is held, only events whose old info is a GSPN at the same virtual
            // path (compared case-insensitively) are handled; a second GSPN appearing is ignored.
            if (!IsGspn(deviceMapEvent.OldInfo)) {
                return;
            }
            if (!string.Equals(_gspnInfo.VirtualPath, deviceMapEvent.OldInfo.VirtualPath,
                StringComparison.InvariantCultureIgnoreCase)) {
                return;
            }
            switch (deviceMapEvent.Type) {
                case DeviceMapEventType.RemoveDevice:
                    DeleteGspn();
                    State = ConnectionState.Off;
                    _deviceOnState.OnNext(ConnectionState.Off);
                    break;
                case DeviceMapEventType.InfoUpdated:
                    // An info update replaces the stored info but keeps the existing driver.
                    _gspnInfo = deviceMapEvent.NewInfo;
                    break;
            }
        }

        private async Task UpdateExistGenerators() {
            var devs = await _mapService.GetDevices();
            var generators = devs.Where(IsGspn).ToArray();
            if (generators.Any()) {
                // If a device is already held, for example one connected by OnEvent, this returns
                // without touching State.
                if (_gspnInfo != null) {
                    return;
                }
                try {
                    await CreateGspn(generators.First());
                }
                catch (Exception) {
                    _gspnInfo = null;
                    _driver = null;
                    return;
                }
                State = ConnectionState.On;
                _deviceOnState.OnNext(ConnectionState.On);
            }
            else {
                // Off is published whenever the listed devices contain no match.
                State = ConnectionState.Off;
                _deviceOnState.OnNext(ConnectionState.Off);
            }
        }

        private async Task CreateGspn(ElbeBex.UrbNet.DeviceInfo info) {
            _progress($"Подключаемся к {info.DisplayName} (путь: {info.VirtualPath})", 0);
            // The info is stored before the await, so while connecting OnEvent already treats the
            // device as held; callers clear it if the connection throws.
            _gspnInfo = info;
            _driver = await Gspn1Helper.GetGspn1(_host, _gspnInfo.VirtualPath);
            DeviceName = _gspnInfo.VirtualPath;
            _progress($"Подключение с {info.DisplayName} (путь: {info.VirtualPath}), успешно установлено", 0);
        }

        public string DeviceName { get; private set; }

        private void DeleteGspn() {
            _progress($"Связь с {_gspnInfo?.DisplayName} (путь: {_gspnInfo?.VirtualPath}), разорвана", 0);
            _gspnInfo = null;
            _driver = null;
        }

        public ConnectionState State { get; private set; }

        public IObservable<ConnectionState> DeviceOnState => _deviceOnState;

        public IGspn1 Driver => _driver;

        public async Task<string> GetSerialNumber() {
            // Requires a connected driver, because the URB is opened on the driver's virtual path.
            var urb = await UrbNetHelper.CreateAndInitUrb(UrbNetService.Instance, _driver.VirtualPath, "URB");
            var guidStruct = await urb.Property("ID").Read<UrbGuid>();
            // Number is zero-padded to three digits and appended to Year, so Number 7 gives Year
            // followed by 007; numbers above 999 are not cut.
            var result = guidStruct.Year + guidStruct.Number.ToString().PadLeft(3, '0');
            await urb.DisposeAsync();
            return result;
        }

        public void Dispose() {
            // Ends the map subscription first so no further events reach the subject being
            // disposed.
            _deviceSubscribe?.Dispose();
            _deviceOnState?.Dispose();
        }
    }

}

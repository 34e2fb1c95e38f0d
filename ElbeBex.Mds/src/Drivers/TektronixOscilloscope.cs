/*
 * Keeps a Tektronix oscilloscope connection up by polling. One sampler searches for devices while
 * no connected driver exists and opens the first one found. A second sampler lists VISA resources
 * while connected and checks that the open driver's resource name is still among them. Each check
 * moves a ConnectionIndicator up or down, State follows the indicator, and changes are pushed to
 * DeviceOnState subscribers. When the state falls to Disconnected the driver is disposed and
 * dropped, which lets the search resume. Both samplers and the background open share one
 * CancellationTokenSource, which Dispose cancels.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services;

namespace ElbeBex.Mds.Drivers
{
    public class TektronixOscilloscope : IOscilloscope
    {
        private readonly Subject<ConnectionState> _deviceOnState = new Subject<ConnectionState>();

        private readonly ProgressCallback _progress;

        private readonly TimeSpan _period = TimeSpan.FromSeconds(3);

        private TektronixDriver _driver;

        private readonly ConnectionIndicator _connectionIndicator = new ConnectionIndicator(3);

        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        /// <summary>
        /// Set by Connect before the driver is created and cleared when Open ends. It is volatile
        /// because it is written from the background open task.
        /// </summary>
        private volatile bool _opening;


        public TektronixOscilloscope(ProgressCallback progress = null)
        {
            _progress = progress ?? ((m, d) => { });
            // Downgrade is repeated until the indicator reports Disconnected, so polling starts
            // from that state whatever the indicator's initial state is.
            while (_connectionIndicator.State != ConnectionState.Disconnected)
            {
                _connectionIndicator.Downgrade();
            }
            State = ConnectionState.Disconnected;
            var deviceSearchSampler = new CallbackSampler<IEnumerable<DeviceInfo>>(TimeSpan.FromMilliseconds(100), _period, GetAvailableDevices, _cancel.Token);
            // Each sampler is disposed when _cancel is cancelled.
            _cancel.Token.Register(() => deviceSearchSampler?.Dispose());
            deviceSearchSampler.Subscribe(Connect, _cancel.Token);

            var connectionCheckSampler = new CallbackSampler<IEnumerable<string>>(TimeSpan.FromMilliseconds(100), _period, GetAvailableResources, _cancel.Token);
            _cancel.Token.Register(() => connectionCheckSampler?.Dispose());
            connectionCheckSampler.Subscribe(ConnectionCheck, _cancel.Token);
            
        }

        private Task<IEnumerable<string>> GetAvailableResources()
        {
            // With no driver or a Disconnected state, null is returned instead of querying VISA.
            // ConnectionCheck treats null as a failed check and downgrades.
            if (_driver == null || State == ConnectionState.Disconnected)
            {
                return Task.FromResult<IEnumerable<string>>(null);
            }
            return VisaInterface.GetAvailableResources(null);
        }

        private void Connect(Sample<IEnumerable<DeviceInfo>> sample)
        {
            if (sample.IsError || sample.Value == null) return;
            if (!sample.Value.Any()) return;

            // Only the first device found is used. A new driver is created before Open finishes,
            // so the check poller skips its check until Open ends.
            var oscilInfo = sample.Value.First();
            _opening = true;
            _driver = new TektronixDriver(_cancel.Token);

            // Open runs on a separate task so the sampler callback returns at once. If Open
            // throws, nothing after it runs: State stays Disconnected and only _opening is
            // cleared, so the next check downgrades and disposes this driver.
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    await _driver.Open(oscilInfo, _progress);
                    DeviceName = oscilInfo.Vendor + ". " + oscilInfo.Model;
                    // State is set to Connected directly and the indicator is raised once. Later
                    // checks move both up or down from there.
                    State = ConnectionState.Connected;
                    _deviceOnState.OnNext(State);
                    _connectionIndicator.Upgrade();
                }
                finally
                {
                    _opening = false;
                }
            }, _cancel.Token);

        }

        private Task<IEnumerable<DeviceInfo>> GetAvailableDevices()
        {
            // Returns null, which Connect ignores, while a driver exists and the state is not
            // Disconnected, so a live driver is not replaced.
            if (_driver != null && State != ConnectionState.Disconnected)
            {
                return Task.FromResult<IEnumerable<DeviceInfo>>(null);
            }
            return TektronixDriver.GetAvailableDevices(null);
        }

        private void ConnectionCheck(Sample<IEnumerable<string>> resources)
        {
            // Checks are skipped while Open runs, so a driver that is still opening is neither
            // downgraded nor disposed.
            if (_opening) return;
            if (resources.IsError || resources.Value == null)
            {
                _connectionIndicator.Downgrade();
            }
            else if (!resources.Value.Any())
            {
                _connectionIndicator.Downgrade();
            }
            else if (resources.Value.FirstOrDefault(a =>
                         a.Equals(_driver.DeviceInfo?.ResourceName, StringComparison.OrdinalIgnoreCase)) == null)
            {
                _connectionIndicator.Downgrade();
            }
            else
            {
                _connectionIndicator.Upgrade();
            }

            if (State != _connectionIndicator.State)
            {
                State = _connectionIndicator.State;
                _deviceOnState.OnNext(State);
            }

            // Only on Disconnected is the driver disposed and DeviceName cleared. Clearing _driver
            // lets GetAvailableDevices search again on the next poll.
            if (State != ConnectionState.Disconnected) return;

            _driver?.Dispose();
            DeviceName = "";
            _driver = null;

        }


        public string DeviceName { get; private set; }

        /// <summary>
        /// Both getters read through _driver without a null check, so they need an existing driver.
        /// </summary>
        public Task<string> GetSerialNumber() => Task.FromResult(_driver.DeviceInfo?.SerialNumber);
        public Task<string> GetModel() =>Task.FromResult( _driver.DeviceInfo?.Vendor +" "+ _driver.DeviceInfo?.Model);
        public ConnectionState State { get; private set; }
        public IObservable<ConnectionState> DeviceOnState => _deviceOnState;
        public TektronixDriver Driver => _driver;

        /// <summary>
        /// The subject and the driver are disposed before the token is cancelled. Cancelling then
        /// disposes both samplers through the registrations made in the constructor.
        /// </summary>
        public void Dispose()
        {
            _deviceOnState?.Dispose();
            _driver?.Dispose();
            _cancel?.Cancel();
            _cancel?.Dispose();
        }
    }
}

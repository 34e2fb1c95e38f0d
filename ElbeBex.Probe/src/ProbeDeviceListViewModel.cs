/*
 * Holds the list of probe devices shown as sources. Each added device becomes a
 * ProbeDeviceViewModel, which is activated as an item of this conductor and then started with
 * Init. Devices are added by virtual path, either directly or from a multi-select dialog filtered
 * to compatible devices not yet listed. RemoveItem disposes a device before deactivating and
 * closing it. Every device view model receives the same cancellation token.
 */
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using Caliburn.Micro;
using Net.Services;
using NLog;
using ElbeBex.DeviceBrowser;
using ElbeBex.View;

namespace ElbeBex.Probe
{
    public sealed class ProbeDeviceListViewModel : ConductorActiveWithEvents<ProbeDeviceViewModel>, IDisposable
    {
        private readonly CancellationToken _cancel;
        private readonly IUrbHost _host;
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public ProbeDeviceListViewModel(CancellationToken cancel, IUrbHost host)
        {
            _cancel = cancel;
            _host = host;

            // Register runs Dispose when the token is cancelled, or at once if it already is.
            cancel.Register(Dispose);

            DisplayName = ProbeRS.ProbeDeviceListViewModel_DisplayName_Sources;
            Execute.OnUIThread(() =>
            {
                Icon = Application.Current.FindResource("database");
            });
        }

        public object Icon { get; set; }

        /// <summary>
        /// A null device is ignored. Exceptions from construction, ActivateItem or Init are logged
        /// and shown in an error dialog. Failures inside the device's background initialisation
        /// never reach this catch; they appear on that device as IsError.
        /// </summary>
        public void AddDevice(DeviceInfo device)
        {
            if (device == null)
            {
                return;
            }

            try
            {
                _logger.Trace($"Begin AddDevice {device.DisplayName} [{device.VirtualPath}]");

                var vm = new ProbeDeviceViewModel(_host, device, _cancel) {Parent = this};

                ActivateItem(vm);

                vm.Init();
            }
            catch (Exception e)
            {
                _logger.Trace(e, $"Init error:{e.Message}");
                IoC.Get<IWindowManager>().ShowError(ProbeRS.Probe_Error,
                    string.Format(ProbeRS.ProbeWindowViewModel_AddDevice_Error, e.Message), e);
            }
        }

        public void AddDevice(string path)
        {
            var device = _host.GetMap().GetDevice(path);
            AddDevice(device);
        }

        public void SelectNewDevices()
        {
            var deviceInfoTcps = IoC.Get<IWindowManager>().ShowOpenMultipleDeviceDialog(
                ProbeRS.ProbeDeviceListViewModel_SelectNewDevices,
                DeviceFilter);

            if (deviceInfoTcps != null)
            {
                foreach (var device in deviceInfoTcps)
                {
                    AddDevice(device.VirtualPath);
                }
            }
        }

        /// <summary>
        /// Rejects incompatible devices and any path already present in Items, so the same device
        /// cannot be listed twice.
        /// </summary>
        private bool DeviceFilter(UrbNet.DeviceInfo info)
        {
            return CheckDeviceCompatibility(info)
                   && Items.All(e => e.DeviceInfo.VirtualPath != info.VirtualPath);
        }

        /// <summary>
        /// True when an ImplementIfc entry equals "PROBE" exactly, with case-sensitive comparison.
        /// </summary>
        public static bool CheckDeviceCompatibility(UrbNet.DeviceInfo info)
        {
            return info.ImplementIfc.Select(e => e).Any(e => e == "PROBE");
        }

        public void RemoveItem(ProbeDeviceViewModel device)
        {
            device.Dispose();
            DeactivateItem(device, true);
        }

        public void Dispose()
        {
        }
    }
}

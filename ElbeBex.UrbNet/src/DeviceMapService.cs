/*
 * Keeps a cache of DeviceInfo keyed by virtual path string, fed by the network map's topology
 * events, and republishes each cache change through the OnDeviceMapChanged observable. As a
 * DispatcherObject, the service ties the cache and refresh calls to the dispatcher of the thread
 * that created it, and public methods marshal work there with Dispatcher.InvokeAsync.
 * Callback-based map operations (refresh, ping) become Tasks through a long-running task that
 * blocks on an AutoResetEvent until the callback sets it. This keeps the wait off the dispatcher
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using ElbeBex.Core.Extentions;
using NLog;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class DeviceMapService : DispatcherObject, IDeviceMapService
    {
        private readonly iVirtualNet _defaultNet;
        private readonly Subject<DeviceMapEvent> _onDeviceMapChanged = new Subject<DeviceMapEvent>();

        private readonly Dictionary<string,DeviceInfo> _deviceInfoCache = new Dictionary<string, DeviceInfo>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public DeviceMapService(iVirtualNet defaultNet)
        {
            _defaultNet = defaultNet;
            _defaultNet.Map.ActiveMode = true;
            _defaultNet.Map.Event+= MapEvent;
        }

        public Task RefeshDevices()
        {
            // There is no timeout: the returned task finishes only when the map invokes the
            // refresh callback, which is passed in once RefreshDevices runs on the dispatcher.
            return Task.Factory.StartNew(() =>
            {
                var ev = new AutoResetEvent(false);
                Dispatcher.InvokeAsync(() => RefreshDevices(() => ev.Set()));
                ev.WaitOne();
            }, TaskCreationOptions.LongRunning);
        }

        private void RefreshDevices(Action onComplete)
        {
            // Throws InvalidOperationException when called off the dispatcher thread;
            // RefeshDevices reaches it through Dispatcher.InvokeAsync.
            VerifyAccess();
            _defaultNet.Map.refresh((iNetTopology topology) => onComplete());
        }

        public Task<DeviceInfo[]> GetDevices()
        {
            return Dispatcher.InvokeAsync(InternalGetDevices).Task;
        }

        /// <summary>
        /// Looks the path up in the map on the dispatcher, and if it is absent, pings that path,
        /// waits for the ping callback and looks again. A second miss throws
        /// DeviceNotFoundException with the path in the message, so the method never returns null.
        /// </summary>
        public async Task<DeviceInfo> GetDevice(string virtualPath)
        {
            var info = await Dispatcher.InvokeAsync(() => InternalGetDevice(virtualPath));
            if (info == null)
            {
                await InternalPing(virtualPath);
                info = await Dispatcher.InvokeAsync(() => InternalGetDevice(virtualPath));
            }
            if (info == null)
            {
                throw new DeviceNotFoundException("Device not found. VirtualPath:{0}".FormatWith(virtualPath));
            }
            return info;
        }

        private Task InternalPing(string virtualPath)
        {
            return Task.Factory.StartNew(() =>
            {
                var ev = new AutoResetEvent(false);
                // The ping is issued from the pool thread, not the dispatcher. The callback's
                // result is ignored and only releases the wait.
                _defaultNet.Map.ping(new NetPath(virtualPath),
                    (iNetTopology sender, NetPath path, iRemoteDevice result) => ev.Set());
                ev.WaitOne();
            }, TaskCreationOptions.LongRunning);
        }

        private DeviceInfo InternalGetDevice(string virtualPath)
        {
            // Reads the map itself, not the cache, so GetDevice can find a device for which no
            // DeviceAdded event has arrived.
            var device = _defaultNet.Map.getDevice(new NetPath(virtualPath));
            if(device==null)
                return null;
            return new DeviceInfo(device);
        }         

        public IObservable<DeviceMapEvent> OnDeviceMapChanged {
            get { return _onDeviceMapChanged; }
        }

        public Task RefreshDevice(string virtualPath)
        {
            return InternalPing(virtualPath);
        }

        private DeviceInfo[] InternalGetDevices()
        {
            VerifyAccess();
            // Returns a snapshot array, so later cache changes do not alter an array already
            // returned.
            return _deviceInfoCache.Select(a => a.Value).ToArray();
        }

        private void UpdateDevice(iRemoteDevice dev)
        {
            var sVirtualPath = dev.VirtualPath.ToString();
            // Updates for paths not in the cache are dropped, so no InfoUpdated event is raised
            // for a device that was never added.
            if (!_deviceInfoCache.ContainsKey(sVirtualPath))
                return;
            var newInfo = new DeviceInfo(dev);
            var oldInfo = _deviceInfoCache[sVirtualPath];
            _deviceInfoCache[sVirtualPath] = newInfo;
            // Subject.OnNext calls subscribers synchronously, on the thread that raised the map
            // event, before MapEvent returns.
            _onDeviceMapChanged.OnNext(new DeviceMapEvent(DeviceMapEventType.InfoUpdated, oldInfo, newInfo));
        }

        private void AddDevice(iRemoteDevice dev)
        {
            var sVirtualPath = dev.VirtualPath.ToString();
            // A repeated DeviceAdded for a cached path becomes an update. Subscribers see
            // InfoUpdated instead of a second AddDevice, and Dictionary.Add never meets a
            // duplicate key.
            if (_deviceInfoCache.ContainsKey(sVirtualPath))
            {
                UpdateDevice(dev);
                return;
            }
            var newInfo = new DeviceInfo(dev);
            _deviceInfoCache.Add(sVirtualPath,newInfo);
            _onDeviceMapChanged.OnNext(new DeviceMapEvent(DeviceMapEventType.AddDevice, null, newInfo));
            }

        private void RemoveDevice(iRemoteDevice dev)
        {
            var sVirtualPath = dev.VirtualPath.ToString();
            // Removing an unknown path does nothing and raises no event.
            if (_deviceInfoCache.ContainsKey(sVirtualPath))
            {
                var oldInfo = _deviceInfoCache[sVirtualPath];
                _deviceInfoCache.Remove(sVirtualPath);
                _onDeviceMapChanged.OnNext(new DeviceMapEvent(DeviceMapEventType.RemoveDevice, oldInfo, null));
            }
        }


        /// <summary>
        /// Any event id not listed here throws ArgumentOutOfRangeException inside the map's event
        /// callback. The synopsis and refresh progress events are accepted but deliberately do nothing.
        /// </summary>
        private void MapEvent( iNetTopology sender,  iRemoteDevice dev,  eTopologyEvent eventID,  int arg)
        {
            _logger.Trace("Device map event [{0}]:{1}", eventID, dev);
            switch (eventID)
            {
                case eTopologyEvent.DeviceAdded:
                    AddDevice(dev);
                break;
                case eTopologyEvent.DeviceDroped:
                    RemoveDevice(dev);
                break;
                case eTopologyEvent.DeviceUpdated:
                case eTopologyEvent.DeviceCardUpdated:
                case eTopologyEvent.AbsPathUpdated:
                case eTopologyEvent.InfraUpdated:
                    UpdateDevice(dev);
                break;
                case eTopologyEvent.SynopsisUpdated:
                case eTopologyEvent.RefreshStart:
                case eTopologyEvent.RefreshComplete:
                return;
                default:
                throw new ArgumentOutOfRangeException("eventID");
            }
        }

        public bool IsDisposed { get; set; }
        public Task DisposeAsync()
        {
            return Task.Factory.StartNew(() => { });
        }

        public Task DisposeOnceAsync()
        {
            IsDisposed = true;
           return Task.Factory.StartNew(() => { });
        }
    }
}

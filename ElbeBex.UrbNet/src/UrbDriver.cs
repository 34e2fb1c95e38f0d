/*
 * Wraps one remote client interface of a network device. Init or InitNotExist binds the interface
 * on the dispatcher thread and records its title, its description and the names of its methods and
 * properties. Method and Property then hand out wrappers, each created on first request and cached
 * by name. All access to the interface runs through this object's Dispatcher, and Init must finish
 * before Method or Property is called, since the interface field is null until then. DisposeAsync
 * marks the driver disposed and disposes each cached wrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Desc;
using NLog;

namespace ElbeBex.UrbNet
{
    using ElbeBex.Core.Extentions;

    // Драйвер УРБ без поддержки конфигурации и дампа. Только методы и параметры
    public class UrbDriver : DispatcherObject, IUrbDriver
    {
        private readonly iVirtualNet _net;
        private readonly iVirtualDevice _clientDevice;
        private readonly iUser _user;
        private iRemoteClientInterface _ifc;
        /// <summary>
        /// Cache of method wrappers keyed by name. A null result is stored as well, so a repeated
        /// request for a name the interface lacks returns null without asking the interface again.
        /// </summary>
        private readonly Dictionary<string, IUrbMethod> _methods = new Dictionary<string, IUrbMethod>();
        private readonly Dictionary<string, IUrbProperty> _props = new Dictionary<string, IUrbProperty>();
        /// <summary>
        /// Guards both caches inside the dispatcher callbacks of Method and Property.
        /// </summary>
        private readonly object _sync = new object();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        public UrbDriver(iVirtualNet net, iVirtualDevice clientDevice, iUser user)
        {
            _net = net;
            _clientDevice = clientDevice;
            _user = user;
        }

        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            return Dispatcher.InvokeAsync(() =>
            {
                _logger.Trace("{0} dispose async", this);
                IsDisposed = true;
                // Cached entries can be null when the interface lacked the name; such an entry
                // is skipped here.
                _methods.ForEach(a => a.Value?.Dispose());
                _props.ForEach(a => a.Value?.Dispose());
            }).Task;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public Task Init(string devicePath, string ifcName)
        {
            return Dispatcher.InvokeAsync(() => InternalInit(devicePath, ifcName, null)).Task;
        }

        /// <summary>
        /// Builds the interface directly from the address and the given vid, without looking the
        /// device up in the network map.
        /// </summary>
        public Task InitNotExist(string devicePath, string ifcName, int vid)
        {
            return Dispatcher.InvokeAsync(() => InternalInit(devicePath, ifcName, vid)).Task;
        }

        /// <summary>
        /// A null vid selects the map lookup; a vid selects the factory path. Either path throws if
        /// it cannot produce an interface.
        /// </summary>
        private void InternalInit(string virtualPath, string ifcName, int? vid)
        {
            if (virtualPath == null)
            {
                throw new ArgumentNullException(nameof(virtualPath));
            }

            if (ifcName == null)
            {
                throw new ArgumentNullException(nameof(ifcName));
            }

            // Throws unless running on this object's dispatcher thread; both public entry points
            // satisfy this by going through InvokeAsync.
            VerifyAccess();
            // Set before any lookup, so VirtualPath keeps the new value even when the lookup below
            // throws.
            VirtualPath = virtualPath;
            if (!vid.HasValue)
            {
                var device = _net.Map.getDevice(new NetPath(virtualPath));
                if (device == null)
                {
                    throw new DeviceNotFoundException();
                }

                // A device found in the map but lacking a description is treated the same as a
                // missing device.
                if (device.Description == null)
                {
                    throw new DeviceNotFoundException();
                }

                _ifc = device.getClientInterface(ifcName, _clientDevice, _user);
                if (_ifc == null)
                {
                    throw new InterfaceNotFoundException();
                }
            }
            else
            {
                _ifc = RemoteInterfaceFactory.create(_clientDevice, new MailAddress(new NetPath(virtualPath)), vid.Value,
                    ifcName, _user);
                if (_ifc == null)
                {
                    throw new InterfaceNotFoundException();
                }

                // Only on this path is the interface given the client device's Point.
                _ifc.Interface.Point = _clientDevice.Point;
            }

            Title = _ifc.Interface.Description.Title;
            Description = _ifc.Interface.Description.Text;

            // загрузка информации про методы и свойства
            Methods = _ifc.Interface.Methods.Items.Select(a => a.Description.Name).ToArray();
            // Both name lists are snapshots taken at init. Method and Property still accept names
            // outside these lists, and return null for any name the interface does not provide.
            Properties = _ifc.Interface.Properties.Items.Select(a => a.Description.Name).ToArray();
        }

        public IEnumerable<string> Methods { get; private set; }

        public IUrbMethod Method(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            // Synchronous Invoke; the lock is taken only on the dispatcher thread: a caller
            // already on the dispatcher thread runs inline, a caller on another thread blocks
            // until the dispatcher is free.
            return Dispatcher.Invoke(() =>
            {
                lock (_sync)
                {
                    if (!_methods.TryGetValue(name, out IUrbMethod ret))
                    {
                        // The wrapper is created and added under the lock, so two requests for the
                        // same name produce one cache entry.
                        ret = InternalCreateMethod(name);
                        _methods.Add(name, ret);
                    }

                    return ret;
                }
            });
        }

        private IUrbMethod InternalCreateMethod(string name)
        {
            VerifyAccess();
            // A null command means the interface has no method of this name, and that null is what
            // gets cached.
            var cmd = _ifc.call(name);
            if (cmd != null)
            {
                return new UrbMethod(cmd);
            }

            return null;
        }

        public IEnumerable<string> Properties { get; private set; }

        public string VirtualPath { get; private set; }

        public IUrbProperty Property(string name)
        {
            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            return Dispatcher.Invoke(() =>
            {
                lock (_sync)
                {
                    if (!_props.TryGetValue(name, out IUrbProperty ret))
                    {
                        ret = InternalCreateProperty(name);
                        _props.Add(name, ret);
                    }

                    return ret;
                }
            });
        }

        private IUrbProperty InternalCreateProperty(string name)
        {
            VerifyAccess();
            var getter = _ifc.get(name);
            var setter = _ifc.set(name);
            // Both accessors are required. If either is null, the method returns null and that
            // null is cached.
            if (getter != null && setter != null)
            {
                return new UrbProperty(getter, setter);
            }

            return null;
        }
    }
}

/*
 * Wraps a URB driver opened on a device's CPX interface to read and write the complex
 * configuration and to reboot the device. It also exposes complex types and device types taken
 * from the profile manager and the default virtual net. Complex types are built once, in the
 * constructor, while device types are rebuilt on every call. Init must complete before Read, Write
 * or Reboot, which all use the driver it creates. CpxDriverFactory builds a new CpxDriver for each
 * Create call.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;

namespace ElbeBex.UrbNet
{
    public class CpxDriver : ICpxDriver
    {
        private readonly IUrbNetService _urbNet;
        private readonly iVirtualNet _defaultNet;
        private IUrbDriver _cpx;
        private ComplexType[] _defaults;

        public CpxDriver(IUrbNetService urbNet, iVirtualNet defaultNet)
        {
            _urbNet = urbNet;
            _defaultNet = defaultNet;
            // This snapshot is the only call to UpdateProfiles, so profiles added later are not
            // returned by GetComplexTypes.
            _defaults = UpdateProfiles();
        }

        private ComplexType[] UpdateProfiles()
        {
            ComplexProfileManager cm = ProfileManager.Instance.getProfile<ComplexProfileManager>();
            var list = cm.Profiles.Select(item => new ComplexType(item, _defaultNet)).ToList();
            return list.ToArray();
        }

        public async Task Init(string devicePath)
        {
            _cpx = UrbNetHelper.GetUrb(_urbNet);
            await _cpx.Init(devicePath, "CPX");
        }

        public bool IsDisposed { get; private set; }

        public async Task DisposeAsync()
        {
            if (_cpx != null)
                await _cpx.DisposeAsync();
            IsDisposed = true;
        }

        public ComplexType[] GetComplexTypes()
        {
            return _defaults;
        }


        /// <summary>
        /// Read and Write both go through the same "complex" property of the driver opened in Init.
        /// </summary>
        public Task<ComplexInfo> Read()
        {
            return _cpx.Property("complex").Read<ComplexInfo>();
        }

        public Task Write(ComplexInfo value)
        {
            return _cpx.Property("complex").Write(value);
        }


        public DeviceTypeInfo[] GetDeviceTypes()
        {
            return _defaultNet.Library.Devices.Select(a => new DeviceTypeInfo(a)).ToArray();
        }

        public async Task Reboot()
        {
            // After the reboot call, the calling thread is blocked for five seconds before the
            // task completes.
            await _cpx.Method("reboot").Call(null);
            Thread.Sleep(TimeSpan.FromSeconds(5));
        }
    }

    public class CpxDriverFactory : INetServiceFactory
    {
        public bool IsDisposed { get; private set; }
        public Task DisposeAsync()
        {
            // The flag is set on a thread-pool task, so IsDisposed becomes true only once that
            // task has run.
            return Task.Factory.StartNew(() => 
                IsDisposed = true);
        }

        public Type ServiceType { get { return typeof(ICpxDriver); } }

        public INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice)
        {
            return new CpxDriver(urbNet, defaultNet);
        }
    }
}

/*
 * Extension methods on IUrbNetService. Most are typed shortcuts that request a service by its
 * interface, and a few also await an Init call before returning the service. Others add USB,
 * serial or UDP ports, load settings, or poll the device map until a matching device appears.
 * RegisterDefaultService registers the set of factories that the typed requests draw on.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Core.Extentions;

namespace ElbeBex.UrbNet
{
    public static class UrbNetHelper
    {
        public static IDeviceMapService GetMap(this IUrbNetService svc)
        {
            return svc.CreateService<IDeviceMapService>();
        }

        public static IInfraDeviceMapService GetInfraMap(this IUrbNetService svc)
        {
            return svc.CreateService<IInfraDeviceMapService>();
        }

        public static IUrbDriver GetUrb(this IUrbNetService svc)
        {
            return svc.CreateService<IUrbDriver>();
        }

        /// <summary>
        /// Returns the driver only after Init completes. If Init throws, for instance because the
        /// device or interface is not found, the returned task faults and no driver is handed out.
        /// </summary>
        public static async Task<IUrbDriver> CreateAndInitUrb(this IUrbNetService svc, string devicePath, string ifcName)
        {
            var driver = svc.CreateService<IUrbDriver>();
            await driver.Init(devicePath, ifcName);
            return driver;
        }

        public static ICfgDumpService GetCfgDump(this IUrbNetService svc)
        {
            return svc.CreateService<ICfgDumpService>();
        }

        public static ICfgComplexService GetCfgComplex(this IUrbNetService svc)
        {
            return svc.CreateService<ICfgComplexService>();
        }

        public static IEventService GetEvents(this IUrbNetService svc)
        {
            return svc.CreateService<IEventService>();
        }

        public static IRcuDriver GetRcu(this IUrbNetService svc)
        {
            return svc.CreateService<IRcuDriver>();
        }

        public static IDMEDriver GetDme(this IUrbNetService svc)
        {
            return svc.CreateService<IDMEDriver>();
        }

        public static ILOCDriver2 GetLOC(this IUrbNetService svc)
        {
            return svc.CreateService<ILOCDriver2>();
        }

        public static IFFM2Driver GetFFM(this IUrbNetService svc)
        {
            return svc.CreateService<IFFM2Driver>();
        }

        public static IGLIDEDriver2 GetGLIDE(this IUrbNetService svc)
        {
            return svc.CreateService<IGLIDEDriver2>();
        }

        public static IDME2Driver GetDME2(this IUrbNetService svc)
        {
            return svc.CreateService<IDME2Driver>();
        }

        /// <summary>
        /// Requests the same IDME2Driver service as GetDME2.
        /// </summary>
        public static IDME2Driver GetDME22(this IUrbNetService svc)
        {
            return svc.CreateService<IDME2Driver>();
        }

        public static IPacketTracerService GetPacketTracer(this IUrbNetService svc)
        {
            return svc.CreateService<IPacketTracerService>();
        }

        public static ICpxDriver GetCpx(this IUrbNetService svc)
        {
            return svc.CreateService<ICpxDriver>();
        }

        public static IRtcDriver GetRtc(this IUrbNetService svc)
        {
            return svc.CreateService<IRtcDriver>();
        }

        public static IMarkerDriver GetMarker(this IUrbNetService svc)
        {
            return svc.CreateService<IMarkerDriver>();
        }

        /// <summary>
        /// The returned driver has already been initialised with the given path and RCU driver.
        /// </summary>
        public static async Task<IVorDriver> GetVor(this IUrbNetService svc, string path, IRcuDriver rcu)
        {
            var vor = svc.CreateService<IVorDriver>();
            await vor.Init(path, rcu);
            return vor;
        }

        public static IIndicationPanelService GetIndicationPanel(this IUrbNetService svc)
        {
            return svc.CreateService<IIndicationPanelService>();
        }

        public static IUddbInfoService GetUddbService(this IUrbNetService svc)
        {
            return svc.CreateService<IUddbInfoService>();
        }

        public static async Task<IPCDriver> CreateAndInitPcDriver(this IUrbNetService svc, string devicePath)
        {
            var driver = svc.CreateService<IPCDriver>();
            await driver.Init(devicePath);
            return driver;
        }

        public static Task AddUsb(this IUrbNetService svc, string direction = null)
        {
            // USB passes no port name. Serial passes the port name and UDP the connection string
            // in that same position.
            return svc.AddPort(new PortSettings(direction, "USB", null, true, "USB"));
        }

        public static Task AddSerial(this IUrbNetService svc, string name, string direction = null)
        {
            return svc.AddPort(new PortSettings(direction, "Serial", name, true, "USB"));
        }

        public static Task AddUdp(this IUrbNetService svc, string connection, string direction = null)
        {
            return svc.AddPort(new PortSettings(direction, "UDP", connection, true, "USB"));
        }

        /// <summary>
        /// Packs the path, serial number and language into UrbNetSettings, with the language
        /// defaulting to "ru" and null passed as the second argument.
        /// </summary>
        public static Task Load(this IUrbNetService svc, string uddbPath, uint serialNumber, string lang = "ru")
        {
            return svc.Load(new UrbNetSettings(uddbPath, serialNumber, lang), null);
        }

        /// <summary>
        /// Uses the map of UrbNetService.Instance rather than svc. The loop reads the device list
        /// and returns the first device the predicate accepts. Otherwise it awaits a refresh and
        /// reads the list again. There is no timeout or cancellation, so a device that never
        /// appears leaves the task pending forever.
        /// </summary>
        public static async Task<DeviceInfo> WaitFirstDevice(this IUrbNetService svc, Func<DeviceInfo, bool> predicate)
        {
            var map = UrbNetService.Instance.GetMap();
            while (true)
            {
                var devices = await map.GetDevices();
                var dev = devices.FirstOrDefault(predicate);
                if (dev != null)
                {
                    return dev;
                }

                await map.RefeshDevices();
            }
        }

        /// <summary>
        /// Only the non-null criteria are applied, and all of them must hold. For example, path "A"
        /// with vid 3 matches only a device with both. With every criterion null, the first listed
        /// device is returned.
        /// </summary>
        public static async Task<DeviceInfo> WaitFirstDevice(this IUrbNetService svc, string path = null, string sn = null,
            int? vid = null, string ifc = null)
        {
            var map = UrbNetService.Instance.GetMap();
            while (true)
            {
                var devices = await map.GetDevices();
                var where = devices.AsEnumerable();
                if (path != null)
                {
                    where = where.Where(a => a.VirtualPath == path);
                }

                if (sn != null)
                {
                    where = where.Where(a => a.SN == sn);
                }

                if (ifc != null)
                {
                    where = where.Where(a => a.ImplementIfc.Contains(ifc));
                }

                // Lifted nullable equality: a device whose Vid is null never equals a non-null
                // vid.
                if (vid != null)
                {
                    where = where.Where(a => a.Vid == vid);
                }

                var dev = where.FirstOrDefault();
                if (dev != null)
                {
                    return dev;
                }

                await map.RefeshDevices();
            }
        }

        /// <summary>
        /// Blocks the calling thread for up to millisecondsTimeout, 30000 ms by default, and
        /// returns null on timeout. The polling task keeps running after that. If the wait task
        /// faults, Wait throws instead of returning.
        /// </summary>
        public static DynamicDevice GetDynamicDevice(this IUrbNetService svc, string path = null, string sn = null,
            int? vid = null, string ifc = null, int millisecondsTimeout = 30000)
        {
            var task = svc.WaitFirstDevice(path, sn, vid, ifc);
            if (!task.Wait(millisecondsTimeout))
            {
                return null;
            }

            // Only the virtual path of the found device is carried into the DynamicDevice.
            return new DynamicDevice(task.Result.VirtualPath);
        }

        /// <summary>
        /// Registers one factory object per service type, twenty in all.
        /// </summary>
        public static void RegisterDefaultService(this IUrbNetService svc)
        {
            svc.RegisterService(new DeviceMapFactory());
            svc.RegisterService(new InfraDeviceMapFactory());
            svc.RegisterService(new UrbDriverFactory());
            svc.RegisterService(new CfgDumpFactory());
            svc.RegisterService(new EventServiceFactory());
            svc.RegisterService(new RcuDriverFactory());
            svc.RegisterService(new DMEDriverFactory());
            svc.RegisterService(new CfgComplexServiceFactory());
            svc.RegisterService(new LOCDriverFactory());
            svc.RegisterService(new GLIDEDriverFactory());
            svc.RegisterService(new FFMDriverFactory());
            svc.RegisterService(new DME2DriverFactory());
            svc.RegisterService(new PacketTracerServiceFactory());
            svc.RegisterService(new CpxDriverFactory());
            svc.RegisterService(new RtcDriverFactory());
            svc.RegisterService(new MarkerDriverFactory());
            svc.RegisterService(new IndicationPanelFactory());
            svc.RegisterService(new UddbInfoFactory());
            svc.RegisterService(new PCDriverFactory());
            svc.RegisterService(new VorDriverFactory());
        }
    }
}

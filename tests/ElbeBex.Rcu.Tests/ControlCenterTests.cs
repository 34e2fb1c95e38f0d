using System;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Runtime.CompilerServices;
using ElbeBex.Core;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Xunit;
using Tests.Shared;
using Instance = Tormeno.Net.Desc.Instance;

namespace ElbeBex.Rcu.Tests
{
    /// <summary>
    /// The control centre's windows on the complexes of the stand-in (ComplexNet): the link is
    /// offered for the complex, then the window's Init and its first ticks read through 027's
    /// drivers. Each driver's Init reaches the device through UrbNetService, a WPF DispatcherObject
    /// that does not load here; the tests give the driver the connection (NetUrb) its Init would
    /// open, in the field Init sets, and run the driver's own reads from there.
    /// </summary>
    public class ControlCenterTests : IClassFixture<ComplexNet>
    {
        readonly ComplexNet net;

        public ControlCenterTests(ComplexNet net)
        {
            this.net = net;
        }

        /// <summary>
        /// ControlCenterDeviceLink.CheckDevice for the device the map knows at the path, the link
        /// given the user service and its own CID list.
        /// </summary>
        bool Offered(string path) => DeviceLinks.offered<ControlCenterDeviceLink>(net.Net, path, new OpenRcuPermission(), "_authService",
            link => Set(link, "_implementedDeviceCid", ImplementedDeviceCid()));

        /// <summary>
        /// The link's _implementedDeviceCid as its constructor fills it: the constructor (which does
        /// not run here) stores the array its initializer compiles to (newarr, dup, ldtoken of the
        /// data, InitializeArray), and the same data fills the array here.
        /// </summary>
        static int[] ImplementedDeviceCid()
        {
            var ctor = typeof(ControlCenterDeviceLink).GetConstructors().Single();
            var il = ctor.GetMethodBody().GetILAsByteArray();
            var at = Enumerable.Range(0, il.Length - 10).First(i => il[i] == 0x8D && il[i + 5] == 0x25 && il[i + 6] == 0xD0);
            var data = ctor.Module.ResolveField(BitConverter.ToInt32(il, at + 7));
            var cids = new int[data.FieldType.StructLayoutAttribute.Size / sizeof(int)];
            RuntimeHelpers.InitializeArray(cids, data.FieldHandle);
            return cids;
        }

        static void Set(object target, string name, object value)
        {
            var field = target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance);
            if (field != null)
                field.SetValue(target, value);
            else
                target.GetType().GetProperty(name).SetValue(target, value);
        }

        static object Get(object target, string name)
        {
            return target.GetType().GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(target);
        }

        NetUrb Urb(string path, string ifc)
        {
            var urb = new NetUrb(net.Net, net.Client, net.Factory);
            net.Pump(urb.Init(path, ifc));
            return urb;
        }

        /// <summary>RcuDriver.Init: the complex's RCU_C and its Status (the tests read it instead of the poll).</summary>
        RcuDriver Rcu(string path)
        {
            var rcu = new RcuDriver();
            var urb = Urb(path, "RCU_C");
            Set(rcu, "_urbIfc", urb);
            Set(rcu, "_statusProp", urb.Property("Status"));
            return rcu;
        }

        /// <summary>PCDriver.Init (KitStatViewModel): the complex's PC and its KitStatSec.</summary>
        IPCDriver Pc(string path)
        {
            var pc = (IPCDriver)new PCDriverFactory().Create(null, null, null, null);
            var urb = Urb(path, "PC");
            Set(pc, "_pcUrbDriver", urb);
            Set(pc, "_kitStatSecProp", urb.Property("KitStatSec"));
            return pc;
        }

        /// <summary>ActiveDeviceSwitcher.Init: each kit's device opened by its VID at the complex's path and the kit's direction.</summary>
        ActiveDeviceSwitcher Kits(object driver, string field, string path, string first, string second, string ifc, int vid)
        {
            var switcher = (ActiveDeviceSwitcher)Get(driver, field);
            foreach (var (name, dir) in new[] { ("_firstKit", first), ("_secondKit", second) })
            {
                var urb = new NetUrb(net.Net, net.Client, net.Factory);
                net.Pump(urb.InitNotExist(path + dir, ifc, vid));
                Set(switcher, name, urb);
            }
            return switcher;
        }

        /// <summary>
        /// The complex's configuration store. The window opens it with CfgComplexDevice.Open, which
        /// reaches the device through UrbNetService and so does not load here (WPF's WindowsBase):
        /// here the store is made from the complex's profile as the Cfg tool's
        /// CfgComplexDevice.CreateNew makes it, and the CFG connection, the card Open reads and the
        /// records are set into the CfgComplexDevice.
        /// </summary>
        CfgComplexDevice Cfg(string path, int cid)
        {
            var urb = Urb(path, "CFG");
            var records = CfgComplexRecordInfo.BuildComplexRecords(cid);
            net.Pump(urb.Method("removeRepo").CallWithArgs(0));
            net.Pump(urb.Method("createRepo").CallWithArgs(0, records.Length, cid, 1));
            var create = urb.Method("create");
            foreach (var record in records)
            {
                var args = create.CreateArgs();
                args.Value.desc.address = record.Index;
                args.Value.desc.map = record.Map;
                args.Value.desc.name = record.ParamName;
                ((VariantInstance)args.getItem("data")).castFrom(record.ValueType.instantiate());
                Assert.Equal(ResultCodeEnum.Ok, net.Pump(create.CallWithResult<CfgResultCode>(args)).Value);
            }
            net.Pump(urb.Method("apply").Call());

            var card = net.Pump(urb.Method("getRepositoryCard").CallWithArgs<CfgRepoCardResult>(0));
            var cfg = new CfgComplexDevice();
            Set(cfg, "_cfgIfc", urb);
            Set(cfg, "Records", records);
            Set(cfg, "Card", card);
            return cfg;
        }

        [Fact]
        public void Localizer_window_reads_its_status_channel_limits_monitors_modulators_and_work_time()
        {
            const string path = ComplexNet.LocPath;
            Assert.True(Offered(path));

            // ILSWindowViewModelBase.Init: the configuration, the RCU, then LOCDriver2.Init over both.
            var cfg = Cfg(path, 288);
            var rcu = Rcu(path);
            var loc = new LOCDriver2();
            Set(loc, "_cfg", cfg);
            var switchers = new[]
            {
                Kits(loc, "_monDevSwitcher", path, "3", "4", "MonDevILS2", 295),
                Kits(loc, "_locModWideSwitcher", path, "5", "6", "LocModV13", 292),
                Kits(loc, "_locModNarrowSwitcher", path, "1", "2", "LocModV13", 292),
            };
            // The RCU poll's status picks each switcher's active kit: kit 1 (the stand-in's default).
            var status = net.Pump(rcu.ReadStatus());
            Assert.Equal(KitStateEnum.Active, status.Kit1.State.Value);
            foreach (var switcher in switchers)
                switcher.OnNext(status);

            // InitRttChannels and UpdateChannelsLimits: a row per channel, named and limited by its record.
            Assert.Equal(21, loc.GetChannelsCount());
            Assert.Equal("Channel 20", loc.GetChannelDisplayName(20));
            var limits = net.Pump(loc.ReadAllLimits());
            Assert.Equal(21, limits.Length);
            Assert.All(limits, Assert.NotNull);
            // A limit the editor writes (WriteLimits) reads back from the complex's configuration.
            limits[3].SDMNarrow = new RttLimits(1.5, 2.5, 3.5);
            net.Pump(loc.WriteLimits(3, limits[3]));
            Assert.Equal(3.5, net.Pump(loc.ReadLimits(3)).SDMNarrow.Max, 3);

            // UpdateChannelRtt: the channels of the active kit's monitor.
            net[path + "3"].getInterface("MonDevILS2").set("ChannelsSDM", "[{narr: 40, wide: 41}]");
            net[path + "4"].getInterface("MonDevILS2").set("ChannelsSDM", "[{narr: 10, wide: 11}]");
            var sdm = net.Pump(loc.GetSDMRtt());
            Assert.Equal((40.0, 41.0), (sdm[0].Narrow, sdm[0].Wide));
            Assert.NotNull(net.Pump(loc.GetDDMRtt()));
            Assert.NotNull(net.Pump(loc.GetMAGRtt()));

            // UpdateLocModRtt: the modulators of both kits, the active one first.
            foreach (var (dir, ddm) in new[] { ("1", 0.1), ("2", 0.2), ("5", 0.5), ("6", 0.6) })
                net[path + dir].getInterface("LocModV13").set("rtt", "{Ddm: " + ddm.ToString(System.Globalization.CultureInfo.InvariantCulture) + "}");
            Assert.Equal(0.1, net.Pump(loc.GetLocModNarrowActiveRtt()).Ddm, 3);
            Assert.Equal(0.2, net.Pump(loc.GetLocModNarrowPassiveRtt()).Ddm, 3);
            Assert.Equal(0.5, net.Pump(loc.GetLocModWideActiveRtt()).Ddm, 3);
            Assert.Equal(0.6, net.Pump(loc.GetLocModWidePassiveRtt()).Ddm, 3);

            // InitKitStat: the kits' work time.
            net[path].getInterface("PC").set("KitStatSec", "{kit1_work_time: 95400, kit2_work_time: 60}");
            var kits = net.Pump(Pc(path).ReadKitStat());
            Assert.Equal((TimeSpan.FromHours(26.5), TimeSpan.FromMinutes(1)), (kits.Kit1WorkTime, kits.Kit2WorkTime));
        }

        [Fact]
        public void DME_window_reads_its_status_work_time_and_the_active_kits_telemetry()
        {
            const string path = ComplexNet.DmePath;
            Assert.True(Offered(path));

            // DmeWindowViewModel.Init: the RCU, the kits' work time, then DMEDriver.Init.
            var rcu = Rcu(path);
            var status = net.Pump(rcu.ReadStatus());
            Assert.Equal(KitStateEnum.Active, status.Kit1.State.Value);
            net[path].getInterface("PC").set("KitStatSec", "{kit1_work_time: 3600, kit2_work_time: 7200}");
            Assert.Equal(TimeSpan.FromHours(2), net.Pump(Pc(path).ReadKitStat()).Kit2WorkTime);

            var dme = new DMEDriver();
            Kits(dme, "_switcher", path, "2", "1", "ContrDME", 0x112).OnNext(status);
            net[path + "2"].getInterface("ContrDME").set("realTimeTelemetry", "{powerPUM: 300, vswr: 1.25, pulseWidth: 3.5, tDelay: {tDelay_6: 50.25}}");
            net[path + "1"].getInterface("ContrDME").set("realTimeTelemetry", "{powerPUM: 100}");

            // The poll's tick reads the active kit's telemetry for the window's streams.
            var read = ((IObservable<Instance>)Get(dme, "_rtt")).FirstAsync().ToTask();
            dme.GetType().GetMethod("UpdateTelemetryTick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(dme, new object[] { 0L });
            var rtt = net.Pump(read);
            Assert.NotNull(rtt);
            Assert.Equal(300, (int)rtt.getItem("powerPUM").Value);
            Assert.Equal(1.25, (double)rtt.getItem("vswr").Value, 3);
            Assert.Equal(3.5, (double)rtt.getItem("pulseWidth").Value, 3);
            Assert.Equal(50.25, (double)rtt.getItem("tDelay").getItem("tDelay_6").Value, 3);
        }
    }
}

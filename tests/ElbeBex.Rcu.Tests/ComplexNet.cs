using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using Net.Services;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

// 029's validator registry is one static dictionary and Ouroboros one per thread: two fixtures compiling
// at once would race on it, so this assembly runs its tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeBex.Rcu.Tests
{
    /// <summary>
    /// The shipped descriptions (uddb/) compiled once, 030's NetManager over them with a ticker the
    /// tests step, and a net "NET" with two complexes of the older RCU centre put up by the device
    /// stand-in (stubs/Devices), as `bind_device` does: the localizer LOC at "2" with its narrow
    /// modulators at 1 and 2, its monitors at 3 and 4 and its wide modulators at 5 and 6, and the
    /// DME at "3" with its kit controllers at 2 (kit 1) and 1 (kit 2). A complex reaches the net
    /// from its hub's direction 8. All net work runs on one thread of its own, as in the program.
    /// </summary>
    public class ComplexNet : IDisposable
    {
        public const string LocPath = "2";
        public const string DmePath = "3";
        const int cUplink = 8;

        readonly Dictionary<string, StandIn> devices = new Dictionary<string, StandIn>();
        readonly string bin;

        public ComplexNet()
        {
            Ticker = new StepTicker();
            bin = TestNet.start("rcu-tests", Ticker);
            Net = NetManager.Instance.createNet("NET");

            Put(LocPath, "LOC", cUplink);
            foreach (var dir in new[] { "1", "2", "5", "6" })
                Put(LocPath + dir, "LocModV13", 0);
            Put(LocPath + "3", "MonDevILS2", 0);
            Put(LocPath + "4", "MonDevILS2", 0);
            Put(DmePath, "DME", cUplink);
            Put(DmePath + "2", "ContrDME", 0);
            Put(DmePath + "1", "ContrDME", 0);

            Host = new UrbHost(new TestNetService(Net, Factory, actions: false));
            Pump(Host.GetMap().RefreshDevice(LocPath));
            Pump(Host.GetMap().RefreshDevice(DmePath));
        }

        public StepTicker Ticker { get; }
        public iVirtualNet Net { get; }
        /// <summary>
        /// The device the drivers' requests go from. UrbNetService binds its client device (VID 13)
        /// with the device's own point facing the net (direction 0), so the paths it sends to are
        /// the net's; the net's master hub sends on the same paths.
        /// </summary>
        public iVirtualDevice Client => Net.MasterHub;
        public UrbHost Host { get; }
        public TaskFactory Factory { get; } = new TaskFactory(new SingleThreadTaskScheduler("net", 1000));

        /// <summary>The stand-in at the path.</summary>
        public StandIn this[string path] => devices[path];

        void Put(string path, string id, int uplink)
        {
            var device = StandIn.create(id);
            device.installURBDriver();
            if (uplink != 0)
                device.installNODEDriver();
            TestNet.check(Net.bind(new NetPath(path), device, uplink), "bind " + id);
            devices.Add(path, StandIn.of(device));
        }

        /// <summary>
        /// Steps the net (on the net's thread) until the task ends, and returns its result or throws
        /// its exception.
        /// </summary>
        public T Pump<T>(Task<T> task) => Ticker.pump(Factory, task);

        public void Pump(Task task) => Ticker.pump(Factory, task);

        public void Dispose()
        {
            Host.Dispose();
            try { Directory.Delete(bin, true); } catch { }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Devices;
using DmsServer;
using TELSAVEL.DM.DMS;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Xunit;
using Tuple = Tormeno.Net.Desc.Tuple;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TELSAVEL.DM.DMS.Tests
{
    /// <summary>
    /// The shipped descriptions (uddb/) copied to a temporary folder with one monitored object's
    /// description added (DmsTestObject: URB, INFRA, RCU_C and Nav, answered by the device
    /// stand-in), and the cp1251 code page the description reader needs.
    /// </summary>
    public class DmsFixture : IDisposable
    {
        public const string cObjectName = "DmsTestObject";

        public DmsFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Root = Path.Combine(Path.GetTempPath(), "dms-tests-" + Guid.NewGuid().ToString("N"));
            Uddb = Path.Combine(Root, "uddb");
            Directory.CreateDirectory(Uddb);
            var names = new Dictionary<int, string>();
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
            {
                File.Copy(f, Path.Combine(Uddb, Path.GetFileName(f)));
                foreach (Match m in Regex.Matches(File.ReadAllText(f), @"interface\s+(\w+)\s*\{\s*id\s*=\s*(\d+)"))
                    names[int.Parse(m.Groups[2].Value)] = m.Groups[1].Value;
            }
            File.WriteAllText(Path.Combine(Uddb, cObjectName + ".dev"), $@"device {cObjectName}
{{
    id = 9001
    vid = 9001
    cid = 1
    version = 1.0
    interface URB
    interface {names[WellKnownInterface.Infra.getInterfaceID()]}
    interface {names[WellKnownInterface.RCU_C.getInterfaceID()]}
    interface {names[WellKnownInterface.Nav.getInterfaceID()]}
}}
");
        }

        public string Root { get; }

        public string Uddb { get; }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch { }
        }
    }

    [CollectionDefinition("dms")]
    public class DmsCollection : ICollectionFixture<DmsFixture> { }

    /// <summary>
    /// One DMS server started by DmsServer's DmsHost on a fresh data folder (its URB port: UDP on
    /// loopback), a client net linked to it over UDP with a Console device, and the helpers the
    /// tests step it with.
    /// </summary>
    public sealed class DmsLoop : IDisposable
    {
        private static int next_port = 17000 + Environment.ProcessId % 1000 * 16;
        /// <summary>From the client (an end point on the hub) through the UDP link to the DMS on direction F.</summary>
        public const string cDmsPath = "2F";

        private readonly DmsSettings settings;

        public DmsLoop(DmsFixture fx)
        {
            int dms_port = next_port++, client_port = next_port++;
            TcpPort = next_port++;
            settings = new DmsSettings
            {
                Uddb = fx.Uddb,
                DataDir = Path.Combine(fx.Root, "data" + dms_port),
                NetName = "dms" + dms_port,
                SerialNumber = 1001,
                Ports = { new DmsSettings.Port { Direction = 1, Type = ePortType.Udp, Option = $"local(127.0.0.1:{dms_port}) remote(127.0.0.1:{client_port})" } },
            };
            Host = new DmsHost(settings);
            Host.start();

            ClientNet = NetManager.Instance.createNet("client" + dms_port);
            ClientNet.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{client_port}) remote(127.0.0.1:{dms_port})");
            Client = DeviceFactory.createVirtualDevice(ClientNet.Library.getDevice("Console"));
            ClientNet.bind(new NetPath(1), Client, 0);
            Client.installURBDriver();
        }

        public DmsHost Host { get; private set; }

        public iVirtualNet ClientNet { get; }

        public iVirtualDevice Client { get; }

        /// <summary>A free port for an export's TCP server.</summary>
        public int TcpPort { get; }

        public void Dispose()
        {
            Host.Dispose();
            foreach (var p in ClientNet.AllPorts.ToList())
                ClientNet.unbindPort(p.Path);
            NetManager.Instance.removeNet(ClientNet.Name);
        }

        /// <summary>Ticks the network until done holds or the time runs out.</summary>
        public bool tickUntil(Func<bool> done, int timeout_ms = 10000)
        {
            var sw = Stopwatch.StartNew();
            while (!done())
            {
                if (sw.ElapsedMilliseconds > timeout_ms)
                    return false;
                Host.tick();
                Thread.Sleep(2);
            }
            return true;
        }

        /// <summary>Calls a method of the DMS private interface from the client device.</summary>
        public CallAction call(string method, Action<Tuple> args = null)
        {
            var ifc = ClientNet.makeCustomRemoteInterface(AddressFactory.create(cDmsPath), WellKnownInterface.Private.getInterfaceID(), WellKnownDevice.DMS.getDeviceVid(), SystemUser.Instance);
            ifc.Interface.Point = Client.Point;
            var act = ifc.callAction(method);
            args?.Invoke(act.Args);
            ResultCode rc = null;
            act.onComplete = (a, r, path, tag) => rc = r;
            // The first calls may go out before the UDP link is up: they are repeated until one
            // is answered.
            Assert.True(tickUntil(() =>
            {
                if (rc != null && !rc.Ok)
                    rc = null;
                if (rc == null && act.Complete)
                    act.start();
                return rc != null && rc.Ok;
            }), method + " got no reply");
            return act;
        }

        /// <summary>A stand-in of the test object on the DMS net's direction dir.</summary>
        public StandIn addObject(int dir)
        {
            var dev = StandIn.create(DmsFixture.cObjectName);
            Assert.Equal(eVirtualNetResult.Ok, Host.Net.bind(new NetPath((byte)dir), dev, 0));
            dev.installURBDriver();
            return StandIn.of(dev);
        }

        /// <summary>Writes configuration records, saves them to the CFG store and restarts the DM.</summary>
        public void configure(params (string record, Action<dynamic> set)[] records)
        {
            foreach (var r in records)
                r.set(Host.DM.Conf.getConfByName(r.record).Value);
            Host.DM.Conf.save();
            Host.restart();
        }

        /// <summary>A new host over the same settings and data folder, as after a program restart.</summary>
        public void restartHost()
        {
            Host.Dispose();
            Host = new DmsHost(settings);
            Host.start();
        }

        /// <summary>Connects a TCP client to an export's server (the DMS starts listening on its ticks).</summary>
        public TcpClient connect(int port)
        {
            TcpClient client = null;
            Assert.True(tickUntil(() =>
            {
                try
                {
                    client = new TcpClient("127.0.0.1", port);
                    return true;
                }
                catch (SocketException)
                {
                    return false;
                }
            }), "export server is not listening");
            return client;
        }

        /// <summary>Ticks and reads the client's text until a telegram matches.</summary>
        public bool read(TcpClient client, Func<string, bool> match, Action onTick = null, int timeout_ms = 15000)
        {
            var text = new StringBuilder();
            var buf = new byte[4096];
            var stream = client.GetStream();
            return tickUntil(() =>
            {
                onTick?.Invoke();
                while (stream.DataAvailable)
                    text.Append(Encoding.ASCII.GetString(buf, 0, stream.Read(buf, 0, buf.Length)));
                var telegrams = text.ToString().Split('\r');
                text.Clear().Append(telegrams.Last());
                return telegrams.Take(telegrams.Length - 1).Any(t => match(t.Trim('\n')));
            }, timeout_ms);
        }
    }
}

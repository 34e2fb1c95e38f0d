using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Devices;
using TELSAVEL.Net.Services.Probe.Driver;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    /// <summary>
    /// Compiles the shipped descriptions (uddb/, with the sample probe gateway ProbeGate, VID 1200)
    /// once and starts 030's NetManager over them with a ticker the tests step by hand; the UDP
    /// ports open on the port manager's next refresh.
    /// </summary>
    public class ProbeFixture : IDisposable
    {
        public const int cGateVid = 1200;
        public const int cBadVid = 1201;

        /// <summary>
        /// A probe device with two faulty probes (an unknown PROBE attribute, a sampler without
        /// Args) next to a good one.
        /// </summary>
        const string cBadDevice = @"device ProbeBad
{
    id = 1201
    vid = 1201
    cid = 0
    version = 1.0
    interface URB
    interface NODE
    interface PROBE
    typedef u8 level_t
    #override
    enum u8 Topics : PROBE.Topics
    {
        item Any
    }
    #override
    bitfield u32 ProbeTags : PROBE.ProbeTags
    {
        item spare[1]
    }
    #override
    bitfield u32 MessageTags : PROBE.MessageTags
    {
        item spare[1]
    }
    #override
    enum u16 ProbeID : PROBE.ProbeID
    {
        #PROBE.Sensor
        item Unknown
        #PROBE.SamplerProbe(cache_time: 10)
        item Empty
        #PROBE.SensorProbe
        #PROBE.Args(level: level_t)
        item Level
    }
}
";

        public ProbeFixture()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            bin = Path.Combine(Path.GetTempPath(), "probe-tests-" + Guid.NewGuid().ToString("N"));
            var src = Path.Combine(bin, "src");
            Directory.CreateDirectory(src);
            foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
                File.Copy(f, Path.Combine(src, Path.GetFileName(f)));
            File.WriteAllText(Path.Combine(src, "ProbeBad.dev"), cBadDevice, Encoding.GetEncoding(1251));
            var langs = new List<string> { "ru" };
            new Compiler().compile(src, bin, langs, new List<string>(), new List<string>());
            Ticker = new StepTicker();
            TestNet.load(bin, Ticker);
            NetManager.Instance.PortManager.RefreshTime = 100;
            Library = NetManager.Instance.DeviceLibrary;
        }

        public Tormeno.Net.Desc.iDeviceLibrary Library { get; }

        public StepTicker Ticker { get; }

        public void Dispose()
        {
            try { Directory.Delete(bin, true); } catch { }
        }

        readonly string bin;
    }

    /// <summary>
    /// A probe gateway (ProbeGate, put up by the device stand-in) at direction 1 of its own net,
    /// linked over UDP on 127.0.0.1 to a client net whose master hub is the host: both nets'
    /// UDP ports are at 2, so from the host the gateway is at "21". getCaps answers the
    /// gateway's VID; the control actions the gateway gets are listed.
    /// </summary>
    public sealed class ProbeLink : IDisposable
    {
        /// <summary>From the client's master hub through its UDP port to the gateway.</summary>
        public static readonly NetPath GatePath = new NetPath("21");
        /// <summary>From the gateway through its hub's UDP port to the client's master hub.</summary>
        public static readonly iNetAddress ClientAddress = AddressFactory.create(new NetPath("12"));

        readonly int gate_port, client_port;
        Model.Library probes;

        /// <summary>The link takes two UDP ports from port on.</summary>
        public ProbeLink(int port)
        {
            gate_port = port;
            client_port = port + 1;
            GateNet = NetManager.Instance.createNet("gate" + gate_port);
            var dev = StandIn.create("ProbeGate");
            Assert.Equal(eVirtualNetResult.Ok, GateNet.bind(new NetPath(1), dev, 1));
            dev.installURBDriver();
            dev.installNODEDriver();
            Gate = StandIn.of(dev).getInterface("PROBE");
            Gate.set("getCaps", "{vid: " + ProbeFixture.cGateVid + "}");
            Gate.Called += (name, args) =>
            {
                if (name == "control")
                    Actions.Add((eProfileAction)(int)args["action"].Value);
            };
            Net = NetManager.Instance.createNet("probe" + client_port);
            Assert.Equal(eVirtualNetResult.Ok, Net.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{client_port}) remote(127.0.0.1:{gate_port})"));
        }

        public iVirtualNet Net { get; }

        public iVirtualNet GateNet { get; }

        /// <summary>The gateway's PROBE interface: the tests script its replies and raise its events.</summary>
        public DescribedInterface Gate { get; }

        public List<eProfileAction> Actions { get; } = new List<eProfileAction>();

        /// <summary>Binds the gateway's UDP port: the link comes up.</summary>
        public void link()
        {
            Assert.Equal(eVirtualNetResult.Ok, GateNet.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{gate_port}) remote(127.0.0.1:{client_port})"));
        }

        /// <summary>Unbinds the gateway's UDP port: the link drops.</summary>
        public void unlink()
        {
            GateNet.unbindPort(new NetPath(2));
        }

        /// <summary>The gateway sends one frame of Temperature messages under the handle.</summary>
        public void sendTemperatures(int handle, int fid, params int[] values)
        {
            var st = new SerialStream(1024);
            foreach (var value in values)
            {
                var args = (probes ?? (probes = new Model.Library(NetManager.Instance.DeviceLibrary))).getDevice(ProbeFixture.cGateVid).getProbe("Temperature").Args.instantiate();
                args["value"].Value = value;
                var ast = new SerialStream(64);
                args.save(ast);
                var data = new byte[ast.Length];
                ast.read(data, 0, data.Length);
                var m = new DriverMessage();
                m.init((ushort)ProbeFixture.cGateVid, 1, 0, 1, 0, 0, 1, data);
                m.save(st);
            }
            var frame = new byte[st.Length];
            st.read(frame, 0, frame.Length);
            Assert.True(Gate.raise("frame", $"(h: {handle}, fid: {fid}, data: [{string.Join(",", frame)}])", ClientAddress));
        }

        public void Dispose()
        {
            foreach (var n in new[] { Net, GateNet })
            {
                foreach (var p in n.AllPorts.ToList())
                    n.unbindPort(p.Path);
                NetManager.Instance.removeNet(n.Name);
            }
        }
    }

    [CollectionDefinition("probe")]
    public class ProbeCollection : ICollectionFixture<ProbeFixture> { }
}

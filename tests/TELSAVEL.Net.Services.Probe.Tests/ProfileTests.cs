using System;
using System.Collections.Generic;
using System.Linq;
using Devices;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    /// <summary>
    /// The DM telemetry collector subscribes to a probe gateway over UDP on 127.0.0.1: the client
    /// net's master hub is the host, its UDP port is at 2; the gateway (ProbeGate, put up by the
    /// device stand-in) is at direction 1 of its own net, whose UDP port is at 2.
    /// </summary>
    [Collection("probe")]
    public class ProfileTests : IDisposable
    {
        static int next_port = 16500;
        /// <summary>From the client's master hub through its UDP port to the gateway.</summary>
        static readonly NetPath gate_path = new NetPath("21");
        /// <summary>From the gateway through its hub's UDP port to the client's master hub.</summary>
        static readonly iNetAddress client_addr = AddressFactory.create(new NetPath("12"));

        readonly ProbeFixture f;
        readonly int gate_port, client_port;
        readonly iVirtualNet net, gate_net;
        readonly DescribedInterface probe;
        readonly Library lib;
        readonly DMTelemetryCollectorService collector;
        readonly List<iMessage> messages = new List<iMessage>();
        readonly List<ProfileRuntimeException> errors = new List<ProfileRuntimeException>();
        readonly List<eProfileAction> actions = new List<eProfileAction>();

        public ProfileTests(ProbeFixture f)
        {
            this.f = f;
            gate_port = next_port++;
            client_port = next_port++;
            gate_net = NetManager.Instance.createNet("gate" + gate_port);
            var dev = StandIn.create("ProbeGate");
            Assert.Equal(eVirtualNetResult.Ok, gate_net.bind(new NetPath(1), dev, 1));
            dev.installURBDriver();
            dev.installNODEDriver();
            probe = StandIn.of(dev).getInterface("PROBE");
            probe.set("getCaps", "{vid: " + ProbeFixture.cGateVid + "}");
            probe.Called += (name, args) =>
            {
                if (name == "control")
                    actions.Add((eProfileAction)(int)args["action"].Value);
            };
            linkGate();

            net = NetManager.Instance.createNet("probe" + client_port);
            Assert.Equal(eVirtualNetResult.Ok, net.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{client_port}) remote(127.0.0.1:{gate_port})"));

            lib = new Library(f.Library);
            collector = new DMTelemetryCollectorService(net, lib, new NetPath())
            {
                SearchTimeout = 500,
                RecoveryTimeout = 500,
                PingTimeout = 500
            };
            collector.onMessage += (p, m) => messages.Add(m);
            collector.onException += (p, e) => errors.Add(e);
        }

        void linkGate()
        {
            Assert.Equal(eVirtualNetResult.Ok, gate_net.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{gate_port}) remote(127.0.0.1:{client_port})"));
        }

        public void Dispose()
        {
            collector.Dispose();
            foreach (var n in new[] { net, gate_net })
            {
                foreach (var p in n.AllPorts.ToList())
                    n.unbindPort(p.Path);
                NetManager.Instance.removeNet(n.Name);
            }
        }

        /// <summary>The gateway sends one frame of Temperature messages to the client.</summary>
        void sendTemperatures(int fid, params int[] values)
        {
            var st = new SerialStream(1024);
            foreach (var value in values)
            {
                var args = lib.getDevice(ProbeFixture.cGateVid).getProbe("Temperature").Args.instantiate();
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
            Assert.True(probe.raise("frame", $"(h: 0, fid: {fid}, data: [{string.Join(",", frame)}])", client_addr));
        }

        ProfileKeeper keeper => collector.Profiles.Single();

        bool online() => keeper.State == ProfileKeeper.eState.Online;

        [Fact]
        public void A_profile_opens_starts_receives_a_message_and_closes()
        {
            var calls = new List<string>();
            probe.Called += (name, args) => calls.Add(name);
            Assert.True(collector.add(gate_path, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));
            Assert.Equal(new[] { "getCaps", "openProfile", "start1Profile" }, calls.Distinct());
            Assert.True(keeper.Profile.Own);

            sendTemperatures(1, 215, -3);
            Assert.True(f.Ticker.run(() => messages.Count == 2));
            Assert.Equal("Temperature 215", messages[0].DisplayText);
            Assert.Equal("Temperature -3", messages[1].DisplayText);
            Assert.Equal("Power", messages[0].Topics.Single().Name);

            Assert.True(collector.remove(gate_path));
            Assert.True(f.Ticker.run(() => actions.Contains(eProfileAction.paKill)));
        }

        [Fact]
        public void A_wrong_profile_password_comes_back_as_its_result_code()
        {
            probe.set("openProfile", "{rc: " + (int)eProfileResultCode.WrongPassword + "}");

            Assert.True(collector.add(gate_path, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(() => errors.Count > 0, 10000));

            var e = Assert.IsType<OpenMethodResultCodeException>(errors[0]);
            Assert.True(e.ResultCode.Equal(eProfileResultCode.WrongPassword));
            Assert.True(e.ResultCode.IsFatal);
            Assert.Equal(ProfileKeeper.eState.Offline, keeper.State);
            Assert.Null(keeper.Profile);
        }

        [Fact]
        public void The_keeper_recovers_the_profile_after_the_link_drops()
        {
            // The gateway answers each ping with a pong notice.
            probe.Called += (name, args) =>
            {
                if (name == "control" && (int)args["action"].Value == (int)eProfileAction.paPing)
                    probe.raise("notice", "(h: 0, note: " + (int)eProfileNotice.Pong + ", arg: 0)", client_addr);
            };
            collector.add(gate_path, ProbeFixture.cGateVid);
            Assert.True(f.Ticker.run(online, 10000));
            var first = keeper.Profile;
            // The pongs keep it online while the link is up.
            Assert.False(f.Ticker.run(() => !online(), 3000));

            gate_net.unbindPort(new NetPath(2));
            Assert.True(f.Ticker.run(() => !online(), 10000));
            var lost = errors.OfType<ConnectionLost>().First();
            Assert.Equal(eProfileConnectionLostReason.PingTimeout, lost.Reason);

            linkGate();
            Assert.True(f.Ticker.run(() => online() && keeper.Profile != first, 20000));
            sendTemperatures(2, 7);
            Assert.True(f.Ticker.run(() => messages.Count == 1));
            Assert.Equal("Temperature 7", messages[0].DisplayText);
        }
    }
}

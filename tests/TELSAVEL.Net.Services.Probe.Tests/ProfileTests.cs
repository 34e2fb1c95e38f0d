using System;
using System.Collections.Generic;
using System.Linq;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    /// <summary>
    /// The DM telemetry collector subscribes to a probe gateway on an in-memory net: the net's
    /// master hub is the host, the gateway (ProbeGate, answered by ProbeGateServer) is at socket 2.
    /// </summary>
    [Collection("probe")]
    public class ProfileTests : IDisposable
    {
        readonly ProbeFixture f;
        readonly iVirtualNet net;
        readonly ProbeGateServer gate;
        readonly Library lib;
        readonly DMTelemetryCollectorService collector;
        readonly NetPath gate_path;
        readonly List<iMessage> messages = new List<iMessage>();
        readonly List<ProfileRuntimeException> errors = new List<ProfileRuntimeException>();

        public ProfileTests(ProbeFixture f)
        {
            this.f = f;
            net = NetManager.Instance.createNet("probe-" + Guid.NewGuid().ToString("N"));
            gate = new ProbeGateServer(bind("2", ProbeFixture.cGateVid), ProbeFixture.cGateVid);
            gate_path = new NetPath("2");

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

        iLocalDevice bind(string path, int vid)
        {
            var dev = new VirtualDevice(new DeviceCard((ushort)vid) { SN = 5 }, f.Library.getDevice(vid));
            Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath(path), dev, 1));
            VirtualDeviceStuff.installURBDriver(dev);
            VirtualDeviceStuff.installNODEDriver(dev);
            return dev;
        }

        public void Dispose()
        {
            collector.Dispose();
            NetManager.Instance.removeNet(net.Name);
        }

        DriverMessage temperature(int value)
        {
            var args = lib.getDevice(ProbeFixture.cGateVid).getProbe("Temperature").Args.instantiate();
            args["value"].Value = value;
            var st = new SerialStream(64);
            args.save(st);
            var data = new byte[st.Length];
            st.read(data, 0, data.Length);
            var m = new DriverMessage();
            m.init((ushort)ProbeFixture.cGateVid, 1, 0, 1, 0, 0, 1, data);
            return m;
        }

        ProfileKeeper keeper => collector.Profiles.Single();

        bool online() => keeper.State == ProfileKeeper.eState.Online;

        [Fact]
        public void A_profile_opens_starts_receives_a_message_and_closes()
        {
            Assert.True(collector.add(gate_path, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));

            var srv = gate.Profiles.Single();
            Assert.Equal(DMTelemetryCollectorService.cWellknownDMProfileName, srv.name);
            Assert.True(srv.started);
            Assert.True(keeper.Profile.Own);

            gate.send(srv.name, 1, temperature(215), temperature(-3));
            Assert.True(f.Ticker.run(() => messages.Count == 2));
            Assert.Equal("Temperature 215", messages[0].DisplayText);
            Assert.Equal("Temperature -3", messages[1].DisplayText);
            Assert.Equal("Power", messages[0].Topics.Single().Name);

            Assert.True(collector.remove(gate_path));
            Assert.True(f.Ticker.run(() => gate.Profiles.Count == 0));
            Assert.Equal(eProfileAction.paKill, gate.Actions.Last());
        }

        [Fact]
        public void A_wrong_profile_password_comes_back_as_its_result_code()
        {
            gate.Profiles.Add(new ProbeGateServer.Prof { name = DMTelemetryCollectorService.cWellknownDMProfileName, handle = 9, pass = 1 });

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
            collector.add(gate_path, ProbeFixture.cGateVid);
            Assert.True(f.Ticker.run(online, 10000));
            var first = keeper.Profile;

            gate.Answer = false;
            Assert.True(f.Ticker.run(() => !online(), 10000));
            var lost = errors.OfType<ConnectionLost>().First();
            Assert.Equal(eProfileConnectionLostReason.PingTimeout, lost.Reason);

            gate.Answer = true;
            Assert.True(f.Ticker.run(() => online() && keeper.Profile != first, 20000));
            // The gateway kept the started profile, so the keeper takes it over as it is.
            Assert.False(keeper.Profile.Own);
            Assert.Single(gate.Profiles);

            gate.send(gate.Profiles[0].name, 2, temperature(7));
            Assert.True(f.Ticker.run(() => messages.Count == 1));
            Assert.Equal("Temperature 7", messages[0].DisplayText);
        }
    }
}

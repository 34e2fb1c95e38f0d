using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Net.Services;
using Net.Services.Drivers;
using Net.Services.Probe;
using TELSAVEL.Net.Services.Probe;
using TELSAVEL.Net.Services.Probe.Model;
using TELSAVEL.Net.Services.Probe.Tests;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;
using DriverMessage = TELSAVEL.Net.Services.Probe.Driver.Message;

namespace ElbeBex.Probe.Tests
{
  /// <summary>
  /// The console's probe stream on an in-memory net: the net's master hub is the workstation, the
  /// probe gateway (ProbeGate, answered by 031's test ProbeGateServer) is at socket 2.
  /// </summary>
  [Collection("probe")]
  public class ProbeStreamTests : IDisposable
  {
    readonly ProbeFixture f;
    readonly iVirtualNet net;
    readonly ProbeGateServer gate;
    readonly IUrbHost host;

    public ProbeStreamTests(ProbeFixture f)
    {
      this.f = f;
      net = NetManager.Instance.createNet("probe-" + Guid.NewGuid().ToString("N"));
      var dev = new VirtualDevice(new DeviceCard(ProbeFixture.cGateVid) { SN = 5 }, f.Library.getDevice(ProbeFixture.cGateVid));
      Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath("2"), dev, 1));
      dev.installURBDriver();
      dev.installNODEDriver();
      gate = new ProbeGateServer(dev, ProbeFixture.cGateVid);
      host = new Host(new NetService(net, new Library(f.Library)));
    }

    public void Dispose()
    {
      NetManager.Instance.removeNet(net.Name);
    }

    T Await<T>(Task<T> task)
    {
      f.Ticker.run(() => task.IsCompleted, 20000);
      return task.GetAwaiter().GetResult();
    }

    static ProbeStreamProfileConfig Config(params int[] topics) => new ProbeStreamProfileConfig
    {
      Password = 1, Policy = EAirPolicyEnum.Green, ProfileName = "console", TopicsIDS = topics, ReplaceOldMessage = true
    };

    [Fact]
    public void A_profile_opens_with_two_topics_passes_a_message_to_the_journal_and_closes()
    {
      var stream = Await(ProbeStreamHelper.GetProbeStream(host, "2", ProbeFixture.cGateVid));
      var messages = new List<ProbeMessage>();
      var states = new List<ProbeStreamProfileInfo>();
      stream.OnMessage.Subscribe(messages.Add);
      stream.OnStateShanged.Subscribe(states.Add);
      var topics = stream.Topics.Where(t => t.Name == "Power" || t.Name == "Thermal").Select(t => t.ID).ToArray();
      Assert.Equal(2, topics.Length);

      Await(stream.Open(Config(topics)).ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
      Assert.Equal(ProfileKeeper.eState.Online, states.Last().ConnectionState);
      var srv = gate.Profiles.Single();
      Assert.Equal("console", srv.name);
      Assert.Equal(srv.handle, states.Last().ProfileHandle);

      gate.send(srv.name, 1, Temperature(215));
      Assert.True(f.Ticker.run(() => messages.Count == 1));
      var row = new ProbeEventViewModel(messages[0].Message);
      Assert.Equal("Temperature 215", row.DisplayText);

      Await(stream.Close().ContinueWith(t => { t.GetAwaiter().GetResult(); return true; }));
      Assert.True(f.Ticker.run(() => gate.Profiles.Count == 0));
      Assert.Equal(ProfileKeeper.eState.Offline, states.Last().ConnectionState);
      stream.Dispose();
    }

    [Fact]
    public void A_device_that_does_not_answer_shows_as_disconnected()
    {
      gate.Answer = false;
      var stream = Await(ProbeStreamHelper.GetProbeStream(host, "2", ProbeFixture.cGateVid));
      var states = new List<ProbeStreamProfileInfo>();
      stream.OnStateShanged.Subscribe(states.Add);

      var open = stream.Open(Config(0));
      f.Ticker.run(() => open.IsCompleted, 10000);
      Assert.False(open.IsCompleted);
      Assert.Empty(gate.Profiles);
      Assert.Equal(ProfileKeeper.eState.Offline, states.Single().ConnectionState);

      Await(stream.Close().ContinueWith(t => true));
      Assert.True(open.IsCanceled);
      stream.Dispose();
    }

    DriverMessage Temperature(int value)
    {
      var args = new Library(f.Library).getDevice(ProbeFixture.cGateVid).getProbe("Temperature").Args.instantiate();
      args["value"].Value = value;
      var st = new SerialStream(64);
      args.save(st);
      var data = new byte[st.Length];
      st.read(data, 0, data.Length);
      var m = new DriverMessage();
      m.init((ushort)ProbeFixture.cGateVid, 1, 0, 1, 0, 0, 1, data);
      return m;
    }

    class Host : IUrbHost, IUrbIoC
    {
      readonly IUddbNetService net;
      public Host(IUddbNetService net) { this.net = net; }
      public IUrbIoC IoC => this;
      public IMapService GetMap() => throw new NotSupportedException();
      public T Resolve<T>() => (T)net;
      public bool TryResolve<T>(out T service) { service = (T)net; return true; }
      public void Register<T>(T service) => throw new NotSupportedException();
    }

    class NetService : IUddbNetService
    {
      public NetService(iVirtualNet net, Library probes) { Net = net; ProbeLibrary = probes; }
      public iVirtualNet Net { get; }
      public iUDDB Uddb => null;
      public UddbInfo UddbInfo => null;
      public TaskFactory Factory => null;
      public iDeviceLibrary DeviceLibrary => Net.Library;
      public Library ProbeLibrary { get; }
      public global::Tormeno.Net.Service.Diag.Library DiagLibrary => throw new NotSupportedException();
      public SymbolLibrary SymbolLibrary => throw new NotSupportedException();
      public GlobalActionLibrary GlobalActionLibrary => throw new NotSupportedException();
      public Task Init(CancellationToken token) => Task.CompletedTask;
    }
  }
}

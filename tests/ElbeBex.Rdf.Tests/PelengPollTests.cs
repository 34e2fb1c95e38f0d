using System;
using System.IO;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using Semver;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

// 029's validator registry is one static dictionary and Ouroboros one per thread: two fixtures compiling
// at once would race on it, so this assembly runs its tests one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeBex.Rdf.Tests
{
  /// <summary>
  /// The bearing poll of a direction finder with interface version 4 through the driver that
  /// RdfDriverProxy.Connect picks for it (RdfDriverV3V4), against the stand-in (stubs/Devices) of
  /// the RDF734v4 device on a stepped net; the net work runs on one thread of its own, as in the
  /// program. The proxy's own Connect reaches the net through UrbNetService (a WPF
  /// DispatcherObject), and a bearing frame carries a WPF brush: the poll replies with the
  /// station state and no bearings, so the path loads no WPF type.
  /// </summary>
  public class PelengPollTests
  {
    [Fact]
    public void Version4PollReportsTheStationState()
    {
      var ticker = new StepTicker();
      var bin = TestNet.start("rdf-poll-tests", ticker);
      using var scheduler = new SingleThreadTaskScheduler("net", 1000);
      var net = new TaskFactory(scheduler);
      try
      {
        var vnet = NetManager.Instance.createNet("RDF");
        // The direction finder is a plain device (one socket, no NODE): bound by its socket 0.
        var device = StandIn.create("RDF734v4Device");
        device.installURBDriver();
        TestNet.check(vnet.bind(new NetPath("1"), device, 0));
        var rdf = StandIn.of(device).getInterface("RDF734v4");
        rdf.set("pChannelConfigs", "{pelengatorNumber: 3}");
        rdf.set("mPollPelengListV3", "{integralEvaluation: easWarning, switchState: essOn, MuDu: emdDu, selfControlState: running}");
        // The proxy's Init opens the interface by the map; the map is not refreshed here, so by the VID.
        var urb = new NetUrb(vnet, vnet.MasterHub, net);
        ticker.pump(net, urb.InitNotExist("1", "RDF734v4", 371));
        var driver = new RdfDriverV3V4(urb, new SemVersion(4, 0, 0));

        ticker.pump(net, driver.Connect("1"));

        Assert.Equal(3, driver.PelengatorNumber);
        var state = driver.CurrentState;
        Assert.Equal(RdfConnectionState.Connected, state.ConnectionState);
        Assert.Equal(RdfStateEnum.Warning, state.State);
        Assert.Equal(RdfSwitchState.PassiveEnabled, state.SwitchState);
        Assert.Equal(RdfWorkModeEnum.Passive, state.WorkMode);
        Assert.Equal(RdfSelfControlState.Running, state.SelfControlState);
        driver.DisposeAsync().Wait();
      }
      finally
      {
        try { Directory.Delete(bin, true); } catch { }
      }
    }
  }
}

using System;
using System.IO;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

namespace Net.Services.RcuV2.Tests
{
  /// <summary>
  /// The shipped descriptions compiled once, 030's NetManager over them with a ticker the tests
  /// step, and a net "NET" with the client device (VID 13) at "1" and the beacon stand-ins
  /// (stubs/Devices) of the localizer at "2" and the DME at "4". All net work runs on one
  /// thread of its own, as in the program: the drivers' requests and the steps of the net never
  /// overlap, and a call Net.Services makes on that thread runs inline.
  /// </summary>
  public class BeaconNet : IDisposable
  {
    public const string LocPath = "2";
    public const string DmePath = "4";

    public BeaconNet()
    {
      Ticker = new StepTicker();
      bin = TestNet.start("rcuv2-tests", Ticker);
      Net = NetManager.Instance.createNet("NET");

      TestNet.client(Net, 13, "1");

      Loc = StandIn.of(TestNet.standIn(Net, "LocV2", LocPath));
      Dme = StandIn.of(TestNet.standIn(Net, "DmeV2M1", DmePath));

      Service = new TestNetService(Net, Factory, actions: false);
      Host = new UrbHost(Service);
      Pump(Host.GetMap().RefreshDevice(LocPath));
      Pump(Host.GetMap().RefreshDevice(DmePath));
    }

    public iVirtualNet Net { get; }
    public StepTicker Ticker { get; }
    public StandIn Loc { get; }
    public StandIn Dme { get; }
    public IUddbNetService Service { get; }
    public UrbHost Host { get; }

    public TaskFactory Factory { get; } = new TaskFactory(new SingleThreadTaskScheduler("net", 1000));

    /// <summary>
    /// Steps the net (on the net's scheduler) until the task ends or ms of net time pass, and
    /// returns the task's result (or throws its exception).
    /// </summary>
    public T Pump<T>(Task<T> task, int ms = 10000) => Ticker.pump(Factory, task, ms);

    public void Pump(Task task, int ms = 10000) => Ticker.pump(Factory, task, ms);

    public void Dispose()
    {
      Host.Dispose();
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }

  [CollectionDefinition("beacons")]
  public class BeaconCollection : ICollectionFixture<BeaconNet> { }
}

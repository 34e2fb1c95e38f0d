using System;
using System.IO;
using System.Threading.Tasks;
using Devices;
using Net.Services;
using Tests.Shared;
using Tormeno.Net;

namespace ElbeBex.Boot.Tests
{
  /// <summary>
  /// Two nets joined over UDP on 127.0.0.1: the workstation's "NET" (its UDP port at direction 3)
  /// and "DEV" (its port at 2) with two stand-in devices (stubs/Devices): the board in bootloader
  /// mode (BOOT, VID 1340) at 1 and a board in work mode (BOOTY, VID 1341) at 4; from NET they are
  /// at "31" and "34". The tests step the ticker.
  /// </summary>
  public class BootNet : IDisposable
  {
    public const string LoaderPath = "31";
    public const string BoardPath = "34";

    public BootNet()
    {
      Ticker = new StepTicker();
      bin = TestNet.start("boot-tests", Ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;

      Net = NetManager.Instance.createNet("NET");
      var dev = NetManager.Instance.createNet("DEV");
      Loader = StandIn.of(TestNet.standIn(dev, "BootTestLoader", "1"));
      Board = StandIn.of(TestNet.standIn(dev, "BootTestBoard", "4"));
      TestNet.link(Ticker, Net, 3, dev, 2, 16401);
      Host = new UrbHost(new TestNetService(Net, actions: false));
      // The drivers open the interface for the VID the map knows (as the loader window, the
      // test asks the map until it does).
      foreach (var path in new[] { LoaderPath, BoardPath })
        for (var i = 0; i < 10 && Host.GetMap().GetDevice(path) == null; i++)
          Await(Host.GetMap().RefreshDevice(path));
    }

    public iVirtualNet Net { get; }
    public UrbHost Host { get; }
    public StandIn Loader { get; }
    public StandIn Board { get; }
    public StepTicker Ticker { get; }

    /// <summary>Steps the net until the task ends; returns its result or throws its exception.</summary>
    public T Await<T>(Task<T> task) => Ticker.wait(task, 20000);

    public void Await(Task task) => Ticker.wait(task, 20000);

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }
}

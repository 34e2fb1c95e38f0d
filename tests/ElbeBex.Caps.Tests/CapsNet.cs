using System;
using System.IO;
using System.Threading.Tasks;
using Devices;
using Net.Services;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;

namespace ElbeBex.Caps.Tests
{
  /// <summary>
  /// Two nets joined over UDP on 127.0.0.1: the workstation's "NET" (its UDP port at direction 3)
  /// and "DEV" (its port at 2) with the CAPS test device (VID 1310) at 1, put up by the device
  /// stand-in; from NET the device is at "31". The tests step the ticker.
  /// </summary>
  public class CapsNet : IDisposable
  {
    public const int cVid = 1310;
    public const string cPath = "31";

    public CapsNet()
    {
      Ticker = new StepTicker();
      bin = TestNet.start("caps-tests", Ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;

      Net = NetManager.Instance.createNet("NET");
      var dev = NetManager.Instance.createNet("DEV");
      Device = StandIn.of(TestNet.standIn(dev, "CapsTestDevice", "1")).getInterface("CAPS");
      TestNet.link(Ticker, Net, 3, dev, 2, 15231);
      Service = new TestNetService(Net, actions: false);
    }

    public iVirtualNet Net { get; }
    public IUddbNetService Service { get; }
    /// <summary>The device's CAPS interface: the tests script its replies and see its calls.</summary>
    public DescribedInterface Device { get; }
    public StepTicker Ticker { get; }

    /// <summary>Steps the net until the task ends; returns its result or throws its exception.</summary>
    public T Await<T>(Task<T> task) => Ticker.wait(task);

    public void Await(Task task) => Ticker.wait(task);

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using Net.Services;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;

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
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      bin = Path.Combine(Path.GetTempPath(), "caps-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      if (!new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>()))
        throw new InvalidOperationException("uddb/ does not compile");
      var db = new UDDB();
      db.load(bin, "ru");
      Ticker = new StepTicker();
      NetManager.Instance.init(db, Ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;

      Net = NetManager.Instance.createNet("NET");
      var dev = NetManager.Instance.createNet("DEV");
      var device = StandIn.create("CapsTestDevice");
      device.installURBDriver();
      device.installNODEDriver();
      Check(dev.bind(new NetPath("1"), device, 1));
      Device = StandIn.of(device).getInterface("CAPS");
      Check(Net.bindUDPPort(new NetPath("3"), "local(127.0.0.1:15231) remote(127.0.0.1:15232)"));
      Check(dev.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15232) remote(127.0.0.1:15231)"));
      if (!Ticker.run(() => Net.MasterHub.Hub.getDirectionState(3) == Tormeno.Net.Pipeline.eState.Online
                            && dev.MasterHub.Hub.getDirectionState(2) == Tormeno.Net.Pipeline.eState.Online))
        throw new InvalidOperationException("the UDP link does not come up");
      Service = new TestNetService(Net);
    }

    static void Check(eVirtualNetResult result)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(result.ToString());
    }

    public iVirtualNet Net { get; }
    public IUddbNetService Service { get; }
    /// <summary>The device's CAPS interface: the tests script its replies and see its calls.</summary>
    public DescribedInterface Device { get; }
    public StepTicker Ticker { get; }

    /// <summary>Steps the net until the task ends; returns its result or throws its exception.</summary>
    public T Await<T>(Task<T> task)
    {
      Ticker.run(() => task.IsCompleted);
      return task.GetAwaiter().GetResult();
    }

    public void Await(Task task)
    {
      Ticker.run(() => task.IsCompleted);
      task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }

  /// <summary>The loaded net as the ElbeBex start hands it over, without a net thread.</summary>
  public class TestNetService : IUddbNetService
  {
    public TestNetService(iVirtualNet net)
    {
      Net = net;
      DeviceLibrary = net.Library;
    }

    public iVirtualNet Net { get; }
    public iUDDB Uddb => null;
    public UddbInfo UddbInfo => new UddbInfo();
    public TaskFactory Factory => null;
    public iDeviceLibrary DeviceLibrary { get; }
    public Library ProbeLibrary => throw new NotSupportedException();
    public global::Tormeno.Net.Service.Diag.Library DiagLibrary => throw new NotSupportedException();
    public SymbolLibrary SymbolLibrary => throw new NotSupportedException();
    public GlobalActionLibrary GlobalActionLibrary => throw new NotSupportedException();
    public Task Init(CancellationToken token) => Task.CompletedTask;
  }

  /// <summary>Runs the five tick phases with a fixed step.</summary>
  public class StepTicker : iTickDistributor
  {
    public int Multipler { get; set; } = 1;
    public event TickDelegate PrePreTickEvent;
    public event TickDelegate PreTickEvent;
    public event TickDelegate TickEvent;
    public event TickDelegate PostTickEvent;
    public event TickDelegate PostPostTickEvent;

    public int syncTick()
    {
      return step(20);
    }

    public int step(int dt)
    {
      PrePreTickEvent?.Invoke(dt);
      PreTickEvent?.Invoke(dt);
      TickEvent?.Invoke(dt);
      PostTickEvent?.Invoke(dt);
      PostPostTickEvent?.Invoke(dt);
      return dt;
    }

    /// <summary>Steps until the condition holds or ms of net time pass; returns the condition.</summary>
    public bool run(Func<bool> done, int ms = 5000, int dt = 20)
    {
      for (int t = 0; t < ms; t += dt)
      {
        if (done()) return true;
        step(dt);
        Thread.Sleep(1);
      }
      return done();
    }
  }
}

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
using Tormeno.Net.Libs;
using Tormeno.UDDB;

namespace ElbeBex.TraceViewer.Tests
{
  /// <summary>
  /// Two nets joined over UDP on 127.0.0.1, as a workstation and the DMS are: "NET" with the client
  /// device (VID 13) at "1" and the test device (VID 1300, put up by the device stand-in) at "2"; the
  /// trace viewer listens on "DMS".
  /// The tests step the net's ticker themselves.
  /// </summary>
  public class TraceNet : IDisposable
  {
    public const string cTestPath = "2";

    public TraceNet()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      bin = Path.Combine(Path.GetTempPath(), "traceviewer-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      if (!new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>()))
        throw new InvalidOperationException("uddb/ does not compile");
      var db = new UDDB();
      db.load(bin, "ru");
      Ticker = new StepTicker();
      NetManager.Instance.init(db, Ticker);
      NetManager.Instance.PortManager.RefreshTime = 100;

      Net = NetManager.Instance.createNet("NET");
      Bind("1", 13);
      var device = StandIn.create("NsTestDevice");
      device.installURBDriver();
      device.installNODEDriver();
      Check(Net.bind(new NetPath(cTestPath), device, 1));
      Dms = NetManager.Instance.createNet("DMS");
      Check(Net.bindUDPPort(new NetPath("3"), "local(127.0.0.1:15221) remote(127.0.0.1:15222)"));
      Check(Dms.bindUDPPort(new NetPath("1"), "local(127.0.0.1:15222) remote(127.0.0.1:15221)"));
    }

    void Bind(string path, int vid)
    {
      var device = DeviceFactory.createVirtualDevice(NetManager.Instance, new DeviceCard(vid) { SN = 1 });
      device.installURBDriver();
      device.installINFRADriver();
      device.installNODEDriver();
      Check(Net.bind(new NetPath(path), device, 1));
    }

    static void Check(eVirtualNetResult result)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(result.ToString());
    }

    public iVirtualNet Net { get; }
    public iVirtualNet Dms { get; }
    public StepTicker Ticker { get; }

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
    public GlobalActionLibrary GlobalActionLibrary => _actions ?? (_actions = new GlobalActionLibrary(DeviceLibrary));
    public Task Init(CancellationToken token) => Task.CompletedTask;

    GlobalActionLibrary _actions;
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

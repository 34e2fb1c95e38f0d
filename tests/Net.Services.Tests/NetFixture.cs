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
using Xunit;

namespace Net.Services.Tests
{
  /// <summary>
  /// Compiles the descriptions (uddb/: the shipped ones and the test device NsTestDevice, VID
  /// 1300) once, starts 030's NetManager over them with a ticker the tests step by hand, and
  /// builds two nets joined over UDP on 127.0.0.1, as a workstation and the DMS are: "NET" with
  /// the client device (VID 13) at "1", as the ElbeBex start does, the test device (put up by the
  /// device stand-in) at "2" and the UDP port at "3"; "DMS" with its UDP port at "1".
  /// </summary>
  public class NetFixture : IDisposable
  {
    public const int cTestVid = 1300;
    public const string cTestPath = "2";

    public NetFixture()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      bin = Path.Combine(Path.GetTempPath(), "netservices-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      if (!new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>()))
        throw new InvalidOperationException("uddb/ does not compile");
      var db = new UDDB();
      db.load(bin, "ru");
      Ticker = new StepTicker();
      NetManager.Instance.init(db, Ticker);

      Net = NetManager.Instance.createNet("NET");
      var client = DeviceFactory.createVirtualDevice(NetManager.Instance, new DeviceCard(13) { SN = 1 });
      client.installURBDriver();
      client.installINFRADriver();
      client.installNODEDriver();
      Bind("1", client);

      TestDevice = StandIn.create("NsTestDevice");
      TestDevice.installURBDriver();
      TestDevice.installNODEDriver();
      Bind(cTestPath, TestDevice);

      Service = new TestNetService(Net);

      NetManager.Instance.PortManager.RefreshTime = 100;
      Dms = NetManager.Instance.createNet("DMS");
      Check(Net.bindUDPPort(new NetPath("3"), "local(127.0.0.1:15201) remote(127.0.0.1:15202)"), "udp NET");
      Check(Dms.bindUDPPort(new NetPath("1"), "local(127.0.0.1:15202) remote(127.0.0.1:15201)"), "udp DMS");
      DmsService = new TestNetService(Dms);
    }

    static void Check(eVirtualNetResult result, string what)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(what + ": " + result);
    }

    /// <summary>
    /// Links the device's direction 1 to the master hub's direction at the path (direction 0 of a
    /// device's hub is its own URB point).
    /// </summary>
    void Bind(string path, iVirtualDevice device)
    {
      Check(Net.bind(new NetPath(path), device, 1), "bind " + path);
    }

    public iVirtualNet Net { get; }

    public iVirtualDevice TestDevice { get; }

    public iVirtualNet Dms { get; }

    public StepTicker Ticker { get; }

    public IUddbNetService Service { get; }

    public IUddbNetService DmsService { get; }

    public void Dispose()
    {
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }

  [CollectionDefinition("net")]
  public class NetCollection : ICollectionFixture<NetFixture> { }

  /// <summary>
  /// The loaded net as the ElbeBex start hands it over, without a net thread: the tests step the
  /// net themselves, so the work runs inline.
  /// </summary>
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

  /// <summary>
  /// Runs the five tick phases with a fixed step, so the tests do not depend on the clock.
  /// </summary>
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

    /// <summary>
    /// Steps until the condition holds or ms of net time pass; returns the condition. Each step
    /// leaves the UDP sockets a moment to deliver.
    /// </summary>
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

using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace Net.Services.RcuV2.Tests
{
  /// <summary>
  /// The shipped descriptions compiled once, 030's NetManager over them with a ticker the tests
  /// step, and a net "NET" with the client device (VID 13) at "1" and the beacon stand-ins
  /// (stubs/Devices) of the localizer at "2" and the DME at "4". All net work runs on one
  /// exclusive scheduler: the drivers' requests and the steps of the net never overlap.
  /// </summary>
  public class BeaconNet : IDisposable
  {
    public const string LocPath = "2";
    public const string DmePath = "4";

    public BeaconNet()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      bin = Path.Combine(Path.GetTempPath(), "rcuv2-tests-" + Guid.NewGuid().ToString("N"));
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
      Check(Net.bind(new NetPath("1"), client, 1), "bind client");

      Loc = Put("LocV2", LocPath);
      Dme = Put("DmeV2M1", DmePath);

      Service = new TestNetService(Net, Factory);
      Host = new UrbHost(Service);
      Pump(Host.GetMap().RefreshDevice(LocPath));
      Pump(Host.GetMap().RefreshDevice(DmePath));
    }

    private StandIn Put(string id, string path)
    {
      var device = StandIn.create(id);
      device.installURBDriver();
      device.installNODEDriver();
      Check(Net.bind(new NetPath(path), device, 1), "bind " + id);
      return StandIn.of(device);
    }

    static void Check(eVirtualNetResult result, string what)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(what + ": " + result);
    }

    public iVirtualNet Net { get; }
    public StepTicker Ticker { get; }
    public StandIn Loc { get; }
    public StandIn Dme { get; }
    public IUddbNetService Service { get; }
    public UrbHost Host { get; }

    public TaskFactory Factory { get; } = new TaskFactory(new ConcurrentExclusiveSchedulerPair().ExclusiveScheduler);

    /// <summary>
    /// Steps the net (on the net's scheduler) until the task ends or ms of net time pass, and
    /// returns the task's result (or throws its exception).
    /// </summary>
    public T Pump<T>(Task<T> task, int ms = 10000)
    {
      Pump((Task)task, ms);
      return task.GetAwaiter().GetResult();
    }

    public void Pump(Task task, int ms = 10000)
    {
      for (int t = 0; t < ms && !task.IsCompleted; t += 20)
      {
        Factory.StartNew(() => Ticker.step(20)).Wait();
        // Net time runs no faster than real time, so replies that the thread pool delivers late
        // are not taken for timeouts.
        Thread.Sleep(20);
      }
      Assert.True(task.IsCompleted, "the request did not end");
      task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
      Host.Dispose();
      try { Directory.Delete(bin, true); } catch { }
    }

    readonly string bin;
  }

  [CollectionDefinition("beacons")]
  public class BeaconCollection : ICollectionFixture<BeaconNet> { }

  public class TestNetService : IUddbNetService
  {
    public TestNetService(iVirtualNet net, TaskFactory factory)
    {
      Net = net;
      DeviceLibrary = net.Library;
      Factory = factory;
    }

    public iVirtualNet Net { get; }
    public iUDDB Uddb => null;
    public UddbInfo UddbInfo => new UddbInfo();
    public TaskFactory Factory { get; }
    public iDeviceLibrary DeviceLibrary { get; }
    public Library ProbeLibrary => throw new NotSupportedException();
    public global::Tormeno.Net.Service.Diag.Library DiagLibrary => throw new NotSupportedException();
    public SymbolLibrary SymbolLibrary => throw new NotSupportedException();
    public GlobalActionLibrary GlobalActionLibrary => throw new NotSupportedException();
    public Task Init(CancellationToken token) => Task.CompletedTask;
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
  }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using Tests.Shared;
using Net.Services;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using Tormeno.Net.Libs;
using Xunit;

namespace Net.Services.Mds.Tests
{
  /// <summary>
  /// Compiles uddb/ once and builds one net in memory on a net thread of its own: the client
  /// device (VID 13) at "1", an ASCD stand-in at "2" and a GSPN-1 stand-in at "3" (stubs/Devices:
  /// answered from their descriptions). The net is ticked on its thread while a test waits.
  /// </summary>
  public class MdsFixture : IDisposable
  {
    public const string AscdPath = "2";
    public const string GspnPath = "3";

    private readonly string _bin;
    private readonly SingleThreadTaskScheduler _thread = new SingleThreadTaskScheduler("net", 1000);

    public MdsFixture()
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      _bin = Path.Combine(Path.GetTempPath(), "mds-tests-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(_bin);
      if (!new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), _bin, new List<string> { "ru" }, new List<string>(), new List<string>()))
        throw new InvalidOperationException("uddb/ does not compile");
      Factory = new TaskFactory(_thread);
      Factory.StartNew(() =>
      {
        var db = new UDDB();
        db.load(_bin, "ru");
        NetManager.Instance.init(db, new ManualTicker());
        Net = NetManager.Instance.createNet("NET");
        var client = DeviceFactory.createVirtualDevice(NetManager.Instance, new DeviceCard(13) { SN = 1 });
        client.installURBDriver();
        client.installINFRADriver();
        Check(Net.bind(new NetPath("1"), client, 0));
        Ascd = Add("ASCD", AscdPath);
        Gspn = Add("GSPN1", GspnPath);
      }).Wait();
      Service = new TestNetService(Net, Factory, actions: false);
      Host = new UrbHost(Service);
    }

    private StandIn Add(string name, string path)
    {
      var device = (VirtualDevice)StandIn.create(name);
      device.installURBDriver();
      device.installNODEDriver();
      Check(Net.bind(new NetPath(path), device, 1));
      return StandIn.of(device);
    }

    private static void Check(eVirtualNetResult result)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(result.ToString());
    }

    public iVirtualNet Net { get; private set; }
    public TaskFactory Factory { get; }
    public IUddbNetService Service { get; }
    public UrbHost Host { get; }
    public StandIn Ascd { get; private set; }
    public StandIn Gspn { get; private set; }
    public iDeviceLibrary Lib => Net.Library;

    /// <summary>The stand-in's own interface (the device's private one).</summary>
    public DescribedInterface Own(StandIn device)
    {
      return device.getInterface(device.Device.Description.Interfaces
        .First(a => a.ID == WellKnownStuff.getInterfaceID(WellKnownInterface.device)).Name);
    }

    /// <summary>Ticks the net on its thread until the task ends (at most 10 s of net time).</summary>
    public T Wait<T>(Task<T> task)
    {
      Wait((Task)task);
      return task.Result;
    }

    public void Wait(Task task)
    {
      for (int i = 0; i < 500 && !task.IsCompleted; i++)
      {
        Factory.StartNew(() => NetManager.Instance.syncTick()).Wait();
        Thread.Sleep(2);
      }
      task.GetAwaiter().GetResult();
    }

    public void Dispose()
    {
      try { Directory.Delete(_bin, true); } catch { }
    }
  }

  [CollectionDefinition("mds")]
  public class MdsCollection : ICollectionFixture<MdsFixture> { }
}

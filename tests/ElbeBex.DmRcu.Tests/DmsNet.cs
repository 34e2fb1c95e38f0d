/*
 * Starts a DMS server and a client net in process, and runs both on one loop thread. The
 * constructor copies the shipped descriptions, writes the description of a test object, and starts
 * DmsHost. It then binds two StandIn objects, applies the caller's configure callback, saves, and
 * restarts the DMS. Finally it links a client net to the DMS over UDP. Work from tests goes
 * through Factory into a queue. The loop thread drains the queue, then ticks the DMS, so queued
 * work and net ticks never overlap. Dispose stops that thread before tearing anything down. The
 * class also acts as the net service and the IoC container that client code asks for.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using DmsServer;
using Net.Services;
using TELSAVEL.DM.DMS;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.FrontEnd;
using Tormeno.UDDB;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeBex.DmRcu.Tests
{
  /// <summary>
  /// A DMS server built by DmsServer's DmsHost on a fresh data folder, with the shipped
  /// descriptions plus one monitored object (DmsTestObject: URB, INFRA, RCU_C, TRACE, answered by the
  /// device stand-in; Nav with a peleng fountain) at the DMS net's directions 3 and 4, configured as objects A1 and A2
  /// of group A (a test may configure more before the DMS restarts); and a
  /// client net linked to it over UDP on 127.0.0.1:16300+. One thread owns both nets: it runs the
  /// work handed to <see cref="Factory"/> and ticks the network.
  /// </summary>
  public sealed class DmsNet : IUddbNetService, IUrbHost, IUrbIoC, IDisposable
  {
    public const string cObjectName = "DmsTestObject";
    public const string cDmsPath = "2F";
    /// <summary>
    /// Each instance takes two consecutive ports. The counter is not locked, but the assembly
    /// attribute turns off parallel tests.
    /// </summary>
    private static int next_port = 16300;

    private readonly BlockingCollection<Task> queue = new BlockingCollection<Task>();
    private readonly Thread thread;
    private readonly string root;
    /// <summary>
    /// Volatile, so the loop thread sees the stop set by Dispose.
    /// </summary>
    private volatile bool stop;

    public DmsNet(Action<DmsNet> configure = null)
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      root = Path.Combine(Path.GetTempPath(), "dmrcu-tests-" + Guid.NewGuid().ToString("N"));
      var uddb = Path.Combine(root, "uddb");
      Directory.CreateDirectory(uddb);
      // Maps each interface id to its name, read with the regex from the shipped descriptions. The
      // generated description below refers to interfaces by name.
      var names = new Dictionary<int, string>();
      foreach (var f in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "uddb")))
      {
        File.Copy(f, Path.Combine(uddb, Path.GetFileName(f)));
        foreach (Match m in Regex.Matches(File.ReadAllText(f), @"interface\s+(\w+)\s*\{\s*id\s*=\s*(\d+)"))
          names[int.Parse(m.Groups[2].Value)] = m.Groups[1].Value;
      }
      // If an interface id is missing from names, the lookup throws KeyNotFoundException.
      File.WriteAllText(Path.Combine(uddb, cObjectName + ".dev"), $"device {cObjectName}\n{{\n id = 9001\n vid = 9001\n cid = 1\n version = 1.0\n interface URB\n interface {names[WellKnownInterface.Infra.getInterfaceID()]}\n interface {names[WellKnownInterface.RCU_C.getInterfaceID()]}\n interface {names[WellKnownInterface.Trace.getInterfaceID()]}\n interface {names[WellKnownInterface.Nav.getInterfaceID()]}\n}}\n");

      // For example, the first instance uses 16300 for the DMS and 16301 for the client; the next
      // one uses 16302 and 16303.
      int dms_port = next_port++, client_port = next_port++;
      Host = new DmsHost(new DmsSettings
      {
        Uddb = uddb,
        DataDir = Path.Combine(root, "data"),
        NetName = "dms" + dms_port,
        SerialNumber = 1001,
        Ports = { new DmsSettings.Port { Direction = 1, Type = ePortType.Udp, Option = $"local(127.0.0.1:{dms_port}) remote(127.0.0.1:{client_port})" } },
      });
      // The host has to be started before DM.Conf can be edited. The save and restart at the end
      // make the DMS load every change, including the caller's.
      Host.start();
      Host.DM.Conf.getConfByName("groupA").Value.display_name = "Группа A";
      Object = addObject(3, "objA1");
      Object2 = addObject(4, "objA2");
      configure?.Invoke(this);
      Host.DM.Conf.save();
      Host.restart();

      Net = NetManager.Instance.createNet("client" + dms_port);
      Net.bindUDPPort(new NetPath(2), $"local(127.0.0.1:{client_port}) remote(127.0.0.1:{dms_port})");
      Client = DeviceFactory.createVirtualDevice(Net.Library.getDevice("Console"));
      Net.bind(new NetPath(1), Client, 0);
      Client.installURBDriver();
      DeviceLibrary = Net.Library;

      // Every task started through Factory goes to LoopScheduler, which puts it in the queue
      // served by the loop thread.
      Factory = new TaskFactory(CancellationToken.None, TaskCreationOptions.None, TaskContinuationOptions.None, new LoopScheduler(this));
      // A background thread cannot keep the test process alive if Dispose is never called.
      thread = new Thread(run) { IsBackground = true, Name = "net" };
      thread.Start();
    }

    public DmsHost Host { get; }

    /// <summary>Object A1 at direction 3.</summary>
    public StandIn Object { get; }

    /// <summary>Object A2 at direction 4.</summary>
    public StandIn Object2 { get; }

    /// <summary>
    /// Binds a StandIn device at direction dir, then enables the named DMS record and points it at
    /// that path.
    /// </summary>
    private StandIn addObject(int dir, string record)
    {
      var dev = StandIn.create(cObjectName);
      Assert.Equal(eVirtualNetResult.Ok, Host.Net.bind(new NetPath((byte)dir), dev, 0));
      dev.installURBDriver();
      dynamic obj = Host.DM.Conf.getConfByName(record).Value;
      obj.enabled = 1;
      obj.path = dir.ToString();
      return StandIn.of(dev);
    }

    public iVirtualDevice Client { get; }

    private void run()
    {
      while (!stop)
      {
        // Runs all queued work before each tick, so tasks and network ticks never run at the same
        // time.
        while (queue.TryTake(out var t))
          ((LoopScheduler)Factory.Scheduler).run(t);
        Host.tick();
        Thread.Sleep(2);
      }
    }

    /// <summary>Runs an action on the net thread and waits for it.</summary>
    public T Invoke<T>(Func<T> f) => Factory.StartNew(f).GetAwaiter().GetResult();

    /// <summary>Waits for a task, at most timeout_ms.</summary>
    public static T Wait<T>(Task<T> t, int timeout_ms = 30000)
    {
      // A timeout fails the test instead of blocking it.
      Assert.True(t.Wait(timeout_ms), "timed out");
      return t.Result;
    }

    /// <summary>Waits until done holds (checked on the net thread).</summary>
    public bool WaitFor(Func<bool> done, int timeout_ms = 30000)
    {
      var until = DateTime.Now.AddMilliseconds(timeout_ms);
      while (DateTime.Now < until)
      {
        // done is run through Invoke, on the net thread, and checked again every 20 ms.
        if (Invoke(done))
          return true;
        Thread.Sleep(20);
      }
      return false;
    }

    public void Dispose()
    {
      // The loop must have stopped before the host is disposed and the ports unbound, otherwise a
      // tick could touch them. Errors while deleting the folder are ignored.
      stop = true;
      thread.Join();
      Host.Dispose();
      foreach (var p in Net.AllPorts.ToList())
        Net.unbindPort(p.Path);
      NetManager.Instance.removeNet(Net.Name);
      try { Directory.Delete(root, true); } catch { }
    }

    private sealed class LoopScheduler : TaskScheduler
    {
      private readonly DmsNet host;
      public LoopScheduler(DmsNet host) { this.host = host; }
      public void run(Task t) => TryExecuteTask(t);
      protected override void QueueTask(Task task) => host.queue.Add(task);
      /// <summary>
      /// A task runs inline only on the loop thread. From any other thread it goes to the queue, so
      /// Invoke called from inside the loop does not wait on itself.
      /// </summary>
      protected override bool TryExecuteTaskInline(Task task, bool previouslyQueued) => Thread.CurrentThread == host.thread && TryExecuteTask(task);
      protected override IEnumerable<Task> GetScheduledTasks() => host.queue.ToArray();
    }

    #region IUddbNetService, IUrbHost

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

    public IUrbIoC IoC => this;
    public IMapService GetMap() => throw new NotSupportedException();
    /// <summary>
    /// Every service is this object. Asking for a type that DmsNet does not implement throws
    /// InvalidCastException.
    /// </summary>
    public T Resolve<T>() => (T)(object)this;
    public bool TryResolve<T>(out T service) { service = (T)(object)this; return true; }
    public void Register<T>(T service) => throw new NotSupportedException();

    #endregion
  }
}

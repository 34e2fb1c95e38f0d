using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Devices;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.UDDB;

namespace Tests.Shared
{
  /// <summary>The net set-up steps the test fixtures share.</summary>
  public static class TestNet
  {
    /// <summary>Compiles uddb/ (beside the tests) into a new temp folder named from prefix, loads it and starts NetManager over the ticker; returns the folder.</summary>
    public static string start(string prefix, StepTicker ticker)
    {
      Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
      var bin = Path.Combine(Path.GetTempPath(), prefix + "-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(bin);
      if (!new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>()))
        throw new InvalidOperationException("uddb/ does not compile");
      load(bin, ticker);
      return bin;
    }

    /// <summary>Loads the descriptions compiled into bin and starts NetManager over the ticker.</summary>
    public static void load(string bin, StepTicker ticker)
    {
      var db = new UDDB();
      db.load(bin, "ru");
      NetManager.Instance.init(db, ticker);
    }

    /// <summary>Binds a's UDP port at direction da (127.0.0.1:port) to b's at db (127.0.0.1:port + 1).</summary>
    public static void bindUdp(iVirtualNet a, int da, iVirtualNet b, int db, int port)
    {
      check(a.bindUDPPort(new NetPath(da.ToString()), $"local(127.0.0.1:{port}) remote(127.0.0.1:{port + 1})"));
      check(b.bindUDPPort(new NetPath(db.ToString()), $"local(127.0.0.1:{port + 1}) remote(127.0.0.1:{port})"));
    }

    /// <summary>Binds the UDP pair (see bindUdp) and steps until both directions are Online.</summary>
    public static void link(StepTicker ticker, iVirtualNet a, int da, iVirtualNet b, int db, int port)
    {
      bindUdp(a, da, b, db, port);
      if (!ticker.run(() => a.MasterHub.Hub.getDirectionState(da) == Tormeno.Net.Pipeline.eState.Online
                            && b.MasterHub.Hub.getDirectionState(db) == Tormeno.Net.Pipeline.eState.Online))
        throw new InvalidOperationException("the UDP link does not come up");
    }

    /// <summary>Puts up the stand-in (stubs/Devices) of the device id with its URB and NODE drivers at path of the net.</summary>
    public static iVirtualDevice standIn(iVirtualNet net, string id, string path)
    {
      var device = StandIn.create(id);
      device.installURBDriver();
      device.installNODEDriver();
      check(net.bind(new NetPath(path), device, 1), "bind " + id);
      return device;
    }

    /// <summary>Puts up a virtual device of the VID (SN 1) with its URB and INFRA drivers at path of the net, bound by its only socket as the client device of the ElbeBex start.</summary>
    public static void client(iVirtualNet net, int vid, string path)
    {
      var device = DeviceFactory.createVirtualDevice(NetManager.Instance, new DeviceCard(vid) { SN = 1 });
      device.installURBDriver();
      device.installINFRADriver();
      check(net.bind(new NetPath(path), device, 0), "bind " + path);
    }

    /// <summary>Refreshes the net's map (its topology, as NetBuilder's map does) and steps until the refresh completes.</summary>
    public static void refresh(StepTicker ticker, iVirtualNet net)
    {
      var done = false;
      net.Map.refresh(map => done = true);
      if (!ticker.run(() => done))
        throw new InvalidOperationException("the map refresh does not complete");
    }

    /// <summary>Throws unless the net answered Ok.</summary>
    public static void check(eVirtualNetResult result, string what = null)
    {
      if (result != eVirtualNetResult.Ok)
        throw new InvalidOperationException(what == null ? result.ToString() : what + ": " + result);
    }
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

    /// <summary>Steps until the task ends or ms of net time pass; returns its result or throws its exception.</summary>
    public T wait<T>(Task<T> task, int ms = 5000)
    {
      run(() => task.IsCompleted, ms);
      return task.GetAwaiter().GetResult();
    }

    /// <summary>Steps until the task ends or ms of net time pass; throws its exception.</summary>
    public void wait(Task task, int ms = 5000)
    {
      run(() => task.IsCompleted, ms);
      task.GetAwaiter().GetResult();
    }

    /// <summary>
    /// Steps the net on its own thread (net) until the task ends or ms of net time pass, and
    /// returns the task's result (or throws its exception).
    /// </summary>
    public T pump<T>(TaskFactory net, Task<T> task, int ms = 10000)
    {
      pump(net, (Task)task, ms);
      return task.GetAwaiter().GetResult();
    }

    public void pump(TaskFactory net, Task task, int ms = 10000)
    {
      for (int t = 0; t < ms && !task.IsCompleted; t += 20)
      {
        net.StartNew(() => step(20)).Wait();
        // Net time runs no faster than real time, so replies that the thread pool delivers late
        // are not taken for timeouts.
        Thread.Sleep(20);
      }
      Xunit.Assert.True(task.IsCompleted, "the request did not end");
      task.GetAwaiter().GetResult();
    }
  }
}

using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DmsServer;
using Net.Services;
using Net.Services.Caps;
using TELSAVEL.DM.DMS;
using Tests.Shared;
using Tormeno.Net;
using Xunit;

// The DMS host (re)starts the process-wide NetManager: the test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElbeBex.Caps.Tests
{
  /// <summary>
  /// The capabilities editor's driver on the DMS: a DmsServer host in-process with the shipped
  /// settings (dms.settings.json: its caps values) and descriptions, its URB port on UDP
  /// 127.0.0.1, and the workstation's net linked to it; from there the DMS is at "2F".
  /// </summary>
  public class DmsCapsTests
  {
    [Fact]
    public void The_editor_lists_the_keys_the_DMS_serves_and_reads_their_values()
    {
      var settings = DmsSettings.load(Path.Combine(AppContext.BaseDirectory, DmsSettings.cFileName));
      var root = Path.Combine(Path.GetTempPath(), "caps-dms-" + Guid.NewGuid().ToString("N"));
      settings.Uddb = Path.Combine(AppContext.BaseDirectory, "uddb");
      settings.DataDir = root;
      settings.Ports = new() { new DmsSettings.Port { Direction = 1, Type = ePortType.Udp, Option = "local(127.0.0.1:16611) remote(127.0.0.1:16612)" } };
      var host = new DmsHost(settings);
      iVirtualNet net = null;
      try
      {
        host.start();
        net = NetManager.Instance.createNet("caps-client");
        TestNet.check(net.bindUDPPort(new NetPath(2), "local(127.0.0.1:16612) remote(127.0.0.1:16611)"));
        bool Run(Func<bool> done)
        {
          for (var end = DateTime.Now.AddSeconds(20); !done() && DateTime.Now < end; Thread.Sleep(2))
            host.tick();
          return done();
        }
        T Await<T>(Task<T> task)
        {
          Run(() => task.IsCompleted);
          return task.GetAwaiter().GetResult();
        }
        Assert.True(Run(() => net.MasterHub.Hub.getDirectionState(2) == Tormeno.Net.Pipeline.eState.Online));

        using (var caps = Await(CapsHelpers.GetCaps(new UrbHost(new TestNetService(net, actions: false)), "2F", (int)WellKnownDevice.DMS)))
        {
          var keys = caps.GetAvalableKeys().ToArray();
          Assert.Equal(settings.Caps.Keys.OrderBy(a => a), keys.Select(a => a.Id));
          Assert.All(keys, a => Assert.True(a.IsReadOnly));
          Assert.Equal(keys.Select(a => settings.Caps[a.Id]), keys.Select(a => Await(caps.Get(a.Name))));
        }
      }
      finally
      {
        if (net != null)
        {
          foreach (var p in net.AllPorts.ToList())
            net.unbindPort(p.Path);
          NetManager.Instance.removeNet(net.Name);
        }
        host.Dispose();
        try { Directory.Delete(root, true); } catch { }
      }
    }
  }
}

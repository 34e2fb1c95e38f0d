using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Services;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.UDDB;

namespace Tests.Shared
{
  /// <summary>
  /// The loaded net as the ElbeBex start hands it over, without a net thread: the tests step the
  /// net themselves, so the work runs inline unless a factory is given. With actions the global
  /// action library is built on first use; without, asking for it throws.
  /// </summary>
  public class TestNetService : IUddbNetService
  {
    public TestNetService(iVirtualNet net, TaskFactory factory = null, bool actions = true)
    {
      Net = net;
      DeviceLibrary = net.Library;
      Factory = factory;
      this.actions = actions;
    }

    public iVirtualNet Net { get; }
    public iUDDB Uddb => null;
    public UddbInfo UddbInfo => new UddbInfo();
    public TaskFactory Factory { get; }
    public iDeviceLibrary DeviceLibrary { get; }
    public Library ProbeLibrary => throw new NotSupportedException();
    public global::Tormeno.Net.Service.Diag.Library DiagLibrary => throw new NotSupportedException();
    public SymbolLibrary SymbolLibrary => throw new NotSupportedException();
    public GlobalActionLibrary GlobalActionLibrary => actions ? _actions ?? (_actions = new GlobalActionLibrary(DeviceLibrary)) : throw new NotSupportedException();
    public Task Init(CancellationToken token) => Task.CompletedTask;

    readonly bool actions;
    GlobalActionLibrary _actions;
  }
}

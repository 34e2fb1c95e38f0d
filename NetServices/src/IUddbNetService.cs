using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.UDDB;
using TELSAVEL.Net.Services.Probe.Model;

namespace Net.Services
{
  /// <summary>
  /// The loaded device network as the drivers and tools see it: the net, the device description
  /// database and the libraries built over it. <see cref="Factory"/> runs work on the thread that
  /// owns the net; every net object is touched only there.
  /// </summary>
  public interface IUddbNetService
  {
    iVirtualNet Net { get; }
    iUDDB Uddb { get; }
    UddbInfo UddbInfo { get; }
    TaskFactory Factory { get; }
    iDeviceLibrary DeviceLibrary { get; }
    Library ProbeLibrary { get; }
    global::Tormeno.Net.Service.Diag.Library DiagLibrary { get; }
    SymbolLibrary SymbolLibrary { get; }
    GlobalActionLibrary GlobalActionLibrary { get; }

    /// <summary>
    /// Fills Net, DeviceLibrary, Factory and UddbInfo once the network is loaded.
    /// </summary>
    Task Init(CancellationToken token);
  }
}

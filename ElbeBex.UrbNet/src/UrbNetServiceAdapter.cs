/*
 * Adapts the URB net service to IUddbNetService. Init runs on the singleton's dispatcher thread
 * and captures the virtual net, its device library, a TaskFactory bound to that thread and the
 * database version. Four libraries (probe, diagnostics, symbol and global action) are built from
 * the device library on first access, using double-checked locking with one lock each. So Init
 * must have completed, after a successful Load, before any of them is read. Probe creation throws
 * an AggregateException of the library's collected exceptions, and the other three call
 * defferedThrow on their exception logs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Desc.Profile;
using Tormeno.UDDB;
using TELSAVEL.Net.Services.Probe.Model;
using Net.Services;

namespace ElbeBex.UrbNet
{
  public class UrbNetServiceAdapter : IUddbNetService
  {
    private readonly IUrbNetService _net;
    private SymbolLibrary _symbol;
    private global::Tormeno.Net.Service.Diag.Library _diag;
    private Library _probe;
    private GlobalActionLibrary _globalAction;

    private readonly object _syncSymbol = new object();
    private readonly object _syncDiag = new object();
    private readonly object _syncProbe = new object();
    private readonly object _syncGlobalAction = new object();


    public UrbNetServiceAdapter(IUrbNetService net)
    {
      _net = net;

      if (net == null) throw new ArgumentNullException(nameof(net));
    }

    public iVirtualNet Net { get; set; }
    /// <summary>
    /// The database the net's device library was built from (set by Init).
    /// </summary>
    public iUDDB Uddb => DeviceLibrary?.UDDB;
    public UddbInfo UddbInfo { get; set; }

    /// <summary>
    /// Schedules on the dispatcher's synchronization context, because Init creates it on that
    /// thread.
    /// </summary>
    public TaskFactory Factory { get; set; }
    public iDeviceLibrary DeviceLibrary { get; set; }

    public Library ProbeLibrary
    {
      get
      {
        // Once built, a library is never rebuilt. If creation throws, the field stays null and the
        // next access tries again.
        if (_probe == null)
        {
          lock (_syncProbe)
          {
            if (_probe == null)
              _probe = CreateProbeLibrary();
          }
        }
        return _probe;
      }
    }

    private Library CreateProbeLibrary()
    {
      var lib = new Library(DeviceLibrary);
      if (lib.Exceptions.Any())
        throw new AggregateException(lib.Exceptions);
      return lib;
    }

    public global::Tormeno.Net.Service.Diag.Library DiagLibrary
    {
      get
      {
        if (_diag == null)
        {
          lock (_syncDiag)
          {
            if (_diag == null)
              _diag = CreateDiagLibrary();
          }
        }
        return _diag;
      }
    }

    private global::Tormeno.Net.Service.Diag.Library CreateDiagLibrary()
    {
      var lib = new global::Tormeno.Net.Service.Diag.Library(DeviceLibrary);

      lib.ExceptionLog.defferedThrow();

      return lib;
    }

    public SymbolLibrary SymbolLibrary
    {
      get
      {
        if (_symbol == null)
        {
          lock (_syncSymbol)
          {
            if (_symbol == null)
              _symbol = CreateSymbolLybrary();
          }
        }
        return _symbol;
      }
    }

    private SymbolLibrary CreateSymbolLybrary()
    {
      var lib = new SymbolLibrary(DeviceLibrary);
      lib.ExceptionLog.defferedThrow();

      return lib;
    }

    public GlobalActionLibrary GlobalActionLibrary
    {
      get
      {
        if (_globalAction == null)
        {
          lock (_syncGlobalAction)
          {
            if (_globalAction == null)
              _globalAction = CreateGlobalActionLibrary();
          }
        }
        return _globalAction;
      }
    }

    private GlobalActionLibrary CreateGlobalActionLibrary()
    {
      var lib = new GlobalActionLibrary(DeviceLibrary);
      lib.ExceptionLog.defferedThrow();

      return lib;
    }

    public Task Init(CancellationToken token)
    {
      // Runs on UrbNetService.Instance's dispatcher. Before Load has built the net, VirtualNet is
      // null and reading Library throws.
      return UrbNetService.Instance.Dispatcher.InvokeAsync(() =>
      {
        Factory = new TaskFactory(TaskScheduler.FromCurrentSynchronizationContext());
        this.Net = _net.VirtualNet;
        this.DeviceLibrary = _net.VirtualNet.Library;
        // Uddb derives from DeviceLibrary, so the library is assigned first. The version is null
        // when the library has no database.
        UddbInfo = new UddbInfo() { Version = Uddb?.GetVersion() };
      }).Task;
    }
  }
}

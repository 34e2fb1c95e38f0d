/*
 * Hosts the URB net as a process-wide singleton on its own dispatcher thread. The first Instance
 * access starts that thread, constructs the service there and runs its dispatcher, so every
 * Internal method must run on that thread (VerifyAccess). Load copies the settings and loads the
 * device database: text sources when any .dev or .ifc file exists, otherwise a binary file for the
 * language. It then builds the default net with the client device bound at path "1", and binds the
 * configured ports. Port and service operations are marshalled to that dispatcher, and
 * DisposeAsync disposes the registered service factories and shuts the dispatcher down.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.URB;
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Ports;
using Tormeno.UDDB;
using NLog;
using ElbeBex.Core.Extentions;
using Tormeno.Net.Desc.Profile;
using Type = System.Type;

namespace ElbeBex.UrbNet
{
  public class UrbNetService : DispatcherObject, IUrbNetService, IAsyncDisposable
  {
    public const string DevFileExt = "*.dev";
    public const string IfcFileExt = "*.ifc";
    public const string BinFileExt = ".uddb";
    public const int PortRefreshTimeMs = 500;
    public const string DefaultNetName = "NET";
    public const int ClientDeviceVid = 13;
    public const string ClientBindVirtualPath = "1";
    public const int ClientBindDirection = 0;
    /// <summary>
    /// Set once by the dispatcher thread in CreateUrbNet and never cleared, so after DisposeAsync
    /// the shut-down instance keeps being returned.
    /// </summary>
    private static IUrbNetService _instance;
    private static readonly object Sync = new object();
    private static readonly Logger Logger = LogManager.GetCurrentClassLogger();
    /// <summary>
    /// Static subject that receives exceptions left unhandled on the dispatcher thread;
    /// OnUnhandledException exposes it.
    /// </summary>
    private static readonly Subject<Exception> UnhandledExceptionSubject = new Subject<Exception>();
    private UDDB _uddb;
    private iVirtualNet _defaultNet;
    private VirtualDevice _clientDevice;
    private UrbUser _user;
    private IDisposable _netTickTimer;

    public static IUrbNetService Instance
    {
      get { return _instance ?? CreateUrbNet(); }
    }

    private static IUrbNetService CreateUrbNet()
    {
      lock (Sync)
      {
        if (_instance != null)
          return _instance;

        // The service is constructed on the new thread because, as a DispatcherObject, it binds to
        // the dispatcher of the thread that constructs it. Dispatcher and every VerifyAccess call
        // then refer to that thread. The event makes the caller wait, while holding Sync, until
        // construction is done.
        var ev = new AutoResetEvent(false);

        new Thread(_ =>
        {
          _instance = new UrbNetService();

          // Signalled before the handler is attached and before the dispatcher runs. Work queued
          // by callers in that gap runs once Dispatcher.Run starts.
          ev.Set();

          Dispatcher.CurrentDispatcher.UnhandledException +=
            (s, l) => UnhandledExceptionSubject.OnNext(l.Exception);

          // Pumps queued work until DisposeAsync calls InvokeShutdown.
          Dispatcher.Run();
        })
        {
          // A background thread does not keep the process alive. The culture prefers the process
          // default culture, then the default UI culture, then the creating thread's culture.
          Name = "URB NET THREAD",
          IsBackground = true,
          CurrentCulture = System.Globalization.CultureInfo.DefaultThreadCurrentCulture ??
                           System.Globalization.CultureInfo.DefaultThreadCurrentUICulture ??
                           System.Globalization.CultureInfo.CurrentCulture,
          CurrentUICulture = System.Globalization.CultureInfo.DefaultThreadCurrentUICulture ??
                             System.Globalization.CultureInfo.CurrentUICulture
        }.Start();

        ev.WaitOne();

        return _instance;
      }
    }

    /// <summary>
    /// One factory per ServiceType. RegisterService and DisposeAsync lock on this dictionary
    /// itself.
    /// </summary>
    private readonly Dictionary<Type, INetServiceFactory> _services = new Dictionary<Type, INetServiceFactory>();

    private UrbNetService()
    {
    }

    public bool IsLoad { get; private set; }

    /// <summary>
    /// Runs in two dispatcher steps: the database first, because the net is initialised from it,
    /// then the net with the client device. A failing step throws LoadUddbException or
    /// LoadNetException and leaves IsLoad false, so a later Load starts again from the database.
    /// </summary>
    public async Task Load(UrbNetSettings settings, Action<DbInfo> infoCallback = null)
    {
      if (settings == null)
        throw new ArgumentNullException("settings");

      infoCallback = infoCallback ?? ((_) => { });

      // Works on a deep copy, so the caller may change its settings or port objects while the
      // steps run on the other thread.
      var set = new UrbNetSettings(settings);

      await Dispatcher.InvokeAsync(() => InternalLoadUddb(set, infoCallback));

      // A load after a successful one is rejected whole: the loaded net and its ports stay.
      if (IsLoad)
        return;

      await Dispatcher.InvokeAsync(() => InternalLoadNet(set));

      // Set before the ports are bound, because VerifyLoaded in AddPort would reject every port
      // otherwise. The service therefore counts as loaded even if no port binds.
      IsLoad = true;
      foreach (var p in set.Ports)
      {
        try
        {
          // Ports bind one at a time in array order. A failing port is logged and skipped, so no
          // port failure makes Load fail. For an AggregateException only the inner exception is
          // logged.
          await AddPort(p);
        }
        catch (AggregateException exp)
        {
          Logger.Warn(exp.InnerException, "Port {0} not binded", p);
        }
        catch (Exception exp)
        {
          Logger.Warn(exp, "Port {0} not binded", p);
        }
      }
    }

    public iVirtualNet VirtualNet
    {
      get { return _defaultNet; }
    }

    public iVirtualDevice VirtualDevice
    {
      get { return _clientDevice; }
    }

    public iUser CurrentUser
    {
      get { return GetCurrentUser; }
    }

    /// <summary>
    /// Checks the thread first, then throws NotLoadException unless Load has built the net.
    /// </summary>
    private void VerifyLoaded(string action)
    {
      VerifyAccess();

      if (!IsLoad)
      {
        var message = string.Format("Unable '{0}': service not initialized", action);
        Logger.Error(message);
        throw new NotLoadException(message);
      }
    }

    /// <summary>
    /// Handler for the net's log system, subscribed in InternalLoadNet, whose filter lets all four
    /// levels through.
    /// </summary>
    private static void LogSystemOnMessage(eLogType type, string sender, string text)
    {
      switch (type)
      {
        case eLogType.Trace:
          Logger.Trace("{0}:{1}", sender, text);
          break;
        case eLogType.Warn:
          // Warnings are written at Trace level just like Trace and Info messages; only Error maps
          // to Logger.Error.
          Logger.Trace("{0}:{1}", sender, text);
          break;
        case eLogType.Info:
          Logger.Trace("{0}:{1}", sender, text);
          break;
        case eLogType.Error:
          Logger.Error("{0}:{1}", sender, text);
          break;
        default:
          throw new ArgumentOutOfRangeException("type");
      }
    }

    /// <summary>
    /// Needs _uddb loaded, since NetManager.init takes it. The client device comes from a
    /// DeviceCard with the client VID and the configured serial number, and a null device means the
    /// database lacks it. The NODE driver is installed only when the device hub has a node, and any
    /// bind result other than Ok throws.
    /// </summary>
    private void InternalLoadNet(UrbNetSettings settings)
    {
      VerifyAccess();

      NetManager.Instance.init(_uddb, null, 256);

      NetManager.Instance.PortManager.RefreshTime = PortRefreshTimeMs;
      NetManager.Instance.LogSystem.onMessage += LogSystemOnMessage;
      NetManager.Instance.LogSystem.Filter = eLogType.Trace | eLogType.Info | eLogType.Warn | eLogType.Error;

      _defaultNet = NetManager.Instance.createNet(DefaultNetName);


      var devcard = new DeviceCard(ClientDeviceVid);
      devcard.SN = settings.SerialNumber;

      _clientDevice = DeviceFactory.createVirtualDevice(NetManager.Instance, devcard);

      if (_clientDevice == null)
      {
        Logger.Error("Couldn't find client device in uddb with cid {0}", ClientDeviceVid);
        throw new LoadNetException("Couldn't find client device in uddb");
      }

      // Device log messages go up to the net's log system and so reach LogSystemOnMessage.
      _clientDevice.Logger.Parent = NetManager.Instance.LogSystem;

      VirtualDeviceStuff.installURBDriver(_clientDevice);
      VirtualDeviceStuff.installINFRADriver(_clientDevice,
        new InfraArgs("Tormeno (" + Environment.MachineName + " " + Environment.UserName + ")"));

      if (_clientDevice.Hub.Node != null)
        VirtualDeviceStuff.installNODEDriver(_clientDevice);

      eVirtualNetResult ret = _defaultNet.bind(new NetPath(ClientBindVirtualPath), _clientDevice, ClientBindDirection);

      if (ret != eVirtualNetResult.Ok)
      {
        Logger.Error("Couldn't bind client device to virtual net. Bind result={0}", ret);
        throw new LoadNetException("Couldn't bind client device to virtual net");
      }
    }

    /// <summary>
    /// Collects *.dev and *.ifc files in the folder and, recursively, in every subfolder; Union
    /// drops duplicate paths. A missing folder makes Directory throw, and InternalLoadUddb wraps
    /// that in LoadUddbException.
    /// </summary>
    private IEnumerable<string> GetUddbTextFilePaths(string folderPath)
    {
      VerifyAccess();

      IEnumerable<string> files = Directory.GetFiles(folderPath, DevFileExt)
        .Union(Directory.GetFiles(folderPath, IfcFileExt));

      IEnumerable<string> dirFiles = Directory.GetDirectories(folderPath)
        .SelectMany(GetUddbTextFilePaths);

      return files.Union(dirFiles);
    }


    /// <summary>
    /// Picks the lowest free direction on the default net. Candidate paths are the hex digits of 0
    /// to 15, so index 10 gives "a", and a path is free when it has no socket or its socket has no
    /// edge. Returns null when the net is not built or all 16 paths are taken.
    /// </summary>
    private string GetFreePortPath()
    {
      VerifyAccess();

      if (_defaultNet == null) return null;

      for (int inx = 0; inx < 16; inx++)
      {
        string portName = inx.ToString("x");
        iSocket socket = _defaultNet.getSocket(new NetPath(portName));
        if (socket == null) return portName;
        if (socket.Edge == null) return portName;
      }

      return null;
    }

    private void InternalLoadUddb(UrbNetSettings sett, Action<DbInfo> infoCallback)
    {
      if (sett == null) throw new ArgumentNullException(nameof(sett));
      if (infoCallback == null) throw new ArgumentNullException(nameof(infoCallback));

      VerifyAccess();

      if (IsLoad)
      {
        Logger.Warn("Reinitialization rejected. UrbNet already loaded.");
        return;
      }
      try
      {
        Logger.Trace("Check uddb type from {0}", sett.UddbPath);
        string[] txtFiles = GetUddbTextFilePaths(sett.UddbPath).ToArray();
        // Any text source file under UddbPath selects the text loader. Otherwise one binary file
        // named after the language is read from the folder itself: Lang "en" and UddbPath "db"
        // give "db\en.uddb" on Windows.
        if (txtFiles.Any())
          InternalLoadTextUddb(sett.Lang, sett.UddbPath, infoCallback);
        else
          InternalLoadBinUddb(sett.Lang, sett.UddbPath, infoCallback);
      }
      catch (LoadUddbException)
      {
        // Every failure reaches the caller as LoadUddbException. Exceptions already of that type
        // pass through unchanged, and others become its inner exception.
        throw;
      }
      catch (Exception exp)
      {
        throw new LoadUddbException(null, exp);
      }
    }

    private void InternalLoadBinUddb(string lang, string path, Action<DbInfo> infoCallback)
    {
      Logger.Trace("Loading bin uddb: lang={0} path={1}", lang, path);
      var f = Path.Combine(path, lang + BinFileExt);
      _uddb = new UDDB(new UrbErrorStreamAdapter(Logger));

      // The file is copied into memory so it can be read twice: once for the header compile time,
      // then from position 0 for the load. The callback therefore fires before the database itself
      // loads.
      using (FileStream fs = File.OpenRead(f))
      using (var ms = new MemoryStream())
      {
        fs.CopyTo(ms);
        ms.Position = 0;
        var info = UDDB.getFileInfo(ms);
        infoCallback(new DbInfo() { IsBinary = true, DbCompileTime = info.compile_time });
        ms.Position = 0;
        _uddb.load(ms);
      }
    }

    private void InternalLoadTextUddb(string lang, string path, Action<DbInfo> infoCallback)
    {
      Logger.Trace("Loading text uddb: lang={0} path={1}", lang, path);

      var dddLogger = new UrbErrorStreamAdapter(Logger);
      _uddb = new UDDB(dddLogger);
      // Text sources have no compile time, so the current time is reported. This happens before
      // openDatabase, so the callback fires even if opening then fails.
      infoCallback(new DbInfo() { IsBinary = false, DbCompileTime = DateTime.Now });
      if (!_uddb.Ouroboros.openDatabase(path, lang))
        throw new LoadUddbException("Loading error. See UDDB logger in log files", dddLogger.LogMessages);
    }

    /// <summary>
    /// The returned task yields the path the port was bound to, which is the assigned free path
    /// when Address is blank.
    /// </summary>
    public Task<string> AddPort(PortSettings settings)
    {
      return Dispatcher.InvokeAsync(() => InternalAddPort(settings)).Task;
    }

    public void RemovePort(PortSettings settings)
    {
      // The dispatcher operation is not returned, so the caller is not told if the service is not
      // loaded or the unbind fails.
      Dispatcher.InvokeAsync(() => InternalRemovePort(settings));
    }

    public Task<PortInfo[]> GetPorts()
    {
      return Dispatcher.InvokeAsync(InternalGetPorts).Task;
    }

    private PortInfo[] InternalGetPorts()
    {
      VerifyAccess();
      VerifyLoaded("get ports");

      // Ports come back ordered by their settings address.
      return _defaultNet.AllPorts.Select(a => new PortInfo(a)).OrderBy(a => a.Settings.Address)
        .ToArray();
    }

    private void InternalRemovePort(PortSettings settings)
    {
      VerifyAccess();

      VerifyLoaded("remove port");

      eVirtualNetResult res = _defaultNet.unbindPort(new NetPath(settings.Address));
      if (res != eVirtualNetResult.Ok)
      {
        Logger.Error("Unable unbind port {0}. Result code = '{1}'", settings, res);
        throw new PortException(string.Format("Unable unbind port {0}. Result code = '{1}'", settings, res));
      }
    }

    private string InternalAddPort(PortSettings settings)
    {
      VerifyAccess();

      VerifyLoaded("add port");

      // A null or blank Address takes the first free direction. A null result from that becomes
      // TooManyPortsException.
      var path = string.IsNullOrWhiteSpace(settings.Address)
        ? GetFreePortPath()
        : settings.Address;

      if (string.IsNullOrWhiteSpace(path))
      {
        Logger.Error("Unable to bind {0} port:there are no free directions on master hub", settings.Type);
        throw new TooManyPortsException(string.Format("Unable to bind {0} port:there are no free directions on master hub", settings.Type));
      }

      eVirtualNetResult bind;
      // The cases match the type names in PortSettings; USB goes through the FTDI explorer. Each
      // case creates a holder from the connection string, binds it at the path, then sets its
      // disabled flag and label. Any other type throws a plain Exception before anything is bound.
      switch (settings.Type)
      {
        case "Serial":
          {
            var port =
              NetManager.Instance.PortManager.getExplorer<RS232PortExplorer>()
                .createHolder(settings.ConnectionString, 127);
            bind = _defaultNet.bind(new NetPath(path), port);
            port.Disabled = !settings.IsEnabled;
            port.Label = settings.Label;
            break;
          }

        case "UDP":
          {
            var port =
              NetManager.Instance.PortManager.getExplorer<UDPPortExplorer>()
                .createHolder(settings.ConnectionString, 127);
            bind = _defaultNet.bind(new NetPath(path), port);
            port.Disabled = !settings.IsEnabled;
            port.Label = settings.Label;
            break;
          }

        case "RawUDP":
          {
            var port =
              NetManager.Instance.PortManager.getExplorer<RawUDPPortExplorer>()
                .createHolder(settings.ConnectionString, 127);
            bind = _defaultNet.bind(new NetPath(path), port);
            port.Disabled = !settings.IsEnabled;
            port.Label = settings.Label;
            break;
          }

        case "USB":
          {
            var port =
              NetManager.Instance.PortManager.getExplorer<FTDIPortExplorer>()
                .createHolder(settings.ConnectionString, 127);
            bind = _defaultNet.bind(new NetPath(path), port);
            port.Disabled = !settings.IsEnabled;
            port.Label = settings.Label;
            break;
          }
        default:
          throw new Exception(string.Format("Unknown port type {0}", settings.Type));
      }

      if (bind != eVirtualNetResult.Ok)
      {
        Logger.Error("Unable to bind {0} port. Disconnected code = {1} ", settings.Type, bind);
        throw new PortException(string.Format("Unable to bind {0} port. Disconnected code = {1} ", settings.Type, bind));
      }
      Logger.Trace("Bind port {0} to {1} complete sucess.", settings.Type, path);

      return path;
    }

    private UrbUser GetCurrentUser
    {
      // Created on first use and reused, so CurrentUser and every created service share one
      // root-level user.
      get { return _user ?? (_user = new UrbUser()); }
    }

    /// <summary>
    /// Returns the SN carried by a new DeviceCard for the client VID. Nothing is added to the net,
    /// and the loaded client device is unchanged.
    /// </summary>
    public uint GenerateSerialNumber()
    {
      var card = new DeviceCard(ClientDeviceVid);
      return card.SN;
    }

    Dispatcher IUrbNetService.Dispatcher
    {
      get { return Dispatcher; }
    }

    public IObservable<Exception> OnUnhandledException
    {
      get { return UnhandledExceptionSubject; }
    }

    /// <summary>
    /// Blocks the caller until done. A failed removal throws and skips the add, while a failed add
    /// leaves the port removed.
    /// </summary>
    public void Update(PortSettings settings)
    {
      Dispatcher.Invoke(() => InternalUpdate(settings));
    }

    private void InternalUpdate(PortSettings settings)
    {
      InternalRemovePort(settings);
      InternalAddPort(settings);
    }

    public void RegisterService(INetServiceFactory service)
    {
      lock (_services)
      {
        // A second factory for an already registered ServiceType throws
        // ServiceAlreadyExistException.
        if (_services.ContainsKey(service.ServiceType))
          throw new ServiceAlreadyExistException(
            "Couldn't register service with type {0} already exsit.".FormatWith(service.ServiceType));

        _services.Add(service.ServiceType, service);
      }
    }

    /// <summary>
    /// Looks up the factory for exactly typeof(T) and passes it this service, the default net, the
    /// shared user and the client device. The net and the client device are null until Load has
    /// built them.
    /// </summary>
    public T CreateService<T>()
    {
      if (!_services.ContainsKey(typeof(T)))
        throw new ServiceNotExistException(string.Format("Couldn't create service of type {0}. Not exist.", typeof(T)));

      return (T)_services[typeof(T)].Create(this, _defaultNet, GetCurrentUser, _clientDevice);
    }


    public bool IsDisposed { get; set; }

    /// <summary>
    /// Runs on a thread-pool task and does nothing unless loaded. IsLoad is cleared first, so port
    /// operations then fail with NotLoadException. Factories are copied under the lock and disposed
    /// one by one, skipping those already disposed, with each wait lasting up to 1000 seconds. A
    /// failure is logged and the loop goes on. Finally the dispatcher is shut down, which ends its
    /// thread.
    /// </summary>
    public Task DisposeAsync()
    {
      return Task.Factory.StartNew(() =>
      {
        if (!IsLoad) return;
        IsLoad = false;
        Logger.Trace("Start disposing services");

        INetServiceFactory[] servises;
        lock (_services)
        {
          servises = _services.Select(a => a.Value).ToArray();
        }
        foreach (INetServiceFactory factory in servises)
        {
          try
          {
            Logger.Trace("Disposing {0} service", factory.ServiceType.Name);
            if (!factory.IsDisposed)
              factory.DisposeAsync().Wait(TimeSpan.FromSeconds(1000));
          }
          catch (Exception exp)
          {
            Logger.Error(exp, "Disposing service {0} exception".FormatWith(factory.ServiceType.Name));
          }
        }

        _netTickTimer?.Dispose();

        IsDisposed = true;
        Dispatcher.InvokeShutdown();
      });
    }

    private class UrbUser : iUser
    {
      public UrbUser()
      {
        AccessLevel = new AccessLevel(AccessLevel.eLevel.Root);
      }

      public AccessLevel AccessLevel { get; private set; }
    }
  }

  /// <summary>
  /// Infra description given to the INFRA driver: a name built from the machine and user names, a
  /// non-static address path, and a default Point.
  /// </summary>
  internal class InfraArgs : iInfra
  {
    public InfraArgs(string infraName)
    {
      this.InfraName = infraName;
      this.isStaticAPath = false;
      this.APath = new Point();
    }

    public string InfraName { get; }
    public bool isStaticAPath { get; }

    public Point APath { get; }
  }
}

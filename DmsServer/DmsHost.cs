using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using DmsServer.Stores;
using TELSAVEL.DM.DMS;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Driver.CFG;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.UDDB;
using Instance = Tormeno.Net.Desc.Instance;

namespace DmsServer
{
    /// <summary>
    /// Builds the DMS server the way DM expects its host to: the device descriptions and NetManager
    /// with a ManualTicker (no WinForms), the net, the stores and log channels (iDmDependencies),
    /// then new DM(...) and load(). tick() runs one step of the network; a configuration apply
    /// request from the CFG repository restarts the DM after that step.
    /// </summary>
    public class DmsHost : iDmDependencies, IDisposable
    {
        private static bool network_ready;
        private bool restart_request;
        private DateTime started;

        /// <summary>
        /// Once per process: code pages, the device description database, NetManager.
        /// </summary>
        public static void initNetwork(DmsSettings s, iLogNode log = null)
        {
            if (network_ready)
                return;
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var uddb = loadUddb(s, log);
            NetManager.Instance.init(uddb, new ManualTicker());
            network_ready = true;
        }

        private static iUDDB loadUddb(DmsSettings s, iLogNode log)
        {
            var dir = s.resolve(s.Uddb);
            var errors = new ErrorLog(log);
            if (File.Exists(UDDB.getImageName(dir, s.Language)))
            {
                var db = new UDDB(errors);
                db.load(dir, s.Language);
                return db;
            }
            Ouroboros.Instance.ErrorStream = errors;
            if (!Ouroboros.Instance.openDatabase(dir, s.Language))
                throw new InvalidDataException($"Не удалось загрузить описания устройств из {dir}: {string.Join("; ", errors.Lines)}");
            return Ouroboros.Instance;
        }

        public DmsHost(DmsSettings settings)
        {
            Settings = settings;
            var data = settings.resolve(settings.DataDir);
            Directory.CreateDirectory(data);

            Log = new LogSystem("DmsServer");
            SystemLogChannel = Log.createLogger("sys");
            DMServiceLogChannel = Log.createLogger("dm");
            PortsLogChannel = Log.createLogger("ports");
            NavLogChannel = Log.createLogger("nav");
            NavTraceLogChannel = Log.createLogger("nav_trace");

            CfgStore = new FileRepoStore(Path.Combine(data, "cfg.txt"));
            HistoryStore = new HistoryDatabase(Path.Combine(data, "history.txt"));
            TraceStore = new TraceStore();
            OverridedPortList = settings.makePortList();
        }

        public DmsSettings Settings { get; }

        public LogSystem Log { get; }

        public iVirtualNet Net { get; private set; }

        public DM DM { get; private set; }

        /// <summary>
        /// Creates the net and the DM, loads its configuration and sets the role from the settings.
        /// Returns the configuration's load errors (empty when the DM works).
        /// </summary>
        public iExceptionLog<Exception> start()
        {
            initNetwork(Settings, SystemLogChannel);
            Net = NetManager.Instance.createNet(Settings.NetName);
            DM = new DM(Net, Settings.Direction, this, Settings.SerialNumber);
            DM.onConfApplyRequest += () => restart_request = true;
            DM.onChangeRoleRequest = role =>
            {
                DM.Role = role;
                return true;
            };
            var rc = DM.load();
            DM.Role = Settings.Role;
            started = DateTime.Now;
            return rc;
        }

        public void restart()
        {
            DM?.Dispose();
            DM = null;
            start();
        }

        /// <summary>One step of the network (its five tick stages), then a pending restart.</summary>
        public void tick()
        {
            NetManager.Instance.syncTick();
            if (restart_request)
            {
                restart_request = false;
                restart();
            }
        }

        public void run(CancellationToken stop)
        {
            while (!stop.IsCancellationRequested)
            {
                tick();
                Thread.Sleep(Settings.TickMs);
            }
        }

        /// <summary>Disposes the DM and closes the net with its ports.</summary>
        public void Dispose()
        {
            DM?.Dispose();
            DM = null;
            if (Net != null)
            {
                foreach (var p in Net.AllPorts.ToList())
                    Net.unbindPort(p.Path);
                NetManager.Instance.removeNet(Net.Name);
                Net = null;
            }
        }

        #region iDmDependencies

        public iRepoStore CfgStore { get; }

        public Tormeno.Net.Service.Diag.Library DiagLibrary => null;

        public GlobalActionLibrary GlobalActionLibrary => null;

        public int TraceServiceListeningEcho => Settings.TraceServiceListeningEcho;

        public IReadOnlyList<PortConf> OverridedPortList { get; }

        public iHistoryDatabase HistoryStore { get; }

        public iTraceStore TraceStore { get; }

        /// <summary>
        /// The reply of the private method getInternalStatus, typed by the DMS description: role,
        /// DM state, navigation state, configuration error count and seconds since the start.
        /// </summary>
        public Instance getInternalStatus()
        {
            var method = DM?.Self.Description.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Private))?.Methods.getItem("getInternalStatus");
            if (method == null)
                return null;
            var st = method.RetType.instantiate();
            st.Value.role = (int)DM.Role;
            st.Value.state = (int)DM.State;
            st.Value.nav_state = DM.NavService == null ? 0 : (int)DM.NavService.State;
            st.Value.conf_errors = DM.Conf.LoadExceptions.Exceptions.Count();
            st.Value.uptime = (int)(DateTime.Now - started).TotalSeconds;
            return st;
        }

        public Func<int, KeyValuePair<CapsServer.eResultCode, string>> CapsDataProvider => key =>
        {
            string value;
            return Settings.Caps.TryGetValue(key, out value)
                ? new KeyValuePair<CapsServer.eResultCode, string>(CapsServer.eResultCode.Ok, value)
                : new KeyValuePair<CapsServer.eResultCode, string>(CapsServer.eResultCode.UnknownKey, null);
        };

        public iLogNode SystemLogChannel { get; }
        public iLogNode DMServiceLogChannel { get; }
        public iLogNode PortsLogChannel { get; }
        public iLogNode NavTraceLogChannel { get; }
        public iLogNode NavLogChannel { get; }

        #endregion

        /// <summary>Collects the database loader's messages (progress and errors) and writes them to a log node.</summary>
        private class ErrorLog : ErrorStream
        {
            private readonly iLogNode log;

            public ErrorLog(iLogNode log)
            {
                this.log = log;
            }

            public List<string> Lines { get; } = new List<string>();

            public void error(string text)
            {
                Lines.Add(text);
                log?.write(null, eLogType.Info, text);
            }
        }
    }
}

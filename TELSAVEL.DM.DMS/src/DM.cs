/*
 * Runs one DMS node: it creates a virtual device on the given network, installs its drivers
 * (diagnostics, configuration repository, infra identity, caps, private API), and then, once load
 * succeeds, builds the DM service, its model, export and navigation. The constructor only wires
 * everything up and leaves the node in Reserve role and NotConfigured state. A caller must call
 * load() to read the configuration and bind ports; only a clean load moves State to Work, and only
 * then does the shared ticker drive the model, configuration, export and navigation. Trace and
 * history messages go to the stores supplied by iDmDependencies, when those are present.
 */
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Driver.CFG;
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Ports;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.Diag.Server;
using Tormeno.Net.Service.DM;
using static Tormeno.Net.Service.DM.DMConf;
using Tormeno.Net.Service.Trace;
using TELSAVEL.DM.DMS.Conf;
using TELSAVEL.DM.DMS.Export;
using TELSAVEL.DM.DMS.Nav;
using System;
using System.Linq;
using System.Threading;

namespace TELSAVEL.DM.DMS
{
    /// <summary>
    /// Owns every service it creates and releases them in Dispose, which also unbinds its virtual
    /// device from the network.
    /// </summary>
    public class DM : IDisposable
    {
        /// <summary>
        /// Backing field for Role; controlObject reads it directly to refuse commands while in
        /// Reserve.
        /// </summary>
        private eRole role;
        private PrivateServer server = null;
        /// <summary>
        /// Recharged with 1000 each time it completes during tick, so it completes about once per
        /// 1000 units of dt.
        /// </summary>
        private readonly DelayTimer timer_1s = new DelayTimer();
        public Func<eRole, bool> onChangeRoleRequest = null;

        /// <summary>
        /// A virtual_device_sn of 0 asks init to derive a serial number; service_direction is the
        /// network direction the DMS device itself is bound to, and installPorts skips any port on
        /// that direction.
        /// </summary>
        public DM(iVirtualNet net, int service_direction, iDmDependencies deps, int virtual_device_sn = 0)
        {
            Net = net;
            Dependencies = deps;
            SelfDirection = service_direction;

            SystemLog = new LogNode(Dependencies.SystemLogChannel, "sys");
            DMLog = new LogNode(Dependencies.DMServiceLogChannel, "dms");

            // init needs Net, Dependencies and both log nodes, so it runs only after they are
            // assigned; it throws ArgumentException if the library has no DMS description.
            init(service_direction, virtual_device_sn);

            Role = eRole.Reserve;
            State = eDMState.NotConfigured;

            // Subscribed last, so tick never sees a partly built instance; tick still does nothing
            // until load sets State to Work.
            NetManager.Instance.Ticker.TickEvent += tick;
        }
        
        public void Dispose()
        {
            // Unsubscribed first so the ticker stops calling tick while members below are being
            // released and set to null.
            NetManager.Instance.Ticker.TickEvent -= tick;

            if (Service != null)
            {
                Service.Dispose();
                Service = null;
            }

            if (NavService != null)
            {
                NavService.Dispose();
                NavService = null;
            }

            if (DiagServer != null)
            {
                DiagServer.Dispose();
                DiagServer = null;
            }

            if (TraceServiceListener != null)
            {
                TraceServiceListener.Dispose();
                TraceServiceListener = null;
            }

            if (ExportManager != null)
            {
                ExportManager.Dispose();
                ExportManager = null;
            }

            if (Self != null)
            {
                // Removes the device bound in init; Self is cleared so a second Dispose skips this
                // step.
                Net.unbindDevice(Self.VirtualPath);
                Self = null;
            }
            State = eDMState.Disposed;
        }

        public iVirtualNet Net { get; private set; }

        public iDmDependencies Dependencies { get; }

        public int SelfDirection { get; }

        public iVirtualDevice Self { get; private set; }

        public iServerInterface PrivateInterface { get; private set; }

        public iLogNode SystemLog { get; }

        public iLogNode DMLog { get; }

        public DiagServer DiagServer { get; private set; }

        public Configuration Conf { get; private set; }

        public CollectorService TraceServiceListener { get; private set; }

        public DMService Service { get; private set; }

        public Model Model { get; private set; }

        public NavService NavService { get; private set; }

        public ExportManager ExportManager { get; private set; }

        public eDMState State { get; private set; }

        public eRole Role
        {
            get { return role; }
            // Setting the same role again does nothing; otherwise the Active flag of an existing
            // Service follows the role, e.g. Active gives Service.Active true and Reserve gives
            // false.
            set
            {
                if (value == role)
                    return;
                role = value;
                if (Service != null)
                {
                    Service.Active = role == eRole.Active;
                }
            }
        }

        /// <summary>
        /// Raised when the configuration repository asks for a reboot; the handler's bool result is
        /// ignored.
        /// </summary>
        public event Func<bool> onConfApplyRequest;

        /// <summary>
        /// Refused with DMReseved while in Reserve; UnknownHandle also covers calls before a
        /// successful load, when Model is still null. A false result from the device or group
        /// control call is reported as GroupLocked, and a node that is neither an object nor a
        /// group gives EpicFail.
        /// </summary>
        public eControlResultCode controlObject(Handle h, eCommand cmd, object user_tag = null)
        {
            if (role == eRole.Reserve)
                return eControlResultCode.DMReseved;

            Node node = Model?.getNode(h);
            if (node == null)
                return eControlResultCode.UnknownHandle;

            if (node is Object)
            {
                bool result = (node as Object).Device.control(cmd, null, user_tag);
                return result ? eControlResultCode.Ok : eControlResultCode.GroupLocked;
            }

            if (node is Group)
            {
                bool result = (node as Group).DMGroup.control(cmd, user_tag);
                return result ? eControlResultCode.Ok : eControlResultCode.GroupLocked;
            }

            return eControlResultCode.EpicFail;
        }

        /// <summary>
        /// Needs Model, so it may only be called after a successful load; a handle that is not an
        /// object handle returns null without touching Model.
        /// </summary>
        public Object getObjet(Handle h)
        {
            if (!h.IsObject)
                return null;

            return Model.getNode(h.GroupID, h.ObjectID) as Object;
        }

        public Group getGroup(Handle h)
        {
            if (!h.IsGroup)
                return null;

            // A group is looked up with object ID -1, which is how the model keys the group node
            // itself.
            return Model.getNode(h.GroupID, -1) as Group;
        }

        /// <summary>
        /// Runs only in Work state, which load sets only after onLoadComplete has created Model and
        /// Service and loaded ExportManager and NavService, so those members are ready here.
        /// </summary>
        private void tick(int dt)
        {
            if (State != eDMState.Work)
                return;

            Model?.tick(dt);
            Conf.tick(dt);
            ExportManager.tick(dt);
            NavService.tick(dt);

            timer_1s.tick(dt);
            if (timer_1s.Complete)
            {
                timer_1s.charge(1000);

            }
        }

        private void init(int dir, int virtual_device_sn)
        {
            // The DMS device is found by its description name; CID and DID below come from that
            // same description.
            var dmdev = Net.Library.Devices.FirstOrDefault(d => d.Name == "DMS");
            if (dmdev == null)
            {
                throw new ArgumentException("Не найдено описание для устройства DMS");
            }
            Self = DeviceFactory.createVirtualDevice(dmdev);
            // With no serial supplied, one is formed by XOR of the current time hash, the
            // application domain ID and the current thread's hash, so two instances started
            // together are unlikely to share it.
            if (virtual_device_sn == 0)
            {
                virtual_device_sn = DateTime.Now.Ticks.GetHashCode() ^ Thread.GetDomainID() ^ Thread.CurrentThread.GetHashCode();
            }
            Self.Card.CID = (ushort)dmdev.CID;
            Self.Card.DID = (ushort)dmdev.DID;
            // The int serial is reinterpreted as uint, so a negative derived value still yields a
            // valid serial.
            Self.Card.SN = (uint)virtual_device_sn;
            VirtualDeviceStuff.installURBDriver(Self);
            // The direction is cast to byte, so only its low eight bits form the device's NetPath.
            Net.bind(new NetPath((byte)dir), Self, 0);
            Net.Map.ActiveMode = false;

            // Init diag-module
            var diag_lib = Dependencies.DiagLibrary;
            // With no diagnostics library supplied, one is built from the network library.
            if (diag_lib == null)
            {
                diag_lib = new Library(Net.Library);
                diag_lib.ExceptionLog.defferedThrow();
            }
            DiagServer = new DiagServer(Self, diag_lib);

            // Init configuration
            Conf = new Configuration(Dependencies.CfgStore, dmdev.CID, Net.Library, SystemLog);
            var repo_server = new RepoServer(SystemLog){ Repository = Conf.Repo };
            // A reboot request from the repository is forwarded to whoever handles
            // onConfApplyRequest.
            Conf.Repo.onRebootRequest += repository => onConfApplyRequest?.Invoke();
            Self.Drivers.install(repo_server);
            
            // The callback runs when the Infra driver is installed and ties later identity updates
            // to Conf.InfraTitle, which load pushes back into the driver as InfraName.
            Self.Drivers.install(
                WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), 0,
                driver =>
                {
                    (driver as InfraDriver).onIdentityUpdated += (name, is_direct_path, apth) =>
                    {
                        Conf.InfraTitle = name;
                    };
                    return true;
                });

            //--- Install caps driver ---
            var caps_server = new CapsServer(this);
            Self.Drivers.install(caps_server);

            //-------	Init api
            server = new PrivateServer(this);
            Self.Drivers.install(server);
            // PrivateInterface stays valid for the lifetime of this instance because the server is
            // installed once here.
            PrivateInterface = server.Server;

            //--- setup logger
            if (Dependencies.PortsLogChannel != null)
            {
                // Port logging is attached to the supplied channel only when one is given;
                // otherwise the port manager keeps its own parent.
                NetManager.Instance.PortManager.Logger.Parent = Dependencies.PortsLogChannel;
            }

            //--- Setup trace collector
            var action_lib = Dependencies.GlobalActionLibrary;
            if (action_lib == null)
            {
                // Falls back to an action library built from the network library when none is
                // supplied.
                action_lib = new GlobalActionLibrary(Net.Library);
            }
            TraceServiceListener = new CollectorService(Net, action_lib, Dependencies.TraceServiceListeningEcho);
            TraceServiceListener.OnMessage += traceServiceListenerOnMessage;

            //--- Setup export manager
            ExportManager = new ExportManager(this);

            //--- Setup navigator
            NavService = new NavService(this);
        }

        private void traceServiceListenerOnMessage(CollectorService collectorService, ReceivedMessage receivedMessage)
        {
            // Incoming trace messages are dropped when no trace store is supplied.
            var dst = Dependencies.TraceStore;
            dst?.insert(new DmsTraceStoreMessage(receivedMessage));
        }

        /// <summary>
        /// Ports are installed even when the configuration has errors, but only an error-free load
        /// builds the DM service and moves State to Work; otherwise State becomes
        /// ConfigurationFailed and tick stays idle. The returned log lets the caller inspect what
        /// failed.
        /// </summary>
        public iExceptionLog<Exception> load()
        {
            Conf.load();
            Conf.dumpConf(null);
            // The infra name read from configuration is pushed into the Infra driver before ports
            // come up.
            var di = Self.Drivers.getDriver(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra)) as InfraDriver;
            di.InfraName = Conf.InfraTitle;
            installPorts();
            if (Conf.LoadExceptions.Empty)
            {
                onLoadComplete();
                State = eDMState.Work;
                SystemLog.write(null, eLogType.Info, "*** Работаю.");
            }
            else
            {
                State = eDMState.ConfigurationFailed;
                SystemLog.write(null, eLogType.Info, "*** Работа невозможна из за ошибок в конфигурации.");
            }
            return Conf.LoadExceptions;
        }

        private void onLoadComplete()
        {
            // All diagnostic causes start disabled before the model is built.
            disableAllDiagCause();

            Service = new DMService(Net, Conf.DMServiceConf);
            Service.Log.Parent = DMLog;
            Service.OnEvent += onDMServiceEvent;
            // The new service takes its Active flag from the role that is already set.
            Service.Active = role == eRole.Active;

            // The model is built on the new service and the diagnostics server, so it sees the
            // service's groups from the start.
            Model = new Model(Service, DiagServer);
            ExportManager.load(Conf);
            NavService.load(Conf);
            // setup groups handlers
            foreach (var group in Service.Groups)
            {
                group.OnMessage += onDMGroupMessage;
            }
        }

        private void installPorts()
        {
            // Every existing port is removed first. If an unbind fails, removal stops there,
            // since the same port would come back from FirstOrDefault.
            while(true)
            {
                var p = Self.Net.AllPorts.FirstOrDefault();
                if (p == null)
                    break;
                if (Self.Net.unbindPort(p.Path) != eVirtualNetResult.Ok)
                {
                    SystemLog.write(null, eLogType.Error, $"Ошибка при отключении существующего порта с адресом {p.Path}");
                    break;
                }
            }

            SystemLog.write(null, eLogType.Info, "Подключаю порты...");
            // Directions 0 to 14 are checked. For each one an entry from OverridedPortList beats a
            // configuration entry with the same direction, e.g. an override Udp on direction 3
            // wins over a configured Rs232 there, and the success log then adds a notice that
            // system rules changed the port.
            for (int i = 0; i < 15; i++)
            {
                var override_port = Dependencies.OverridedPortList?.FirstOrDefault(b => b.Direction == i);
                var configuration_port = Conf.Ports.FirstOrDefault(b => b.Direction == i);
                var port = override_port ?? configuration_port;

                // A direction with no entry, or with type None, is left without a port.
                if (port == null || port.Type == ePortType.None)
                    continue;

                int direction = port.Direction;
                if (direction == SelfDirection)
                {
                    SystemLog.write(null, eLogType.Warn, $"Установка порта на направление {direction} отменена из за конфликта с адресом виртуального устройства DMS");
                    continue;
                }
                var np = new NetPath((byte) direction);

                try
                {
                    // A port already on this direction is unbound before the new one is bound.
                    if (Self.Net.getSocket(np).Edge != null)
                    {
                        var unbind_rc = Self.Net.unbindPort(np);
                        if (unbind_rc == eVirtualNetResult.Ok)
                        {
                            SystemLog.write(null, eLogType.Error, $"Отключаю существующий порт с направления {direction}");
                        }
                    }

                    eVirtualNetResult rc;

                    switch (port.Type)
                    {
                        case ePortType.Rs232:
                            rc = VirtualNetStuff.bindSerialPort(Self.Net, np, port.Option, (byte) port.Priority);
                            break;
                        case ePortType.Usb:
                            rc = VirtualNetStuff.bindUSBPort(Self.Net, np, port.Option, (byte) port.Priority);
                            break;
                        case ePortType.Udp:
                            rc = VirtualNetStuff.bindUDPPort(Self.Net, np, port.Option, (byte) port.Priority);
                            break;
                        default:
                            // Any other port type skips this direction without a log entry.
                            continue;
                    }

                    if (rc == eVirtualNetResult.Ok)
                    {
                        SystemLog.write(null, eLogType.Info, $"Подключен {port.Type}({port.Option}) порт на направление {direction} {(override_port != null && configuration_port != null ? ". Внимание! Параметры порта были изменены системными првилами." : string.Empty)}");
                    }
                    else
                    {
                        SystemLog.write(null, eLogType.Error, $"Ошибка при установке порта на направление {direction}, rc:{rc}");
                    }
                }
                catch (Exception e)
                {
                    SystemLog.write(null, eLogType.Error, $"Исключение при установке порта на направление '{direction}' - {e}");
                }
            }
            SystemLog.write(null, eLogType.Info, "Установка портов завершена.");
        }

        private void onDMGroupMessage(Tormeno.Net.Service.DM.Group g, Message message)
        {
            // The service group's Tag holds the model group; the cast gives null if the tag holds
            // something else.
            ExportManager.groupStatusUpdated(g.Tag as Group);
        }

        /// <summary>
        /// Every service event updates the model first; message types other than the four listed
        /// throw ArgumentOutOfRangeException out of this handler back to the service that raised
        /// the event.
        /// </summary>
        private void onDMServiceEvent(Message message)
        {
            Model?.update(message);

            switch (message.Type)
            {
                case Message.eType.Trace:
                    // Only Trace messages are stored in history, and they are assumed to be
                    // TraceMessage instances.
                    Dependencies.HistoryStore?.insert(HistoryRecord.make(message as TraceMessage));
                    break;
                case Message.eType.Value:
                case Message.eType.DmRating:
                case Message.eType.Trouble:
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Sets Disabled on every cause of every channel in the diagnostics map.
        /// </summary>
        private void disableAllDiagCause()
        {
            foreach (var ch in DiagServer.Map.Channels)
            {
                foreach (var ca in ch.Causes)
                {
                    ca.Disabled = true;
                }
            }
        }
    }

    public static class DMSTools
    {
        /// <summary>
        /// Builds the path from the console device to a configured object: the object's NetPath is
        /// appended to a clone of the DM device's path, so the DM device's own path is left
        /// unchanged, and the console network map resolves the result.
        /// </summary>
        public static NetPath getDirectObjectPath(
            DMConf.Device obj,
            iVirtualDevice console_device,
            iVirtualDevice dm_device)
        {
            var relative = dm_device.VirtualPath.clone();
            relative.concat(NetPath.make(obj.NetPath));
            return console_device.Net.Map.findPath(console_device.VirtualPath, relative);
        }
    }
}

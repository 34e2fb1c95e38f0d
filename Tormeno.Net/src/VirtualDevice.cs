/*
 * Builds a working virtual device from an identification card and a device description. The
 * constructor stacks a Hub, a URB point fed by the hub, and a NullChain terminator fed by the URB
 * point. It creates a server interface bound to that URB point for each ID from 0 to 255 that the
 * description defines. tick_rx and tick_tx forward only to the hub, while tick drives the clock,
 * hub, URB point, terminator, node server and drivers in turn. Hub node events update the node
 * server and ping this device's path in the network map. The static helpers resolve remote
 * interfaces through the shared device library and install drivers by interface ID.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Log;
using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    using Graph;
    using Pipeline;
    using FrontEnd;
    using URB;
    using Pkt;
    using Proto;
    using Driver;
    using Gears;

    /// <summary>
    /// Класс реализующий полноценное виртуальное устройство с интерфейсами и поддержкой сетевых вызовов.
    /// </summary>
    public class VirtualDevice : iVirtualDevice
    {
        /// <summary>
        /// Identification passed to the constructor. It is read-only from outside.
        /// </summary>
        public DeviceCard Card { get; private set; }
        public Desc.iDevice Description { get; private set; }
        private List<iServerInterface> interfaces;
        private LogNode log;
        /// <summary>
        /// Setting a non-null path also renames this device's log node to the path's text. Setting
        /// null keeps the previous log name.
        /// </summary>
        public NetPath VirtualPath
        {
            get
            {
                return virtual_path;
            }
            set
            {
                virtual_path = value;
                if (virtual_path != null)
                {
                    Logger.Name = virtual_path.ToString();
                }
            }
        }

        /// <summary>
        /// Сокет к узлу графа, который представляет собой хаб устройства.
        /// </summary>
        /// <param name="id">Индекс сокета.</param>
        /// <returns>Кэшированный экземпляр сокета.</returns>
        public iSocket getSocket(int id)
        {
            return Hub.getSocket(id);
        }

        /// <summary>
        /// Network the device belongs to. The URB point, the extension factories and the node event
        /// handler all reach the network through this.
        /// </summary>
        private iVirtualNet net;
        URBPoint urb;
        /// <summary>
        /// End of the hub → URB point → terminator chain. It is ticked together with the rest of
        /// the chain.
        /// </summary>
        NullChain terminator;
        NetPath virtual_path;

        public iVirtualNet Net
        {
            get
            {
                return net;
            }

            set
            {
                net = value;
                // Hands the network's reply timeout predictor to the URB point, so outgoing
                // requests follow that network's timing. Assigning null also clears the predictor.
                urb.ReplyTimeoutPredictor = net == null ? null : net.ReplyTimeoutPredictor;
            }
        }
        public Hub Hub { get; private set; }
        public iDriverManager Drivers { get; private set; }

        private NodeServer _nodeServer;
        public iNodeServer NodeServer
        {
            get
            {
                return _nodeServer;
            }
        }

        /// <summary>
        /// Менеджер адреса устройства в рамках сети 
        /// ( запрос адресов эхо, широковещательных, неопределенных адресов, изменение эхо-адреса, статусы и события).
        /// </summary>
        public EchoManager Echo
        {
            get
            {
                return Hub.EchoManager;
            }
        }

        /// <summary>
        /// Получить экземпляр удаленного клиентского интерфейса.
        /// </summary>
        /// <param name="address">Адрес устройства на удаленной стороне.</param>
        /// <param name="remoteInterface">Информация о интерфейсе на удаленной стороне.</param>
        /// <returns>Протокол клиентского интерфейса-заместителя на стороне данного устройства.</returns>
        public iRemoteClientInterface createRemoteInterface(iNetAddress address, Desc.iInterface remoteInterface, iUser user)
        {
            if (remoteInterface == null)
            {
                return null;
            }

            // Net must already be assigned, because its library is read here. The proxy sends
            // through this device's own URB point, whereas RemoteClientInterfaceFactory binds it
            // to the calling client's point.
            ClientInterface client_interface = new ClientInterface(Net.Library, remoteInterface);
            client_interface.Point = urb;

            // Returns null when remoteInterface is null. Otherwise the VID is taken from the
            // remote interface description, not from this device's card.
            return new RemoteClientInterface(client_interface)
            {
                Sender = user,
                VID = remoteInterface.VID,
                Address = address
            };
        }

        /// <summary>
        /// Delegates to InfraAPath, so assigning a new InfraAPath changes this value too.
        /// </summary>
        public Driver.URB.Point APath
        {
            get
            {
                return InfraAPath.Point;
            }
        }
        public NetClock NetClock { get; private set; }

        public APath InfraAPath { get; set; }

        /// <summary>
        /// Returns null when Net is unset, when the network map finds no path from the client to
        /// this device, or when the description lacks the interface.
        /// </summary>
        public iRemoteClientInterface getClientInterface(int id, iLocalDevice client, iUser sender)
        {
            return this.RemoteClientInterfaceFactory(id, client, sender);
        }
        public iRemoteClientInterface getClientInterface(string name, iLocalDevice client, iUser sender)
        {
            return this.RemoteClientInterfaceFactory(name, client, sender);
        }

        public iURBPoint Point
        {
            get
            {
                return urb;
            }
        }

        /// <summary>
        /// Вернуть экземпляр серверного интерфейса.
        /// </summary>
        /// <param name="interface_id">Идентификатор запрашиваего интерфейса.</param>
        /// <returns>Интерфейс с запрошенным идентификатором или NULL, если такого интерфейся не поддерживается устройством.</returns>
        public iServerInterface getServerInterface(int interface_id)
        {
            // Linear scan over the interfaces built in the constructor, which sit in ascending ID
            // order. Returns null when none matches.
            foreach (var i in interfaces)
            {
                if (i.Description.ID == interface_id)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Вернуть экземпляр серверного интерфейса.
        /// </summary>
        /// <param name="interface_name">Имя запрошенного серверного интерфейса.</param>
        /// <returns>Интерфейс с запрошенным именем или NULL, если такого интерфейся не поддерживается устройством.</returns>
        public iServerInterface getServerInterface(string interface_name)
        {
            // If two interfaces share a name, the one with the lower ID wins.
            foreach (var i in interfaces)
            {
                if (i.Description.Name == interface_name)
                {
                    return i;
                }
            }
            return null;
        }

        /// <summary>
        /// Order matters in this constructor. Description is set before the log node is created,
        /// because ToString reads Description.Name for the initial log name. The hub exists before
        /// the URB point takes it as input. description must not be null.
        /// </summary>
        public VirtualDevice(DeviceCard dev_card, Desc.iDevice description, Tormeno.Net.Log.iLogNode log_parent = null)
        {
            Card = dev_card;
            InfraAPath = new APath(this);
            Description = description;
            NetClock = new NetClock(this);
            log = new LogNode(log_parent, this.ToString());

            // The device acts as a master hub and node server exactly when its description
            // contains the Node interface.
            bool isMaster = description.getInterface(WellKnownStuff.getInterfaceID(WellKnownInterface.Node)) != null;
            Hub = new Hub(this, isMaster);

            // The URB point reads from the hub and logs into this device's log node. The
            // terminator then takes the URB point as its input.
            urb = new URBPoint(log);
            urb.Input = Hub;

            terminator = new NullChain(Logger);
            terminator.Input = urb;

            interfaces = new List<iServerInterface>();
            // Interface IDs are probed from 0 to 255, and only those the description defines get a
            // server interface.
            for (int i = 0; i < 256; i++)
            {
                Desc.iInterface desc = description.getInterface(i);
                if (desc != null)
                {
                    ServerInterface serv_if = new ServerInterface(description.Library, desc);
                    serv_if.Point = urb;
                    interfaces.Add(serv_if);
                }
            }

            Drivers = new DriverManager(this);

            // Hub events are routed to Node_onNodeEvent, which uses NodeServer and Net.
            Hub.onNodeEvent += Node_onNodeEvent;
            _nodeServer = new NodeServer(this, isMaster);
        }

        /// <summary>
        /// Direction going online or being unplugged updates the node server for direction arg,
        /// then pings this device's path in the network map, so Net must be set. Echo updates are
        /// forwarded to the node server. DirectionOffline is ignored, and any other value throws.
        /// </summary>
        private void Node_onNodeEvent(eNodeEvent event_id, int arg)
        {
            switch (event_id)
            {
                case eNodeEvent.DirectionOnline:
                    {
                        NodeServer.connectDirection(arg);
                        Net.Map.ping(VirtualPath);
                        break;
                    }
                case eNodeEvent.DirectionUnpluged:
                    {
                        NodeServer.disconnectDirection(arg);
                        Net.Map.ping(VirtualPath);
                        break;
                    }
                case eNodeEvent.NodeEchosUpdated:
                    {
                        NodeServer.updateEcho();
                        break;
                    }
                case eNodeEvent.DirectionOffline:
                    {
                        break;
                    }
                default:
                    {
                        throw new ArgumentOutOfRangeException("event_id");
                    }
            }
        }

        public void tick_rx()
        {
            Hub.tick_rx();
        }

        public void tick_tx()
        {
            Hub.tick_tx();
        }

        /// <summary>
        /// Advances the clock first, then the hub, URB point, terminator, node server and drivers,
        /// each by the same dt.
        /// </summary>
        public void tick(int dt)
        {
            NetClock.tick(dt);
            Hub.tick(dt);
            urb.tick(dt);
            terminator.tick(dt);
            _nodeServer.tick(dt);
            Drivers.tick(dt);
        }

        public iLogNode Logger
        {
            get
            {
                return log;
            }
        }

        /// <summary>
        /// Also used as the log node's name until VirtualPath is set.
        /// </summary>
        public override string ToString()
        {
            return Description.Name;
        }
    }

    /// <summary>
    /// Each overload looks up the remote interface by remote VID and by interface ID or name in
    /// NetManager.Instance's device library. It builds the address from a path, an echo ID or a
    /// broadcast target, then calls createRemoteInterface. An unknown interface gives null.
    /// </summary>
    public static class VirtualDeviceStuff
    {
        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, iNetAddress addr, int interfaceID, int remoteVID, iUser user)
        {
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVID, interfaceID);
            return self.createRemoteInterface(addr, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, iNetAddress addr, string interfaceName, int remoteVid, iUser user)
        {
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceName);
            return self.createRemoteInterface(addr, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, NetPath forwardPath, int interfaceID, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(forwardPath);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceID);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, NetPath forwardPath, string interfaceName, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(forwardPath);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceName);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, int echoID, int interfaceID, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(echoID);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceID);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, int echoID, string interfaceName, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(echoID);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceName);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, eBroadcastTarget target, int interfaceID, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(target);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceID);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        public static iRemoteClientInterface createRemoteInterface(this iVirtualDevice self, eBroadcastTarget target, string interfaceName, int remoteVid, iUser user)
        {
            var address = AddressFactory.create(target);
            Desc.iInterface remoteInterface = NetManager.Instance.DeviceLibrary.getInterface(remoteVid, interfaceName);
            return self.createRemoteInterface(address, remoteInterface, user);
        }

        /* Утилиты для установки драйверов */
        public static void installURBDriver(this iVirtualDevice self)
        {
            // Installs the driver for interface ID 0, and its init callback receives the device
            // itself.
            self.Drivers.install(0, 0, (driver) => {
                (driver as Driver.URB.URBDriver).init(self);
                return true;
            });
        }

        public static bool installNODEDriver(this iVirtualDevice self)
        {
            // Returns false and installs nothing when the hub has no node. Otherwise the node
            // driver is initialised with the hub's node.
            if (self.Hub.Node == null)
            {
                return false;
            }
            self.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.Node), 0, (driver) =>
            {
                (driver as Driver.NODE.NodeDriver).init(self.Hub.Node);
                return true;
            });
            return true;
        }

        public static void installINFRADriver(this iVirtualDevice self, Driver.Infra.iInfra rom = null)
        {
            // rom, null by default, is passed unchanged to the Infra driver's init.
            self.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), 0, (driver) =>
            {
                (driver as Driver.Infra.InfraDriver).init(rom);
                return true;
            });
        }

        public static void installCPXDriver(this iVirtualDevice self, Driver.CPX.Complex rom = null)
        {
            self.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.Cpx), 0, (driver) => {
                (driver as Driver.CPX.CPXDriver).init(rom);
                return true;
            });
        }

        public static Driver.RCU.iRCUServer installRCUDriver(this iVirtualDevice self)
        {
            // Captures the installed RCU driver from the callback. The result stays null if
            // install never calls the callback.
            Driver.RCU.iRCUServer ret = null;
            self.Drivers.install(WellKnownStuff.getInterfaceID(WellKnownInterface.RCU_C), 0, (driver) => {
                ret = (Driver.RCU.iRCUServer)driver;
                return true;
            });
            return ret;
        }
    }
}

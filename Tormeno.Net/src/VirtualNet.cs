/*
 * Builds a named virtual network around a master hub device and records what is attached to it:
 * devices, edges it created itself, and port holders. Each bind looks up a socket under the master
 * hub by virtual path and refuses unknown or already linked sockets. Unbinding finds the edge
 * again through that socket, then kills it, unbinds one side or disconnects a port, depending on
 * which list it came from. Ticks go from the master hub to the devices, then to tick subscribers
 * and the topology map; Dispose detaches devices, kills recorded edges and removes the net from
 * NetManager.
 */
using System;
using System.Collections.Generic;

using Tormeno.Net.Desc;
using Tormeno.Net.Graph;
using Tormeno.Net.Log;
using Tormeno.Net.Ports;

namespace Tormeno.Net
{
    public class VirtualNet : iVirtualNet, IDisposable, iSyncNetObject, iLogger
    {
        private VirtualDevice masterHub;
        private List<iVirtualDevice> devices;
        private List<iEdge> edges;
        private List<iPortHolder> ports;

        public const string VirtualNetPrefix = "NPORTS.NETLIB.VN:";

        public VirtualNet(string name, iLogNode parentLog = null, iDeviceLibrary libs = null)
        {
            Name = name;
            Logger = new LogNode(parentLog, ToString());
            // Falls back to the NetManager singleton's device library when none is passed.
            Library = libs ?? NetManager.Instance.DeviceLibrary;
            ReplyTimeoutPredictor = new TimeoutCalculator();

            devices = new List<iVirtualDevice>();
            edges = new List<iEdge>();
            ports = new List<iPortHolder>();

            // A missing hub description makes the constructor throw rather than leave masterHub
            // null, since every lookup below starts from it.
            masterHub = DeviceFactory.createHub(NetManager.Instance, "MasterHub");
            if (masterHub == null)
                throw new Exception("Missing Hub-device description!");
            masterHub.Logger.Parent = Logger;
            masterHub.Net = this;
            // The master hub sits at an empty virtual path; getDevice also maps the one-element
            // path {0} to it.
            masterHub.VirtualPath = new NetPath();

            VirtualDeviceStuff.installURBDriver(masterHub);
            VirtualDeviceStuff.installNODEDriver(masterHub);

            Map = new NetTopology(this);
            Tracer = new PacketTracer(this);
        }

        public iTimeoutCalculator ReplyTimeoutPredictor { get; private set; }

        public iDeviceLibrary Library { get; private set; }

        public iVirtualDevice MasterHub { get { return masterHub; } }

        public iNetTopology Map { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<iPortHolder> AllPorts { get { return ports; } }
        public IEnumerable<iVirtualDevice> AllDevices { get { return devices; } }

        /// <summary>
        /// A one-element path holding 0 goes straight to the master hub. Any other path goes
        /// through GraphStuff, and a node that is not a virtual device comes back null.
        /// </summary>
        public iVirtualDevice getDevice(NetPath virtualPath)
        {
            if (virtualPath.Length == 1 && virtualPath[0] == 0)
                return MasterHub;
            return GraphStuff.getNode(masterHub, virtualPath) as iVirtualDevice;
        }
        public iSocket getSocket(NetPath virtualPath)
        {
            return GraphStuff.getSocket(masterHub, virtualPath);
        }

        /// <summary>
        /// Creates a LocalEdge with queue capacity edgeQueueCapacity, binds the net side first and
        /// the external socket second, and records the edge in edges so that unbinding kills it.
        /// </summary>
        public eVirtualNetResult bind(NetPath virtualPath, iSocket ext_sock, int edgeQueueCapacity = 15)
        {
            var dest_sock = GraphStuff.getSocket(masterHub, virtualPath);
            if (dest_sock == null)
                return eVirtualNetResult.UnknownPath;
            if (dest_sock.Edge != null)
                return eVirtualNetResult.AlreadyLinkedSocket;

            var link = new Gears.LocalEdge(edgeQueueCapacity, true, true);
            link.bind(dest_sock);
            link.bind(ext_sock);

            edges.Add(link);

            return eVirtualNetResult.Ok;
        }
        /// <summary>
        /// The supplied edge is bound only on the net side and is not recorded in edges, so a later
        /// unbind detaches it from that socket with unbind instead of killing it.
        /// </summary>
        public eVirtualNetResult bind(NetPath virtualPath, iEdge edge)
        {
            var dest_sock = GraphStuff.getSocket(masterHub, virtualPath);
            if (dest_sock == null)
                return eVirtualNetResult.UnknownPath;
            if (dest_sock.Edge != null)
                return eVirtualNetResult.AlreadyLinkedSocket;

            if (!edge.bind(dest_sock))
                return eVirtualNetResult.EdgeBindingFailed;

            return eVirtualNetResult.Ok;
        }
        /// <summary>
        /// Both sockets must exist and be free, otherwise the result is BadDirection or
        /// AlreadyLinkedSocket. Only then is the device given this net and a new NetPath built from
        /// virtualPath, and recorded in devices so that unbindDevice and tick reach it.
        /// </summary>
        public eVirtualNetResult bind(NetPath virtualPath, iVirtualDevice dev, int bind_direction, int queueCapacity = 15)
        {
            var dstSock = GraphStuff.getSocket(masterHub, virtualPath);
            if (dstSock == null)
                return eVirtualNetResult.UnknownPath;
            if (dstSock.Edge != null)
                return eVirtualNetResult.AlreadyLinkedSocket;
            var externalSock = dev.getSocket(bind_direction);
            if (externalSock == null)
                return eVirtualNetResult.BadDirection;
            if (externalSock.Edge != null)
                return eVirtualNetResult.AlreadyLinkedSocket;

            var link = new Gears.LocalEdge(queueCapacity, true, true);
            dev.Net = this;
            dev.VirtualPath = new NetPath(virtualPath);
            link.bind(dstSock);
            link.bind(externalSock);

            edges.Add(link);
            devices.Add(dev);

            return eVirtualNetResult.Ok;
        }

        /// <summary>
        /// The holder receives the free socket and connects itself; it is recorded in ports, which
        /// is where unbindEdge looks for it.
        /// </summary>
        public eVirtualNetResult bind(NetPath virtualPath, iPortHolder portHolder)
        {
            var dest_sock = GraphStuff.getSocket(masterHub, virtualPath);
            if (dest_sock == null)
                return eVirtualNetResult.UnknownPath;
            if (dest_sock.Edge != null)
                return eVirtualNetResult.AlreadyLinkedSocket;

            portHolder.LocalSocket = dest_sock;
            portHolder.connect(this, virtualPath);

            ports.Add(portHolder);

            return eVirtualNetResult.Ok;
        }

        /// <summary>
        /// A path with no device returns UnknownPath. A device missing from devices is treated as
        /// an edge attached directly to the master hub. For a recorded device whose hub has no Node
        /// (channel mode), the edge at its path is unlinked; for a node-mode hub, each linked
        /// socket from 1 through 15 is unlinked and socket 0 is skipped. Net and VirtualPath are
        /// then cleared.
        /// </summary>
        public eVirtualNetResult unbindDevice(NetPath virtualPath)
        {
            var dev = getDevice(virtualPath);
            if (dev == null)
                return eVirtualNetResult.UnknownPath;

            int index = -1;
            for (int i = 0; i < devices.Count; ++i)
            {
                if (dev == devices[i])
                {
                    index = i;
                    break;
                }
            }

            if (index >= 0)
            {
                devices.RemoveAt(index);

                var vdev = dev;
                if (vdev.Hub.Node == null)
                    unbindEdge(virtualPath);
                else
                {
                    for (int i = 1; i < 16; ++i)
                    {
                        if (dev.getSocket(i) != null)
                        {
                            var e = dev.getSocket(i).Edge;
                            if (e != null)
                                unbindEdge(e, dev.getSocket(i));
                        }
                    }
                }

                if (vdev != null)
                {
                    vdev.Net = null;
                    vdev.VirtualPath = null;
                }
                return eVirtualNetResult.Ok;
            }
            else
            {
                unbindEdge(virtualPath); // ports attached directly to the master-hub
                return eVirtualNetResult.Ok;
            }
        }
        /// <summary>
        /// A free socket counts as already unbound and returns Ok; only an unknown path fails.
        /// </summary>
        public eVirtualNetResult unbindEdge(NetPath virtualPath)
        {
            var dest_sock = GraphStuff.getSocket(masterHub, virtualPath);
            if (dest_sock == null)
                return eVirtualNetResult.UnknownPath;

            var e = dest_sock.Edge;
            if (e == null)
                return eVirtualNetResult.Ok;

            unbindEdge(e, dest_sock);

            return eVirtualNetResult.Ok;
        }
        public eVirtualNetResult unbindPort(NetPath virtualPath)
        {
            return unbindEdge(virtualPath);
        }

        /// <summary>
        /// A port holder is looked up in ports; if found it is removed, loses its socket and is
        /// disconnected, and if not it is left alone. Other edges found in edges were created by
        /// this net, so they are removed and killed. Edges not listed there, such as those passed
        /// to bind(path, iEdge), are only unbound from knownSocket.
        /// </summary>
        private void unbindEdge(iEdge edge, iSocket knownSocket)
        {
            if (edge == null)
                return;

            if (edge is PortHolder)
            {
                int index = -1;
                for (int i = 0; i < ports.Count; ++i)
                {
                    if (edge == ports[i])
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    ports.RemoveAt(index);

                    (edge as PortHolder).LocalSocket = null;
                    (edge as PortHolder).disconnect();
                }
            }
            else
            {
                int index = -1;
                for (int i = 0; i < edges.Count; ++i)
                {
                    if (edge == edges[i])
                    {
                        index = i;
                        break;
                    }
                }

                if (index >= 0)
                {
                    edges.RemoveAt(index);
                    edge.die();
                }
                else
                    edge.unbind(knownSocket);
            }
        }

        /* iSyncNetObject */

        public event Action<int> onTick;

        public PacketTracer Tracer { get; private set; }

        public void Dispose()
        {
            // Map doubles as the disposed flag, so a second Dispose returns at once.
            if (Map == null)
                return;

            Map = null;

            foreach (var dev in devices)
            {
                dev.Net = null;
                dev.VirtualPath = null;
            }
            foreach (var e in edges)
                e.die();

            edges.Clear();
            devices.Clear();

            NetManager.Instance.removeNet(Name);
        }
        /// <summary>
        /// Runs the master hub first, then devices in binding order, then onTick subscribers with
        /// the same dt, then the topology map.
        /// </summary>
        public void tick(int dt)
        {
            masterHub.tick(dt);
            for (int i = 0; i < devices.Count; ++i)
                devices[i].tick(dt);

            if (onTick != null)
                onTick(dt);

            Map.tick(dt);
        }
        public void tick_rx()
        {
            masterHub.tick_rx();
            for (int i = 0; i < devices.Count; ++i)
                devices[i].tick_rx();
        }
        /// <summary>
        /// Transmit runs in reverse of receive: devices first, master hub last.
        /// </summary>
        public void tick_tx()
        {
            for (int i = 0; i < devices.Count; ++i)
                devices[i].tick_tx();
            masterHub.tick_tx();
        }

        /* iLogger */

        public iLogNode Logger { get; private set; }

        /* Object */

        public override string ToString()
        {
            return Name;
        }
    }
}

/*
 * Keeps the server side of the NODE interface in step with a transport node. init subscribes to
 * the node's events and drops any earlier node; install hands the driver to initiator and then
 * hooks the Synopsis getter; uninstall unhooks both. getSynopsis builds per-direction bit maps by
 * scanning the node's directions. Direction events become Plug or Unplug, are raised through
 * NetEvent and, when enabled, are also broadcast.
 */
using System;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Pipeline;

namespace Tormeno.Net.Driver.NODE
{
    /// <summary>
    /// Driver of the NODE interface of a hub device: serves the node's Synopsis (its 16 directions
    /// as bit maps: present, online, unplugged, in-memory; the direction the request came in on;
    /// the echo ids known on any direction) and turns direction state changes into NetEvent (Plug/Unplug), which is
    /// also sent as the interface's NetEvent broadcast when BroadcastNetEvent is on.
    /// </summary>
    public class NodeDriver : iDriver, iNodeDriver
    {
        /// <summary>
        /// The synopsis maps are ushort, one bit per direction, so 16 directions fill them exactly.
        /// </summary>
        public const int MaxDirections = 16;

        public int Version { get { return 0; } }
        public int InterfaceID { get { return WellKnownStuff.getInterfaceID(WellKnownInterface.Node); } }
        public iDriverManager Host { get; private set; }
        public bool Installed { get; private set; }
        public bool Initialised { get; private set; }
        public iServerInterface Server { get; private set; }

        public iTransportNode Node { get; private set; }

        public bool BroadcastNetEvent { get; set; }

        public event Action<NetPath, eNodeEvent, uint> NetEvent;

        /// <summary>
        /// The handler is detached from the previous node first, so calling init again does not
        /// deliver events twice. Passing null only detaches.
        /// </summary>
        public void init(iTransportNode node)
        {
            if (Node != null) Node.onNodeEvent -= node_onNodeEvent;
            Node = node;
            if (Node != null) Node.onNodeEvent += node_onNodeEvent;
            Initialised = true;
        }

        public void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator)
        {
            Host = host;
            Server = server;
            // initiator runs before the Synopsis getter is set, and its bool result is ignored.
            initiator(this);

            Server.Properties.getItem("Synopsis").Get = (h) =>
            {
                var bpath = h.Session.Packet.TRN().BPath;
                // The back direction is read from the request's backpath; a missing or empty path
                // counts as direction 0.
                int back = (bpath == null || bpath.Length == 0) ? 0 : bpath.Back;
                // Each read builds a fresh synopsis for that back direction, stores it in the
                // handle's value and replies at once.
                Desc.InstanceStuff.set(h.Value, getSynopsis(back));
                h.Property.reply(h);
            };

            Installed = true;
        }

        public void uninstall()
        {
            Installed = false;
            // The getter is unhooked before init(null) detaches the node.
            Server.Properties.getItem("Synopsis").Get = null;
            init(null);
            Initialised = false;
        }

        public void tick(int dt)
        {
        }

        /// <summary>
        /// The node's state as seen from back_direction.
        /// </summary>
        public NodeSynopsis getSynopsis(int back_direction)
        {
            var s = new NodeSynopsis();
            s.version = 1;
            // Only the low 4 bits are kept; for example, 18 becomes 2.
            s.back_direction = (byte)(back_direction & 0x0F);
            // Without a node the synopsis carries only the version and the back direction.
            if (Node == null) return s;
            for (int i = 0; i < MaxDirections; i++)
            {
                var d = Node.getDirection(i);
                if (d == null) continue;
                // For example, direction 3 gives 0x0008.
                ushort bit = (ushort)(1 << i);
                s.all_direction |= bit;
                // A state other than Online or Unpluged sets only the all_direction bit.
                switch (d.State)
                {
                    case eState.Online: s.online_direction |= bit; break;
                    case eState.Unpluged: s.unpluged_direction |= bit; break;
                }
                if ((d.Mode & eMode.Virtual) != 0) s.internal_direction |= bit;
            }
            // Echo masks are ORed for all 16 indexes, including directions for which getDirection
            // returned null.
            for (int i = 0; i < MaxDirections; i++)
                s.all_echos |= Node.Echos[i];
            return s;
        }

        /// <summary>
        /// arg is the direction index. Events other than these three are ignored.
        /// </summary>
        private void node_onNodeEvent(Pipeline.eNodeEvent event_id, int arg)
        {
            eNodeEvent ev;
            switch (event_id)
            {
                case Pipeline.eNodeEvent.DirectionOnline: ev = eNodeEvent.Plug; break;
                case Pipeline.eNodeEvent.DirectionOffline:
                case Pipeline.eNodeEvent.DirectionUnpluged: ev = eNodeEvent.Unplug; break;
                default: return;
            }
            var path = new NetPath((byte)arg);
            // NetEvent subscribers are notified even when the driver is not installed; a broadcast
            // also needs both BroadcastNetEvent and Installed.
            NetEvent?.Invoke(path, ev, (uint)arg);
            if (BroadcastNetEvent && Installed)
                broadcast(ev, arg);
        }

        private void broadcast(eNodeEvent ev, int dir)
        {
            // When the interface has no NetEvent element, or no request can be created, nothing is
            // sent and no error is raised.
            var eve = Server.Events.getItem("NetEvent");
            if (eve == null) return;
            var req = eve.createRequest(SystemUser.Instance, AddressFactory.create(Pkt.eBroadcastTarget.Node), 0);
            if (req == null) return;
            req.Args.Value.ev = (int)ev;
            req.Args.Value.dir = dir;
            req.send();
        }
    }
}

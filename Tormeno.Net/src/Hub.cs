/*
 * Connects one virtual device to the network either as a multi-direction node or as a single
 * channel, and hides that difference behind send/recv, tick and the direction queries. In node
 * mode sixteen socket proxies feed a TransportNode. When an edge attaches to or leaves a proxy,
 * its callback adds or removes the matching pipeline direction, which keeps DirectionMap's bits
 * and the echo map in step. In channel mode one ChannelAdapter supplies the only socket and acts
 * as output. A null Node is the mode test used by every method that branches.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Driver;
using Tormeno.Net.Gears;
using Tormeno.Net.Graph;
using Tormeno.Net.Log;
using Tormeno.Net.Pipeline;
using Tormeno.Net.Proto;
using System; //IDisposable
using System.Collections.Generic; // List<>

namespace Tormeno.Net
{
    public class Hub : iNode, iSyncNetObject, iLink
    {
        private iVirtualDevice device;

        private SocketProxy[] proxy;

        private ChannelAdapter channel;
        private iLink output;

        private EchoManager echos_manager;

        public Hub(iVirtualDevice host, bool node)
        {
            device = host;

            // Sixteen proxies match the sixteen bits of the ushort DirectionMap, one bit per
            // direction id.
            proxy = new SocketProxy[node ? 16 : 1];

            if (node)
            {
                Node = new TransportNode(Logger);
                Node.onNodeEvent += (eNodeEvent eid, int arg) =>
                {
                    if (onNodeEvent != null)
                        onNodeEvent(eid, arg);
                };
                for (int i = 0; i < proxy.Length; ++i)
                {
                    // Runs when the proxy's edge changes. A null edge detaches an existing
                    // direction and clears the proxy's socket. A non-null edge reuses the
                    // direction's socket if one exists, or creates one with capacity 100, local or
                    // not as the edge reports.
                    proxy[i] = new SocketProxy(null, (sock, edge) =>
                    {
                        var pair = Node.getDirection(sock.ID);
                        if (edge == null)
                        {
                            if (pair != null)
                            {
                                // The socket's Edge is cleared before the direction is removed, so
                                // the old socket no longer points at the departed edge.
                                if (sock.Socket != null)
                                    sock.Socket.Edge = null;
                                removeDirection(sock.ID);
                                sock.Socket = null;
                            }
                        }
                        else
                        {
                            var asock = (pair == null ? addDirection(sock.ID, edge.Local, 100) : pair.Socket);
                            sock.Socket = asock;
                        }
                    });
                    proxy[i].ID = i;
                    proxy[i].Node = host;
                }
                // Proxy 0 is bound to the hub's own EdgeAdapter, which then becomes the output
                // used by send and recv.
                var adap = new EdgeAdapter(100, true);
                adap.bind(proxy[0]);
                output = adap;
                echos_manager = Node.Echos;
            }
            else
            {
                channel = new ChannelAdapter(host, Logger, 50);
                channel.onNodeEvent += (eNodeEvent eid, int arg) =>
                {
                    if (onNodeEvent != null)
                        onNodeEvent(eid, arg);
                };
                proxy[0] = channel.Socket;
                output = channel;
                echos_manager = channel.Node.Echos;
            }

            // Bit 0 starts set in both modes; in node mode addDirection and removeDirection then
            // set and clear bits per direction.
            DirectionMap = 1;
        }

        #region iNode

        public event NodeEvent onNodeEvent;

        public iVirtualDevice Device { get { return device; } }

        public TransportNode Node { get; private set; }

        public EchoManager EchoManager { get { return echos_manager; } }

        public ushort DirectionMap { get; private set; }

        /// <summary>
        /// Returns null for an id past the last proxy, e.g. any dir above 0 in channel mode.
        /// </summary>
        public IDisposable implantTracer(int dir, Action<iPacket> rx, Action<iPacket> tx)
        {
            if (dir >= proxy.Length)
                return null;
            return proxy[dir].subscribe(rx, tx);
        }
        public IDisposable implantTracer(int dir, Gears.iPacketTracer trc)
        {
            if (dir >= proxy.Length)
                return null;
            return proxy[dir].subscribe(trc);
        }

        /// <summary>
        /// Returns null in channel mode or when the direction already exists, so callers get a
        /// socket only for a newly created direction. Non-local directions get a ChannelLayer of
        /// the given capacity; local ones get a bare pipeline. Example: adding direction 3 to a map
        /// of 1 sets bit 0x8, giving 9.
        /// </summary>
        private iSocket addDirection(int direction_id, bool local, int capacity)
        {
            if (Node == null)
                return null;

            var p = Node.getDirection(direction_id);
            if (p != null)
                return null;

            var np = new Pipeline.Pipeline();
            if (!local)
                np.factory(new iLayer[] { new ChannelLayer(capacity) });
            Node.addDirection(np, direction_id);
            DirectionMap |= (ushort)(1 << direction_id);

            Logger.write(null, eLogType.Info, "attach direction: " + direction_id.ToString("X"));

            return Node.getDirection(direction_id).Socket;
        }
        /// <summary>
        /// Returns false in channel mode, or when the node had no such direction, and then the map
        /// is untouched. On success the bit is cleared (removing 3 from 9 gives 1), that
        /// direction's echo map is zeroed and the removed pipeline is killed. The log line is
        /// written before the outcome is known.
        /// </summary>
        private bool removeDirection(int direction_id)
        {
            if (Node == null)
                return false;

            Logger.write(null, eLogType.Info, "dettach direction: " + direction_id.ToString("X"));

            var r = Node.removeDirection(direction_id);
            if (r == null)
                return false;

            DirectionMap &= (ushort)~(1 << direction_id);
            echos_manager[direction_id] = 0;
            r.die();
            return true;
        }

        public iSocket getSocket(int id)
        {
            if (id >= proxy.Length)
                return null;
            return proxy[id];
        }

        /// <summary>
        /// Channel mode ticks the adapter and node mode ticks the TransportNode; tick_rx and
        /// tick_tx below split the same way.
        /// </summary>
        public void tick(int dt)
        {
            if (Node == null)
                channel.tick(dt);
            else
                Node.tick(dt);
        }
        public void tick_rx()
        {
            if (Node == null)
                channel.tick_rx();
            else
                Node.tick_rx();
        }
        public void tick_tx()
        {
            if (Node == null)
                channel.tick_tx();
            else
                Node.tick_tx();
        }

        #endregion

        #region iLogger

        public iLogNode Logger { get { return device.Logger; } }

        #endregion

        #region iLink

        public bool send(iPacket pkt) { return output.send(pkt); }

        public iPacket recv() { return output.recv(); }

        #endregion

        /// <summary>
        /// Ignored in channel mode.
        /// </summary>
        public void updateEchoByNet(int dir_id, ushort echos_map)
        {
            if (Node != null)
                echos_manager[dir_id] = echos_map;
        }

        /// <summary>
        /// Node mode asks the echo manager for its combined map excluding dir_id; channel mode
        /// ignores dir_id and returns entry 0.
        /// </summary>
        public ushort getEchoMapPresentationViaDirection(int dir_id)
        {
            if (Node != null)
                return echos_manager.getAllEchoMapExcept(dir_id);
            else
                return echos_manager[0];
        }

        /// <summary>
        /// Being connected to a hub selects Bus, otherwise Line. Channel mode sets the single
        /// adapter whatever dir_id is; in node mode an unknown direction is skipped without notice.
        /// </summary>
        public void setDirectionMode(int dir_id, bool connected_to_hub)
        {
            eMode mode = connected_to_hub ? eMode.Bus : eMode.Line;
            if (Node == null)
                channel.Mode = mode;
            else
            {
                var pipeline = Node.getDirection(dir_id);
                if (pipeline != null)
                    pipeline.Mode = mode;
            }
        }

        public eState getDirectionState(int dir_id)
        {
            if (Node == null)
                return channel.State;
            var pipeline = Node.getDirection(dir_id);
            if (pipeline != null)
                return pipeline.State;
            // A direction the node does not hold reports Unpluged.
            return eState.Unpluged;
        }
    }
}

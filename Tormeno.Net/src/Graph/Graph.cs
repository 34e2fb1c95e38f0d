/*
 * Extension methods walk a graph of nodes joined through sockets and edges. A node's socket for a
 * direction holds an edge, and that edge's opposite side gives the neighbouring socket and node.
 * The NetPath variants follow a path one direction at a time from a starting node and give null
 * when a hop is missing. getBackPath records the direction ID of each far-side socket, which
 * yields the route from the end node back to the start.
 */
using Tormeno.Net.Log;
using System;

namespace Tormeno.Net.Graph {
    public class SocketException : Exception {
        public SocketException(string msg) : base(msg) { }
    }

    /// <summary>
    /// Holds the node it belongs to and the edge plugged into it; ID and Ok are plain settable
    /// values with no logic attached.
    /// </summary>
    public class Socket : iSocket {
        public Socket(iNode host) {
            Node = host;
        }

        public int ID { get; set; }
        public iNode Node { get; set; }
        public iEdge Edge { get; set; }
        public bool Ok { get; set; }
    }

    public static class GraphStuff {

        public static iEdge getEdge(this iNode self, int direction) {
            var socket = self.getSocket(direction);
            if (socket != null)
                return socket.Edge;
            return null;
        }

        /// <summary>
        /// Chain of lookups: this node's socket for the direction, its edge, then the edge's other
        /// socket and that socket's node. Any missing link gives null.
        /// </summary>
        public static iNode getNode(this iNode self, int direction) {
            var ret = self.getSocket(direction);
            if (ret == null)
                return null;

            var edge = ret.Edge;
            if (edge == null)
                return null;

            var o_side = edge.getOppositeSide(ret);
            if (o_side != null)
                return o_side.Node;
            return null;
        }

        /// <summary>
        /// Only directions 0 through 15 are scanned. It returns the edge of the first direction
        /// whose neighbour is node, or null.
        /// </summary>
        public static iEdge getCommonEdge(this iNode self, iNode node) {
            for (int i = 0; i < 16; i++)
                if (getNode(self, i) == node)
                    return getEdge(self, i);

            return null;
        }

        /// <summary>
        /// A missing socket ends the walk with null. The socket of the last hop is returned even
        /// when nothing is connected beyond it, so path [2] yields self's socket 2 whether or not
        /// it is plugged. An empty path gives null.
        /// </summary>
        public static iSocket getSocket(this iNode self, NetPath path) {
            iNode node = self;
            iSocket ret = null;

            for (int i = 0; i < path.Length; i++) {
                if (node == null)
                    return null;
                ret = node.getSocket(path[i]);
                if (ret == null)
                    break;
                node = node.getNode(path[i]);
            }
            return ret;
        }

        /// <summary>
        /// Same walk as the socket variant, but it returns the edge used for the last hop.
        /// </summary>
        public static iEdge getEdge(this iNode self, NetPath path) {
            iNode node = self;
            iEdge ret = null;

            for (int i = 0; i < path.Length; i++) {
                if (node == null)
                    return null;
                ret = node.getEdge(path[i]);
                if (ret == null)
                    break;
                node = node.getNode(path[i]);
            }
            return ret;
        }

        /// <summary>
        /// Unlike the socket and edge variants, an empty path returns self, and each hop is checked
        /// for null.
        /// </summary>
        public static iNode getNode(this iNode self, NetPath path) {
            iNode node = self;
            for (int i = 0; i < path.Length; i++) {
                node = node.getNode(path[i]);
                if (node == null)
                    return null;
            }
            return node;
        }

        public static iSocket getRelatedSocket(this iNode self, int direction) {
            var edge = self.getEdge(direction);
            if (edge == null)
                return null;
            return edge.getOppositeSide(self.getSocket(direction));
        }

        /// <summary>
        /// -1 means no edge in that direction or no socket on its far side.
        /// </summary>
        public static int getBackDirectionID(this iNode self, int direction) {
            var rs = self.getRelatedSocket(direction);
            return rs?.ID ?? -1;
        }

        /// <summary>
        /// Example: path [1,3] goes from A to B and then to C. A's direction 1 arrives at B's
        /// socket x, and B's direction 3 arrives at C's socket y. push_front makes ret [y, x],
        /// which leads from C back to B and then to A. A hop that cannot be reversed makes the
        /// whole result null.
        /// </summary>
        public static NetPath getBackPath(this iNode self, NetPath path) {
            NetPath ret = new NetPath();
            for (var i = 0; i < path.Length; i++) {
                var back = self.getBackDirectionID(path[i]);
                if (back < 0)
                    return null;
                ret.push_front(back);
                self = self.getNode(path[i]);
                if (self == null)
                    return null;
            }
            return ret;
        }

        public static NetPath findPath(this iNode self, iNode dest) {
            return null;
        }

        public enum eSplitResult {
            Ok, UnknownPath
        };

        public static eSplitResult split(this iNode zeroPoint, NetPath path, Action<iEdge> edgeCollector, Action<iNode> nodeCollector) {
            return eSplitResult.Ok;
        }
    }
}

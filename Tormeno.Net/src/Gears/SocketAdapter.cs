/*
 * Socket endpoint that forwards recv and send to its current Edge, passing itself as the side;
 * with no Edge it receives null and fails to send.
 */
using Tormeno.Net.Graph;

namespace Tormeno.Net.Gears {
	public class SocketAdapter : iSocket, iLink {
		public SocketAdapter(int id = 0, iNode node = null) {
			this.ID = id;
			this.Node = node;
			this.Edge = null;
			this.Ok = true;
		}

		public int ID { get; set; }

		public iNode Node { get; set; }

		public iEdge Edge { get; set; }

		public bool Ok { get; set; }

		public iPacket recv() {
			if (this.Edge == null) {
				return null;
			}
			return this.Edge.recv(this);
		}

		public bool send(iPacket pkt) {
			return (this.Edge != null) && this.Edge.send(this, pkt);
		}
	}
}

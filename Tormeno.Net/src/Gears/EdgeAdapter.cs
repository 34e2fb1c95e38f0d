/*
 * Acts as an edge with one socket end, while its other end is this object itself, used as an
 * iLink. Packets the socket sends go into txb and come out of the parameterless recv. Packets
 * given to send(pkt) go into rxb, where the socket picks them up with recv. Both queues are
 * bounded by buffer_size, and a full queue makes send return false.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Gears {
	public class EdgeAdapter : iEdge, iLink {
		
		private iSocket socket;
		private Deque<iPacket> rxb;
		private Deque<iPacket> txb;

		public EdgeAdapter(int buffer_size = 100, bool local = true) {
			this.Ok = true;
			this.rxb = new Deque<iPacket>(buffer_size);
			this.txb = new Deque<iPacket>(buffer_size);
			this.Local = local;
		}

		public void die() {
			if (this.socket != null) {
				this.unbind(this.socket);
			}
		}

		public bool bind(iSocket sock) {
			if (this.socket == sock) {
				return true;
			}

			if (this.socket == null) {
				this.socket = sock;
				sock.Edge = this;
				return true;
			}

			return false;
		}

		public bool unbind(iSocket sock) {
			if (this.socket == sock) {
				sock.Edge = null;
				this.socket = null;
				return true;
			}

			return false;
		}

		public iSocket getOppositeSide(iSocket self) {
			// The adapter's own end is represented by null: null yields the bound socket, and any
			// other argument yields null.
			return (self == null) ? this.socket : null;
		}

		public bool Connected {
			get { return this.socket != null; }
		}

		public bool Local { get; private set; }

		public bool Ok { get; set; }

		public iPacket recv(iSocket side) {
            if (this.socket != side) {
                // пакет пришел не с того конца
                return null;
            }
			if (!this.rxb.Empty) {
				return this.rxb.pop();
			}
			return null;
		}

		public bool send(iSocket side, iPacket pkt) {
            if (this.socket != side) {
                return false;
            }
			if (this.txb.Full) {
				return false;
			}
			this.txb.push(pkt);
			return true;
		}

		public iPacket recv() {
			if (!this.txb.Empty) {
				return this.txb.pop();
			}
			return null;
		}

		public bool send(iPacket pkt) {
			if (this.rxb.Full) {
				return false;
			}
			this.rxb.push(pkt);
			return true;
		}
	}
}

/*
 * Connects two sockets through a pair of bounded queues: a2b carries packets sent from SideA to
 * SideB, and b2a carries the reverse. bind fills SideA, then SideB, and points each bound socket's
 * Edge here. send(side, pkt) and recv(side) then pick the queue by comparing side with SideA and
 * SideB. An unknown side gets null or false, and a full queue refuses the packet instead of
 * overwriting.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Gears {
	/// <summary>
	/// LocalEdge - это соединение двух сокетов через пару очередей пакетов ограниченной ёмкости.
	/// </summary>
	public class LocalEdge : iEdge {
		private Deque<iPacket> a2b;
		private Deque<iPacket> b2a;

		public iSocket SideA { get; private set; }
		public iSocket SideB { get; private set; }

		/// <summary>
		/// Копировать пакет при передаче "из рук в руки"
		/// </summary>
		public bool Isolation { get; set; }

		public LocalEdge(int buffer_size = 30, bool isolation = true, bool local = true) {
			this.Isolation = isolation;
			this.a2b = new Deque<iPacket>(buffer_size);
			this.b2a = new Deque<iPacket>(buffer_size);
			this.Local = local;
		}

		/// <summary>
		/// rx counts packets waiting for side, and tx counts packets side has sent that the peer
		/// hasn't read; a socket not bound here gets 0 and 0.
		/// </summary>
		public void getBufferSize(iSocket side, out int rx, out int tx) {
			rx = tx = 0;
			if (this.SideA == side) {
				rx = this.b2a.Length;
				tx = this.a2b.Length;
			}
			if (this.SideB == side) {
				rx = this.a2b.Length;
				tx = this.b2a.Length;
			}
		}

		public void die() {
			this.unbind(this.SideA);
			this.unbind(this.SideB);
		}

		public bool bind(iSocket sock) {
			if (sock == null) {
				return false;
			}

			if ((this.SideA == sock) || (this.SideB == sock)) {
				return true;
			}

			if (this.SideA == null) {
				this.SideA = sock;
				sock.Edge = this;
				return true;
			}

			if (this.SideB == null) {
				this.SideB = sock;
				sock.Edge = this;
				return true;
			}

			// A third socket is refused; rebinding an already bound socket does nothing and
			// returns true.
			return false;
		}

		public bool unbind(iSocket sock) {
			if (sock == null) {
				return false;
			}

			if (this.SideA == sock) {
				// Packets still queued are kept, so a socket bound into the freed slot later
				// receives them.
				this.SideA = null;
				sock.Edge = null;
				return true;
			}

			if (this.SideB == sock) {
				this.SideB = null;
				sock.Edge = null;
				return true;
			}

			return false;
		}

		public iSocket getOppositeSide(iSocket self) {
			if (this.SideA == self) {
				return this.SideB;
			}
			else if (this.SideB == self) {
				return this.SideA;
			}
			else {
				return null;
			}
		}

		public bool Connected {
			get { return (this.SideA != null) && (this.SideB != null); }
		}

		public bool Local { get; private set; }

		public bool Ok { get { return true; } }

		public iPacket recv(iSocket side) {
			if (this.SideA == side) {
				return this.b2a.Empty ? null : this.b2a.pop();
			}
			else if (this.SideB == side) {
				return this.a2b.Empty ? null : this.a2b.pop();
			}

			return null;
		}

		public bool send(iSocket side, iPacket pkt) {
			if (this.SideA == side) {
				if (this.a2b.Full) {
					return false;
				}
				// With Isolation on, the queue gets pkt.clone() instead of the caller's object.
				this.a2b.push(this.Isolation ? pkt.clone() : pkt);
				return true;
			}
			else if (this.SideB == side){
				if (this.b2a.Full) {
					return false;
				}
				this.b2a.push(this.Isolation ? pkt.clone() : pkt);
				return true;
			}
			return false;
		}
	}
}

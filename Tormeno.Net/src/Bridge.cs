/*
 * Connects two endpoints in memory through one bounded queue per direction. Each Link hands its
 * calls to the host Bridge together with itself, so the Bridge can tell which side is calling. A
 * packet sent on A goes into toB and is read by B's recv, and the reverse holds for B. The
 * Bridge's own send and recv behave like side A.
 */
namespace Tormeno.Net {
	using Tormeno.Net;
	using Tormeno.Net.Desc;
	using Tormeno.Net.Graph;
	using Tormeno.Net.Libs;

	public class Bridge : iLink {
		public iLink A { get; private set; }

		public iLink B { get; private set; }

		public Bridge(int capacity = 32) {
			this.toA = new Deque<iPacket>(capacity);
			this.toB = new Deque<iPacket>(capacity);
			this.A = new Bridge.Link(this);
			this.B = new Bridge.Link(this);
		}

		/// <summary>
		/// An empty queue yields null at once rather than waiting. A Link that is neither A nor B
		/// also gets null.
		/// </summary>
		public iPacket __recv(Link side) {
			if (side == this.A) {
				if (this.toA.Empty)
					return null;
				else
					return this.toA.pop();
			}
			if (side == this.B) {
				if (this.toB.Empty)
					return null;
				else
					return this.toB.pop();
			}
			return null; // error
		}

		/// <summary>
		/// A writes into toB so that B reads it. When that queue is full the packet is not stored
		/// and false is returned.
		/// </summary>
		public bool __send(Link side, iPacket pkt) {
			if (side == this.A) {
				if (this.toB.Full)
					return false;
				else {
					this.toB.push(pkt);
					return true;
				}
			}
			if (side == this.B) {
				if (this.toA.Full)
					return false;
				else {
					this.toA.push(pkt);
					return true;
				}
			}
			return false; // error
		}

		#region Приватные члены

		private Deque<iPacket> toA;
		private Deque<iPacket> toB;

		public class Link : iLink {
			public Bridge Host { get; private set; }

			public Link(Bridge bridge) {
				this.Host = bridge;
			}

			public iPacket recv() {
				return this.Host.__recv(this);
			}

			public bool send(iPacket pkt) {
				return this.Host.__send(this, pkt);
			}
		}


		public iPacket recv() {
			if (this.toA.Empty)
				return null;
			else
				return this.toA.pop();
		}

		public bool send(iPacket pkt) {
			if (this.toB.Full)
				return false;
			else {
				this.toB.push(pkt);
				return true;
			}
		}


		#endregion
	}
}

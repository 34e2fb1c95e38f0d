/*
 * Stands between a covered socket and a real edge so that traffic can be observed: to the edge it
 * acts as the socket, and to the covered socket it acts as the edge. Setting Edge stores the real
 * edge, calls the optional updater and points Socket.Edge at the proxy. A covered socket that
 * forwards to its Edge therefore lands in this recv or send, which talks to the real edge with the
 * proxy as the side. Listeners see rx for each received packet and tx only for accepted sends.
 */
using Tormeno.Net.Graph;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears {
	public class SocketProxy : iSocket, iEdge {
		private iEdge edge;
		private Action<SocketProxy, iEdge> updater;
		private List<iPacketTracer> listeners = new List<iPacketTracer>();

		public SocketProxy(iSocket covered_sock, Action<SocketProxy, iEdge> updateEdgePropertyHandler = null) {
			Socket = covered_sock;
			updater = updateEdgePropertyHandler;
		}

		public IDisposable subscribe(Action<iPacket> rx, Action<iPacket> tx) {
			var item = new TraceImplant(this, rx, tx);
            this.listeners.Add(item);
			return item;
		}

		public IDisposable subscribe(iPacketTracer trc) {
			if (trc == null) { throw new ArgumentNullException("trc"); }

            var item = new TraceImplant(this, trc);
			this.listeners.Add(item);
			return item;
		}

		public bool unsubscribe(iPacketTracer trc) {
			return this.listeners.Remove(trc);
		}

		public iSocket Socket { get; set; }
		public int ID { get; set; }
		public iNode Node { get; set; }
		public virtual iEdge Edge {
			get { return this.edge; }
			set {
				// Assigning the same edge again does nothing, so updater runs only on real
				// changes.
				if (this.edge == value) { return;}
				this.edge = value;
				if (this.updater != null) {
					this.updater(this, this.edge);
				}
				if (this.Socket != null) {
					this.Socket.Edge = (this.edge == null) ? null : this;
				}
			}
		}


		public bool Ok {
			get { return this.Socket.Ok; }
		}

		public void die() {
			if (this.edge != null ){ this.edge.die();}
		}

		public bool bind(iSocket sock) {
			// The sock argument is ignored; the proxy always binds or unbinds itself.
			return (this.edge != null) && this.edge.bind(this);
		}

		public bool unbind(iSocket sock) {
			return (this.edge != null) && this.edge.unbind(this);
		}

		public iSocket getOppositeSide(iSocket self) {
			return (this.edge == null) ? null : this.edge.getOppositeSide(this);
		}

		public bool Connected {
			get { return (this.edge != null) && this.edge.Connected; }
		}

		public bool Local {
			get { return (this.edge == null) || this.edge.Local; }
		}

		bool iEdge.Ok {
			get { return (this.edge != null) && this.edge.Ok; }
		}

		public virtual iPacket recv(iSocket side) {
            if (this.edge == null) {
                return null;
            }

            // side is ignored; the real edge is always asked with the proxy as the side.
            var p = this.edge.recv(this);

            // сообщить о приеме пакета
            if (p != null) {
                for (int i = 0; i < this.listeners.Count; ++i) {
                    this.listeners[i].rx(p);
                }
            }

			return p;
		}

		public virtual bool send(iSocket side, iPacket pkt) {
			if (this.edge == null) {
				return false;
			}
			else if (this.edge.send(this, pkt) == false) {
				return false;
			}

			// сообщить о отправке пакета
			for (int i = 0; i < this.listeners.Count; ++i) {
				this.listeners[i].tx(pkt);
			}

			return true;
		}
	}
}

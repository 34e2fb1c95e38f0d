/*
 * Sink for packets that have nowhere to go: each tick it drains everything from Input and either
 * drops each packet or answers back through Input. Multicast packets are dropped silently, and
 * transit packets get a confirmation with UnknownDirection. Packets with ReplyFlag are dropped and
 * logged, and any other packet gets a reply with UnknownInterfaceID.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Gears {
	public class NullChain : iChain, iLink, iSyncObject {
		private Log.iLogNode log;
		public NullChain(Log.iLogNode log) {
			this.log = log;
		}
		public iLink Input { get; set; }

		public iPacket recv() {
			return null;
		}

		public bool send(iPacket pkt) {
			return false;
		}

		public void tick(int dt) {
			if (this.Input == null) {
				return;
			}

			iPacket p;
			while ((p = this.Input.recv()) != null) {
				// Multicast is checked first, so it never triggers a confirmation or a reply.
				if (PacketStuff.TRN(p).isMulticast()) {
					continue;
				}
				else if (PacketStuff.TRN(p).isTransit()) {
					iPacket confirmation = PacketStuff.createConfirmation(p, eTransportResultCode.UnknownDirection);
					if (confirmation != null) {
						this.Input.send(confirmation);
					}
					if (this.log != null) {
						this.log.write("null", eLogType.Trace, "drop transit packet: " + p.ToString());
					}
					continue;
				}
				else if (PacketStuff.URB(p).ReplyFlag) {
					if (this.log != null) {
						this.log.write("null", eLogType.Trace, "drop foreign reply: " + p.ToString());
					}
					continue;
				}
				else {
					iPacket reply = PacketStuff.createReply(p, eURBResultCode.UnknownInterfaceID);
					if (reply != null) {
						this.Input.send(reply);
					}
				}
			}
		}
	}
}

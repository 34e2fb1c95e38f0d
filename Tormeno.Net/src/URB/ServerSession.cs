/*
 * Carries one incoming request to a server and builds its reply. init binds the packet, timer and
 * completer to a pooled instance and clears the cached sender and old reply. Each reply overload
 * makes a new packet with the request's PID and fills in the transport and URB reply headers. It
 * keeps the packet in ReplyPacket only if both steps succeed, then closes. close hands the session
 * to completer.completeRequestSession once, which sends or collects the reply.
 */
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using System;
using Tormeno.UDDB;

namespace Tormeno.Net.URB {
	//======================================================================================
	//		ServerSession
	//======================================================================================
	public class ServerSession : iServerSession {

		public ServerSession() {
		}

		public void init(iPacket pkt, int timeout, iServerSessionCompleter finisher) {
			Packet = pkt;
			Timer = timeout;
			sender = null;
			Alive = true;
			ReplyPacket = null;
			completer = finisher;
		}

		public iPacket ReplyPacket { get; set; }

		//--------------------------------------------------------------------------------------
		//	reply
		//--------------------------------------------------------------------------------------
		public bool reply(eURBResultCode code) {
			// Refused once closed or after Timer has gone negative; the close call then does
			// nothing more. Otherwise true is returned even if the headers could not be built,
			// leaving ReplyPacket null for the completer.
			if(!Alive || Timer < 0) {
				close();
				return false;
			}
			Packet pkt = new Packet();
			PacketStuff.copyPIDFrom(pkt, Packet);
			if(TransportStuff.reply(pkt.TRN, PacketStuff.TRN(Packet)) && OuroborosFrameStuff.reply(pkt.URB, PacketStuff.URB(Packet), code)) {
				ReplyPacket = pkt;
			}
			close();
			return true;
		}
		/// <summary>
		/// Same as above, with the URB data written by the streamer.
		/// </summary>
		public bool reply(Action<SerialStream> streamer) {
			if(!Alive || Timer < 0) {
				close();
				return false;
			}
			Packet pkt = new Packet();
			PacketStuff.copyPIDFrom(pkt, Packet);
			if(TransportStuff.reply(pkt.TRN, PacketStuff.TRN(Packet)) && OuroborosFrameStuff.reply(pkt.URB, PacketStuff.URB(Packet), streamer)) {
				ReplyPacket = pkt;
			}
			close();
			return true;
		}
		/// <summary>
		/// Same again, with the URB data written by the pickler.
		/// </summary>
		public bool reply(iPickler saver) {
			if(!Alive || Timer < 0) {
				close();
				return false;
			}
			Packet pkt = new Packet();
			PacketStuff.copyPIDFrom(pkt, Packet);
			if(TransportStuff.reply(pkt.TRN, PacketStuff.TRN(Packet)) && OuroborosFrameStuff.reply(pkt.URB, PacketStuff.URB(Packet), saver)) {
				ReplyPacket = pkt;
			}
			close();
			return true;
		}

		public int Timer { get; set; }

		/// <summary>
		/// Built once from the request's backward path on first read, and cleared in init.
		/// </summary>
		private MailAddress sender; // кешированное значение
		public MailAddress Sender {
			get {
				if(sender == null) {
					sender = AddressFactory.createFromBackpath(PacketStuff.TRN(Packet).BPath);
				}
				return sender;
			}
		}

		public iPacket Packet { get; set; }
		public UInt16 SenderVID { get { return PacketStuff.URB(Packet).DeviceID; } }

		private iServerSessionCompleter completer;
		public bool Alive { get; private set; }
		/// <summary>
		/// Alive is dropped before calling the completer, so a nested close or reply inside
		/// completion does nothing.
		/// </summary>
		public void close() {
			if(Alive) {
				Alive = false;
				completer.completeRequestSession(this);
			}
		}

		public byte InterfaceID { get { return PacketStuff.URB(Packet).InterfaceID; } }
		public byte ElementID { get { return PacketStuff.URB(Packet).ElementID; } }
		public eURBCommand Command { get { return PacketStuff.URB(Packet).Cmd; } }
	}
	public static class SessionStuff {
		public static string ToString(iSlot self) {
			// Formats a slot as command name, interface id and element id, for example "Call 3:7".
			return self.Command.ToString() + " " + self.InterfaceID.ToString() + ":" + self.ElementID.ToString();
		}
	}
}

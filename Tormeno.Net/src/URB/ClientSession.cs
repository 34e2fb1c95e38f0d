/*
 * Tracks one outgoing request while it waits for its reply inside URBPoint. init arms a pooled
 * instance with the request, the receiver and a timeout. URBPoint.tick offers incoming packets to
 * isReply and hands the first match to applyReply. applyReply passes the outcome to the iClient as
 * delivery, fail or reply. close gives the session back to the host once.
 */
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.Net.Log;
using Tormeno.Net.Pipeline;
using Tormeno.Net.Pkt;
using System;
using Tormeno.UDDB;
using System.Threading;
using Tormeno.Net.URB;

namespace Tormeno.Net.URB {
	//======================================================================================
	//		ClientSession
	//======================================================================================
	public class ClientSession : iClientSession {
		/// <summary>
		/// The host URBPoint receives unusable packets through trashPacket and takes the session
		/// back in closeReply.
		/// </summary>
		public ClientSession(URBPoint host) {
			this.host = host;
		}

		private URBPoint host;

		/// <summary>
		/// Instances come from a pool, so init marks the session alive again. URBPoint.tick counts
		/// Timer down.
		/// </summary>
		public void init(iPacket req_pkt, iClient reply_receiver, int timeout) {
			Alive = true;
			RequestPacket = req_pkt;
			Timer = timeout;
			Client = reply_receiver;
		}
		//--------------------------------------------------------------------------------------
		//	isReply
		//--------------------------------------------------------------------------------------
		/// <summary>
		/// Проверяет, является ли пакет упаковкой ответа на request - запрос
		/// </summary>
		/// <param name="pkt">Проверяемый пакет</param>
		/// <returns>true - ответ</returns>
		public bool isReply(iPacket pkt) {
			// A reply must carry the request's PID. Without a URB frame it matches only as a
			// transport confirmation. Otherwise OuroborosFrameStuff compares the two frames.
			if(PacketStuff.getPID(pkt) != PacketStuff.getPID(RequestPacket)) {
				return false;
			}
			return PacketStuff.URB(pkt).Empty ? PacketStuff.TRN(pkt).Cmd == eTransportCommand.Confirmation : OuroborosFrameStuff.isReply(PacketStuff.URB(pkt), PacketStuff.URB(RequestPacket));
		}

		//--------------------------------------------------------------------------------------
		//	applyReply
		//--------------------------------------------------------------------------------------
		/// <summary>
		/// Обрабатывает пришедший ответ
		/// </summary>
		/// <param name="pkt"></param>
		public void applyReply(iPacket pkt) {
			// Packet is set first so properties such as SenderVID read the reply during the
			// callbacks. A transport result code takes precedence: Delivery goes to delivery,
			// anything else to fail. A frameless non-confirmation is trashed. A URB result other
			// than Ok goes to fail, and only then does the data reach reply. The session stays
			// open afterwards.
			Packet = pkt;
			ReplyBackpath = PacketStuff.TRN(pkt).BPath;
			if(PacketStuff.TRN(pkt).tryGetResultCode(out eTransportResultCode _code)) {
				if(_code == eTransportResultCode.Delivery) {
					Client.delivery(this);
				} else {
					Client.fail(this, new ResultCode(_code));
				}
				return;
			}
			if(PacketStuff.URB(pkt).Empty) {
				Packet = null;
				host.trashPacket(pkt, this, "Пакет без поля URB и не confirmation-типа");
				return;
			}
			if(PacketStuff.URB(pkt).tryGetResultCode(out eURBResultCode urb_res) && urb_res != eURBResultCode.Ok) {
				Client.fail(this, new ResultCode(urb_res));
				return;
			}
			Client.reply(this, PacketStuff.URB(pkt).Data);
		}

		public iPacket RequestPacket { get; set; }
		public NetPath ReplyBackpath { get; private set; }
		public iNetAddress Receiver { get; private set; }
		public int Timer { get; set; }
		public iClient Client { get; set; }
		public bool Alive { get; private set; }
		public iPacket Packet { get; set; }

		public UInt16 SenderVID {
			get {
				// Returns 0 until a reply with a URB frame has been applied.
				return (Packet == null || PacketStuff.URB(Packet).Empty) ? (UInt16)0 : PacketStuff.URB(Packet).DeviceID;
			}
		}

		public void close() {
			// The Alive guard makes closeReply run once per init, even if close is called again.
			if(Alive) {
				Alive = false;
				host.closeReply(this);
			}
		}

		/// <summary>
		/// These read the applied reply, so they need Packet to be set.
		/// </summary>
		public byte InterfaceID { get { return PacketStuff.URB(Packet).InterfaceID; } }
		public byte ElementID { get { return PacketStuff.URB(Packet).ElementID; } }
		public eURBCommand Command { get { return PacketStuff.URB(Packet).Cmd; } }

		public override string ToString() {
			return "ClientSession " + (!Alive ? "closed" : ("active:" + this.Timer.ToString() +
				((RequestPacket == null) ? string.Empty : (" PID:" + PacketStuff.getPID(RequestPacket).ToString()))));
		}
	}
}

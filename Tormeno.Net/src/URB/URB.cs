/*
 * Declares the request/reply contracts of the URB point. A slot, given by interface id, element id
 * and command, addresses a server installed on the point. request sends data, serialized either by
 * a pickler or by a stream writer, to an address and returns a client session. That session's
 * iClient gets reply, delivery, fail or timeout callbacks. Server sessions start from the request
 * packet, a timeout and a completer, and answer with a result code, streamed data or a pickler.
 */
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Tormeno.Net.Libs;
using Tormeno.Net.Pkt;
using Tormeno.UDDB;
using System;
using System.Threading;

namespace Tormeno.Net.URB
{
	public interface iClient
	{
		void reply(iClientSession ses, SerialStream data);
		void delivery(iClientSession ses);
		void fail(iClientSession ses, ResultCode rc);
		int timeout(iClientSession ses);
	}
	public interface iClientSession : iSession
	{
		iNetAddress Receiver { get; }
		NetPath ReplyBackpath { get; }
		int Timer { get; set; }
		iClient Client { get; set; }
	}
	public interface iServer
	{
		AccessLevel AccessLevel { get; }
		void request(iServerSession ses);
		iCustomUrbDataHandler CustomDataHandler { get; set; }
	}
	public interface iServerSession : iSession
	{
		void init(iPacket request, int timeout, iServerSessionCompleter completer);
		MailAddress Sender{get;}
		iPacket ReplyPacket{get;set;}
		bool reply(eURBResultCode code);
		bool reply(Action<SerialStream> streamer);
		bool reply(iPickler saver);
		int Timer { get; set; }
	}
	public interface iServerSessionCompleter
	{
		void completeRequestSession(iServerSession req);
	}
	public interface iSession : iSlot
	{
		iPacket Packet { get; set; }
		ushort SenderVID { get;}
		bool Alive { get; }
		void close();
	}
	public interface iSlot
	{
		byte InterfaceID { get; }
		byte ElementID { get; }
		eURBCommand Command { get; }
	}
	public interface iURBPoint
	{
		event Action<iPacket> MulticastListener;
		iTimeoutCalculator ReplyTimeoutPredictor { get; set; }

		bool installServer(iSlot sock, iServer server);
		bool uninstallServer(iSlot sock, iServer server);

		/// <summary>
		/// timeout defaults to 5000, and the optional post-processor is handed the request packet.
		/// </summary>
		iClientSession request(iUser sender, iNetAddress addr, int vid, iSlot sock, iPickler saver, iClient reply_receiver, int timeout = 5000, Action<iPacket> request_packet_post_processor = null);
		iClientSession request(iUser sender, iNetAddress addr, int vid, iSlot sock, Action<SerialStream> streamer, iClient reply_receiver, int timeout = 5000, Action<iPacket> request_packet_post_processor = null);
	}
}

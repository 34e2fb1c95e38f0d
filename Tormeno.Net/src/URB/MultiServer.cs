/*
 * Sends an Event request to several installed servers and folds their synchronous answers into one
 * reply. URBPoint keeps one instance per Event slot. request gives each server a clone of the
 * packet through a single shared ServerSession whose completer is this object. Each answer is
 * therefore tallied in completeRequestSession before the next server runs. The combined result is
 * then written to the caller's session.
 */
using Tormeno.Net.Pkt;
using Tormeno.Net.Gears;
using Tormeno.Net.Log;
using System.Collections.Generic;
using Tormeno.Net.FrontEnd;
using Tormeno.UDDB;

namespace Tormeno.Net.URB {
	//======================================================================================
	//		MultiServer
	//======================================================================================
	public class MultiServer : iServer, iServerSessionCompleter {
		public MultiServer(URBPoint host) {
			this.host = host;
			session = new ServerSession();
			// voteOk gets an accept for each Ok and a reject for each error other than
			// ItemNotImplemented. voteImpl accepts Ok and rejects ItemNotImplemented.
			voteOk = new StrictVote();
			voteImpl = new StrictVote();
		}
		private List<iServer> servers = new List<iServer>();

		private URBPoint host;
		private ServerSession session;
		private StrictVote voteOk;
		private StrictVote voteImpl;
		private eURBResultCode lastError;


		public void install(iServer s) {
			servers.Add(s);
		}
		public void uninstall(iServer s) {
			servers.Remove(s);
		}

		public IEnumerable<iServer> AllServers {
			get { return servers; }
		}
		public int ServersCount {
			get {
				return servers.Count;
			}
		}

		public iCustomUrbDataHandler CustomDataHandler { get; set; }
		/// <summary>
		/// Taken from the first installed server. With an empty list the index throws.
		/// </summary>
		public AccessLevel AccessLevel {
			get {
				return servers[0].AccessLevel;
			}
		}

		//-------------------------------------------------------------
		//	request - синхронная обработка запроса
		//-------------------------------------------------------------
		public void request(iServerSession ses) {
			// The votes and lastError are shared fields, so they are reset for each request.
			voteOk.clear();
			voteImpl.clear();
			lastError = eURBResultCode.UnknownUrbError;
			foreach(var i in servers) {
				var pkt = ses.Packet.clone();
				// A server that leaves the session alive has answered asynchronously, which is
				// refused with an exception.
				session.init(pkt, 1, this);
				i.request(session);
				if(session.Alive) {
					throw new System.Exception("Асинхронные ответы запрещены");
				}
			}
			// lastError is used unless voteOk is accepted. In that case the result is Ok when at
			// least one server accepted in voteImpl, else ItemNotImplemented.
			eURBResultCode res = lastError;
			if(voteOk.Accepted) {
				res = (voteImpl.AcceptCount > 0) ?
eURBResultCode.Ok : eURBResultCode.ItemNotImplemented;
			}
			ses.ReplyPacket = PacketStuff.createReply(ses.Packet, res);
			ses.close();
		}
		/// <summary>
		/// A null reply packet counts toward neither vote. A reply without a URB result code is
		/// rejected and throws. Packet and ReplyPacket are cleared so the shared session holds
		/// nothing between servers.
		/// </summary>
		public void completeRequestSession(iServerSession req) {
			var rpkt = req.ReplyPacket;
			if(rpkt != null) {
				if(PacketStuff.URB(rpkt).tryGetResultCode(out eURBResultCode code)) {
					if(code == eURBResultCode.Ok) {
						voteOk.Accept();
						voteImpl.Accept();
					} else if(code == eURBResultCode.ItemNotImplemented) {
						voteImpl.Reject();
					} else {
						voteOk.Reject();
						lastError = code;
					}
				} else {
					voteOk.Reject();
					lastError = eURBResultCode.UnknownUrbError;
					throw new System.Exception("Обнаружен нестандартный ответ на Event");
				}

			}
			req.ReplyPacket = null;
			req.Packet = null;
		}

		public override string ToString() {
			return "MultiServer";
		}
	}
}

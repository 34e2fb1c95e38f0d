/*
 * Request and reply endpoint over the Input link. tick drains Input. Transit packets and unmatched
 * replies are queued for recv, replies go to the first matching pending ClientSession, and
 * requests go to the server installed under the slot's hash key through pooled ServerSessions.
 * Outgoing requests are built by the public request overloads and wait in rep_list with a timer;
 * tick counts the timer down and asks the client whether to extend it. Sessions return to their
 * pools through completeRequestSession and closeReply.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Threading;
using Tormeno.Net.Gears;
using Tormeno.Net.Log;
using Tormeno.Net.Pipeline;
using Tormeno.Net.Pkt;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net.URB {
	//======================================================================================
	//		URBPoint
	//======================================================================================
	public class URBPoint : iURBPoint, iChain, iSyncObject, iServerSessionCompleter, iLogger {
		//--------------------------------------------------------------------------------------
		//	конструктор
		//--------------------------------------------------------------------------------------
		public URBPoint(iLogNode logParent = null) {
			this.log = new LogNode(logParent, this.ToString());
			// Pools are made with sizes 256 and 512; tick catches OverflowException from alloc and
			// answers the request with an error.
			req_pool = new Pool<iServerSession>(256, () => new ServerSession());
			servers = new Dictionary<int, iServer>();
			transition_que = new Queue<iPacket>();
			async_request_list = new List<iServerSession>();

			//	Инициализация списка ответов 
			rep_pool = new Pool<ClientSession>(512, () => new ClientSession(this));
			rep_list = new List<ClientSession>();
		}
		public event Action<iPacket> MulticastListener;

		public iTimeoutCalculator ReplyTimeoutPredictor { get; set; }

		public void trashPacket(iPacket pkt, object trasher, string msg) {
			log.write(null, eLogType.Warn, msg + " - " +
				pkt.ToString() + " источник:" + trasher.ToString());
		}

		/// <summary>
		/// Runs for every finished server session, synchronous or not. Removal swaps in the last
		/// entry, so list order is not kept. Any reply is sent up before the session is cleared and
		/// pooled.
		/// </summary>
		public void completeRequestSession(iServerSession req) {
			int ind = async_request_list.IndexOf(req);
			if(ind >= 0) {
				async_request_list[ind] = async_request_list[async_request_list.Count - 1];
				async_request_list.RemoveAt(async_request_list.Count - 1);
			}
			var resp = req.ReplyPacket;
			if(resp != null) {
				sendUp(resp);
			}
			req.ReplyPacket = null;
			req.Packet = null;
			req_pool.free(req);
		}

		/// <summary>
		/// Returns whether the session was pending, but pools it either way.
		/// </summary>
		public bool closeReply(ClientSession rep) {
			bool res = removeReply(rep);
			rep.Packet = null;
			rep.RequestPacket = null;
			rep_pool.free(rep);
			return res;
		}

		//--------------------------------------------------------------------------------------
		//		серверы
		//--------------------------------------------------------------------------------------
		public bool installServer(iSlot sock, iServer server) {
			// Event slots share one MultiServer per key. For other slots a second install under
			// the same key makes Dictionary.Add throw, and this is rethrown with the slot's text.
			var id = getSocketID(sock);
			if(sock.Command == eURBCommand.Event) {
				iServer m;
				if(servers.TryGetValue(id, out m)) {
					(m as MultiServer).install(server);
				} else {
					var onew_ms = new MultiServer(this);
					onew_ms.install(server);
					// Добавляем сервер  обработки событий.
					servers.Add(id, onew_ms);
				}
			} else {
				try {
					servers.Add(id, server);
				} catch {
					throw new Exception("Попытка повторной инсталяции сервера в слот:" + sock.ToString());
				}
			}

			return true;
		}

		/// <summary>
		/// For Event slots the key is kept while other servers remain in its MultiServer. Otherwise
		/// the result is that of removing the key.
		/// </summary>
		public bool uninstallServer(iSlot sock, iServer server) {
			var id = getSocketID(sock);
			if(sock.Command == eURBCommand.Event) {
				iServer m;
				if(!servers.TryGetValue(id, out m)) {
					return false;
				}
				(m as MultiServer).uninstall(server);
				var mms = m as MultiServer;
				if(mms.ServersCount > 0) {
					return true;
				}
			}
			return servers.Remove(id);
		}

		//--------------------------------------------------------------------------------------
		//	request
		//--------------------------------------------------------------------------------------
		public iClientSession request(iUser sender, iNetAddress addr, int vid, iSlot sock, iPickler saver, iClient reply_receiver, int timeout = 0, Action<iPacket> request_packet_post_processor = null) {
			Packet pkt = new Packet();
			PacketStuff.generatePID(pkt);

			if(!addr.isResolved) {
				throw new UnresolvedAddressException(addr);
			}
			addr.save(PacketStuff.TRN(pkt));
			var urb = PacketStuff.URB(pkt);
			urb.Empty = false;
			urb.ReplyFlag = false;
			urb.ResultFlag = false;
			urb.Cmd = sock.Command;
			urb.ElementID = sock.ElementID;
			urb.InterfaceID = sock.InterfaceID;
			urb.DeviceID = (ushort)vid;
			urb.Level = sender.AccessLevel.Level;

			urb.Data.clear();
			saver.pickle(urb.Data);
			if(timeout <= 0) {
				timeout = ReplyTimeoutPredictor == null ? TimeoutCalculator.defaultCalculator(addr) : ReplyTimeoutPredictor.calcTimeout(addr);
			}
			return request(pkt, reply_receiver, timeout, request_packet_post_processor);
		}
		/// <summary>
		/// Same as the overload above, with the payload written by the streamer.
		/// </summary>
		public iClientSession request(iUser sender, iNetAddress addr, int vid, iSlot sock, Action<SerialStream> streamer, iClient reply_receiver, int timeout = 0, Action<iPacket> request_packet_post_processor = null) {
			Packet pkt = new Packet();
			PacketStuff.generatePID(pkt);

			if(!addr.isResolved) {
				throw new UnresolvedAddressException(addr);
			}
			addr.save(PacketStuff.TRN(pkt));
			var urb = PacketStuff.URB(pkt);
			urb.Empty = false;
			urb.ReplyFlag = false;
			urb.ResultFlag = false;
			urb.Cmd = sock.Command;
			urb.ElementID = sock.ElementID;
			urb.InterfaceID = sock.InterfaceID;
			urb.DeviceID = (ushort)vid;
			urb.Level = sender.AccessLevel.Level;

			urb.Data.clear();
			streamer(urb.Data);
			if(timeout <= 0) {
				timeout = ReplyTimeoutPredictor == null ? TimeoutCalculator.defaultCalculator(addr) : ReplyTimeoutPredictor.calcTimeout(addr);
			}
			return request(pkt, reply_receiver, timeout, request_packet_post_processor);
		}


		//--------------------------------------------------------------------------------------
		//	iLink
		//--------------------------------------------------------------------------------------
		public iLink Input { get; set; }

		/// <summary>
		/// Returns packets not consumed here, or null when none are queued.
		/// </summary>
		public iPacket recv() {
			return transition_que.Count != 0 ? transition_que.Dequeue() : null;
		}
		public bool send(iPacket pkt) {
			return Input.send(pkt);
		}

		//--------------------------------------------------------------------------------------
		//		tick
		//--------------------------------------------------------------------------------------
		public void tick(int dt) {
			// Reads until Input.recv returns null. Transit packets are checked before anything
			// else.
			for(iPacket pkt = Input.recv(); pkt != null; pkt = Input.recv()) {
				if(TransportStuff.isTransit(PacketStuff.TRN(pkt))) {
					transit(pkt);
					continue;
				}
				var urb = PacketStuff.URB(pkt);
				// A frameless packet or a URB reply goes to the first session that claims it, and
				// otherwise passes on.
				if(urb.Empty || urb.ReplyFlag) {
					bool isreply = false;
					for(int a = 0; a < rep_list.Count; a++) {
						ClientSession cr = rep_list[a];
						if(cr.isReply(pkt)) {
							isreply = true;
							cr.applyReply(pkt);
							break;
						}
					}
					if(!isreply) {
						transit(pkt);
					}
				} else {
					// The multicast listener only observes the request, which is still dispatched
					// below.
					if(MulticastListener != null && TransportStuff.isMulticast(PacketStuff.TRN(pkt))) {
						MulticastListener(pkt);
					}
					iServer svr;
					if(!servers.TryGetValue(getSocketID(urb), out svr)) {
						transit(pkt);
					} else if(urb.Level < svr.AccessLevel.Level) {
						var err_pkt = PacketStuff.createReply(pkt, eURBResultCode.AccessDenied);
						sendUp(err_pkt);
					} else {
						iServerSession req;
						try {
							req = req_pool.alloc();
						} catch(OverflowException) {
							sendUp(PacketStuff.createReply(pkt, eURBResultCode.UnknownUrbError));
							log.write(null, eLogType.Error, "Исчерпан ресурс RequestSession");
							continue;
						}
						// The 1000 here limits asynchronous answers: ServerSession.reply refuses
						// once Timer is negative, and only this method's timer loop lowers it.
						req.init(pkt, 1000, this);
						svr.request(req);
						// A session still alive after svr.request is being answered asynchronously
						// and is tracked until completeRequestSession removes it.
						if(req.Alive) {
							async_request_list.Add(req);
						}
					}
				}
			}
			// Timers move only on a positive dt.
			if(dt > 0) {
				//---------- Устаревание ответов ------------
				for(int i = 0; i < rep_list.Count; i++) {
					ClientSession sess = rep_list[i];
					sess.Timer -= dt;
					if(sess.Timer <= 0) {
						// A positive value from the client renews the wait. Otherwise close runs
						// closeReply, whose swap-removal moves the last session into slot i.
						// Stepping i back rechecks that session: with [A,B,C] and A expiring, C
						// moves to index 0 and is checked next.
						int newTimeout = sess.Client.timeout(sess);
						if(newTimeout > 0) {
							sess.Timer = newTimeout;
						} else {
							sess.close();
							--i;
						}
					}
				}
				//-------------- Контроль асинхронных запросов -----------------
				for(var a = 0; a < async_request_list.Count; a++) {
					var areq = async_request_list[a];
					// The timer stops at -5000, so the leak is logged once. Starting from 1000
					// with dt 100, this happens on the 60th tick.
					if(areq.Timer > -5000) {
						areq.Timer -= dt;
						if(areq.Timer <= -5000) {
							var msg = "Зафиксированна утечка RequestSession.";
							if(areq.Packet != null) {
								msg += " Request:" + areq.Packet.ToString();
							}
							log.write(null, eLogType.Error, msg);
						}
					}
				}
			}
		}

		//--------------------------------------------------------------------------------------
		//		вывод пакетов
		//--------------------------------------------------------------------------------------
		private bool sendUp(iPacket pkt) {
			// A refused packet is only logged, and the caller gets false.
			var res = Input.send(pkt);
			if(!res) {
				log.write(null, eLogType.Error, "Переполнение исходящей очереди запросов.");
			}
			return res;
		}

		//--------------------------------------------------------------------------------------
		//	request
		//--------------------------------------------------------------------------------------
		private iClientSession request(iPacket pkt, iClient reply_receiver, int timeout, Action<iPacket> request_packet_post_processor = null) {
			// The post-processor runs before the session is armed and the packet sent, so its
			// changes go out. The session is listed even if sendUp fails.
			ClientSession ses = rep_pool.alloc();

			//----- Если предусмотрен, вызываем метод постобработки пакета -----
			if(request_packet_post_processor != null) {
				request_packet_post_processor(pkt);
			}
			ses.init(pkt, reply_receiver, timeout);
			//----- Отправляем пакет -----
			sendUp(pkt);
			//----- Добавляем ожидание ответа -----
			rep_list.Add(ses);
			return ses;
		}
		private void transit(iPacket pkt) {
			transition_que.Enqueue(pkt);
		}
		//--------------------------------------------------------------------------------------
		//		getSocketID
		//--------------------------------------------------------------------------------------
		private int getSocketID(iSlot s) {
			return SlotHash.getHash(s);
		}
		private int getSocketID(OuroborosFrame urb) {
			return SlotHash.getHash(urb);
		}

		//--------------------------------------------------------------------------------------
		//		removeReply
		//--------------------------------------------------------------------------------------
		private bool removeReply(ClientSession rep) {
			return removeReply(rep_list.IndexOf(rep));
		}
		/// <summary>
		/// Swap-removal: the last entry fills the hole, so order is not kept.
		/// </summary>
		private bool removeReply(int index) {
			if(index < 0) {
				return false;
			}
			rep_list[index] = rep_list[rep_list.Count - 1];
			rep_list.RemoveAt(rep_list.Count - 1);
			return true;
		}
		//--------------------------------------------------------------------------------------
		//		закрытые поля
		//--------------------------------------------------------------------------------------
		private readonly Dictionary<int, iServer> servers;
		private readonly LogNode log;
		private readonly Pool<iServerSession> req_pool;
		private readonly Queue<iPacket> transition_que;
		private readonly List<iServerSession> async_request_list;
		private readonly Pool<ClientSession> rep_pool;
		private readonly List<ClientSession> rep_list;

		public iLogNode Logger { get { return log; } }
		public override string ToString() {
			return "URBProc";
		}
	}
}

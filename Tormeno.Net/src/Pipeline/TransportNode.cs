/*
 * Routes packets between up to 16 numbered directions, each a pipeline kept in a fixed array slot.
 * tick_rx polls each direction and tags a received packet with its slot index. The packet then
 * goes to RecvPacketListener and to route. route sends mail along its forward path, sends replies
 * back along the recorded backward path, and fans broadcasts and echoes out by bitmask through
 * multisend. Every failed send produces a confirmation through confirm, which is routed again by
 * the same node. Pipeline state changes and EchoManager changes are passed on as node events.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Log;
using Tormeno.Net.Pkt;
using Tormeno.Net.Proto;
using System;
using System.Diagnostics.Contracts;

namespace Tormeno.Net.Pipeline {
	//======================================================================================
	//		TransportNode
	//======================================================================================
	public class TransportNode : iTransportNode {
		/// <summary>
		/// Direction masks are ints with bit n standing for slot n, so the 16 slots use bits 0 to
		/// 15.
		/// </summary>
		public const int MaxDirectionCount = 16;

		//--------------------------------------------------------------------------------------
		//		конструктор
		//--------------------------------------------------------------------------------------
		public TransportNode(iLogNode parentLog) {
			Logger = new LogNode(parentLog, "Node");
			Echos = new EchoManager();
			// Passes each EchoManager change on to node subscribers as NodeEchosUpdated, with the
			// affected direction id.
			Echos.OnChanged += (_, dir_id) => {
				if(onNodeEvent != null) {
					onNodeEvent(eNodeEvent.NodeEchosUpdated, dir_id);
				}
			};
			// The slot index is the direction id, and an empty slot is null.
			dirs = new Pipeline[MaxDirectionCount];
			dirs_count = 0;
		}

		public iLogNode Logger { get; private set; }

		public event NodeEvent onNodeEvent;
		public event Action<iPacket> RecvPacketListener;

		/// <summary>
		/// Returns null for an empty slot. An id outside 0..15 throws from the array index.
		/// </summary>
		public iSocket getSocket(int id) {
			if(dirs[id] == null) {
				return null;
			}
			return dirs[id].Socket;
		}

		//--------------------------------------------------------------------------------------
		//		направления
		//--------------------------------------------------------------------------------------
		private void onDirectionStateChanged(int id, eState eid, int arg) {
			// The whole switch sits inside the subscriber check, so the echo entry of an unplugged
			// direction is reset only when a handler is attached. A state outside the three
			// handled ones throws.
			if(onNodeEvent != null) {
				switch(eid) {
					case eState.Unpluged:
						Echos[id] = 0;
						onNodeEvent(eNodeEvent.DirectionUnpluged, id);
						break;

					case eState.Offline:
						onNodeEvent(eNodeEvent.DirectionOffline, id);
						break;

					case eState.Online:
						onNodeEvent(eNodeEvent.DirectionOnline, id);
						break;

					default:
						throw new ArgumentOutOfRangeException(nameof(eid));
				}
			}
		}
		/// <summary>
		/// Calls die on every present pipeline and empties all 16 slots.
		/// </summary>
		public void die() {
			for(int a = 0; a < dirs.Length; a++) {
				if(dirs[a] != null) {
					dirs[a].die();
				}
				dirs[a] = null;
			}
		}
		/// <summary>
		/// With a negative desire_id the lowest free slot is taken; for example, with slots 0 and 1
		/// in use the result is 2. Returns -1 if no slot is free or the requested slot is taken.
		/// Node and ID are set on the item before it is stored, and the node then subscribes to its
		/// state changes.
		/// </summary>
		public int addDirection(iPipeline item, int desire_id = -1) {
			if(desire_id < 0) {
				desire_id = findFirstFreeDirectionID(0);
				if(desire_id < 0) {
					return -1;
				}
			}
			if(dirs[desire_id] != null) {
				return -1;
			}
			Pipeline p = item as Pipeline;
			item.Node = this;
			item.ID = desire_id;
			dirs[desire_id] = p;
			++dirs_count;

			p.onStateChanged += onDirectionStateChanged;
			return desire_id;
		}
		/// <summary>
		/// Builds a pipeline with a single ChannelLayer of the given capacity and places it like
		/// any other direction.
		/// </summary>
		public int addDirection(int desire_id = -1, int capacity = 50) {
			Pipeline p = new Pipeline();
			p.factory(new iLayer[] { new ChannelLayer(capacity) });
			return addDirection(p, desire_id);
		}
		/// <summary>
		/// Clears the slot and the pipeline's Node and lowers the count. Returns the removed
		/// pipeline, or null if the slot was empty.
		/// </summary>
		public iPipeline removeDirection(int item_id) {
			iPipeline d = dirs[item_id];
			if(d != null) {
				dirs[item_id] = null;
				d.Node = null;
				--dirs_count;
			}
			return d;
		}
		public iPipeline getDirection(int direction_id) {
			return dirs[direction_id];
		}
		public int DirectionCount => dirs_count;
		public EchoManager Echos { get; private set; }

		/// <summary>
		/// Turns the send result of a packet into a confirmation. On Ok, a reply-free packet is
		/// confirmed with ReplyFreeDelivery only at hop 1 and otherwise gets nothing. An Ok through
		/// a Bus-mode direction is not confirmed. Any other case is converted and confirmed.
		/// </summary>
		public void bubbling(iPipeline src, object sender, iPacket data, eSendResult code) {
			if(code == eSendResult.Ok) {
				if(PacketStuff.TRN(data).ReplyFree) {
					if(PacketStuff.TRN(data).Hops == 1) {
						confirm(data, eTransportResultCode.ReplyFreeDelivery);
					}
					return;
				}
				if(src.Mode == eMode.Bus) {
					return;
				}
			}
			confirm(data, code.convertToTransportResultCode());
		}

		//--------------------------------------------------------------------------------------
		//		обработчик пакетов
		//--------------------------------------------------------------------------------------
		private void route(iPacket pkt) {
			var trn = PacketStuff.TRN(pkt);
			if(trn.Empty) {
				// A packet without a transport header is given a mail header with path "0" before
				// routing.
				TransportStuff.createMail(trn, new NetPath("0"));
			}
			// With no SourceDirection tag, the source is taken as direction 0.
			int src_dir_id = (pkt.Tags.contains(ePacketTags.SourceDirection) ? pkt.Tags[ePacketTags.SourceDirection] : 0);
			// Going backward, Hops is the number of hops left to retrace, and BPath[Hops - 1]
			// names the next direction. For example, with BPath [3,5] and Hops 2, the packet goes
			// to direction 5 and Hops becomes 1. Hops is lowered only when the send succeeds.
			if(trn.Direction == eTransportDirection.Backward) {
				// Reply-free replies are dropped once they are more than one hop away.
				if(trn.ReplyFree && trn.Hops > 1) {
					return;
				}
				if(trn.Hops == 0) {
					send(0, pkt);
					return;
				}
				// A backward path shorter than the hop count cannot be retraced, so the packet is
				// dropped without a confirmation.
				if(trn.BPath.Length < trn.Hops) {
					return;
				}
				int dir_id = trn.BPath[trn.Hops - 1];
				if(send(dir_id, pkt)) {
					--trn.Hops;
				}
			} else {
				// Going forward, the hop is counted and the arrival direction is appended, so a
				// reply can walk the same way back.
				++trn.Hops;
				trn.BPath.push_back(src_dir_id);
				switch(trn.Cmd) {
						case eTransportCommand.Broadcast:
						int dm = 0;
						// A non-global broadcast that has already travelled more than one hop is
						// handed only to direction 0 and not spread further.
						if(!trn.BroadcastTarget.HasFlag(eBroadcastTarget.Global) && trn.Hops > 1) {
							send(0, pkt);
							return;
						}
						if(trn.BroadcastTarget.HasFlag(eBroadcastTarget.Node)) {
							dm |= getDirectionModeMap(eMode.Bus);
						}
						if(trn.BroadcastTarget.HasFlag(eBroadcastTarget.Point)) {
							dm |= getDirectionModeMap(eMode.Line);
						}
						if(trn.BroadcastTarget.HasFlag(eBroadcastTarget.Dumb)) {
							dm |= getDirectionModeMap(eMode.Dumb);
						}
						// The arrival direction's bit is cleared so the packet is not sent back.
						// For example, with bus directions 1 and 4 and arrival on 4, the mask goes
						// from 0b10010 to 0b00010.
						dm &= ~(1 << src_dir_id);
						multisend(dm, pkt);
						break;

					case eTransportCommand.Confirmation:
					case eTransportCommand.Mail:
						// Hops - 1 indexes FPath. With FPath [2,7], Hops 1 sends to direction 2,
						// Hops 3 equals length + 1 and goes to direction 0, and Hops 4 is answered
						// with PacketError.
						if(trn.Hops - 1 == trn.FPath.Length) {
							send(0, pkt);
						} else if(trn.Hops - 1 > trn.FPath.Length) {
							confirm(pkt, eTransportResultCode.PacketError);
						} else {
							int dir_id = trn.FPath[trn.Hops - 1];
							send(dir_id, pkt);
						}
						break;

					case eTransportCommand.Echo:
						// Echo targets come from the echo id's direction mask, minus the arrival
						// direction.
						int dm2 = Echos.getDirectionMapForEchoId(trn.EchoID);
						dm2 &= ~(1 << src_dir_id);
						multisend(dm2, pkt);
						break;

					default:
						confirm(pkt, eTransportResultCode.PacketError);
						break;
				}
			}
		}
		/// <summary>
		/// Returns true only if the pipeline accepted the packet. An empty slot is confirmed as
		/// UnknownDirection and a refused packet as OverflowDirection.
		/// </summary>
		private bool send(int direction_id, iPacket pkt) {
			var d = dirs[direction_id];
			if(d == null) {
				confirm(pkt, eTransportResultCode.UnknownDirection);
				return false;
			}
			if(!d.send(pkt)) {
				confirm(pkt, eTransportResultCode.OverflowDirection);
				return false;
			}
			return true;
		}
		/// <summary>
		/// Bit n of the mask selects slot n, and each target gets its own clone tagged
		/// SkipConfirmation. The original is then confirmed once: Delivery if all targets took it,
		/// else OverflowDirection, even when the failure was an empty slot. An empty mask still
		/// yields Delivery.
		/// </summary>
		private bool multisend(int direction_map, iPacket pkt) {
			bool res = true;
			int id = 0;
			for(; direction_map != 0; direction_map >>= 1) {
				if((direction_map & 1) != 0) {
					var d = dirs[id];
					if(d == null) {
						res = false;
					} else {
						var npkt = pkt.clone();
						npkt.Tags.add(ePacketTags.SkipConfirmation);
						if(!d.send(npkt)) {
							res = false;
						}
					}
				}
				++id;
			}
			confirm(pkt, res ? eTransportResultCode.Delivery : eTransportResultCode.OverflowDirection);
			return res;
		}

		/// <summary>
		/// The confirmation is routed by this node like any received packet. When
		/// createConfirmation returns null, nothing is sent and false is returned.
		/// </summary>
		private bool confirm(iPacket pkt, eTransportResultCode code) {
			var reply = PacketStuff.createConfirmation(pkt, code);
			if(reply == null) {
				return false;
			}
			route(reply);
			return true;
		}
		/// <summary>
		/// Sets bit a when the direction's Mode contains every bit of mode.
		/// </summary>
		private int getDirectionModeMap(eMode mode) {
			int dm = 0;
			for(int a = 0; a < MaxDirectionCount; a++) {
				if(dirs[a] != null && (dirs[a].Mode & mode) == mode) {
					dm |= (1 << a);
				}
			}
			return dm;
		}
		/// <summary>
		/// Returns the lowest empty slot at or after start_id, or -1.
		/// </summary>
		private int findFirstFreeDirectionID(int start_id) {
			for(int a = start_id; a < MaxDirectionCount; a++) {
				if(dirs[a] == null) {
					return a;
				}
			}
			return -1;
		}

		public void tick(int dt) {
			for(int a = 0; a < MaxDirectionCount; a++) {
				if(dirs[a] != null) {
					dirs[a].tick(dt);
				}
			}
		}
		/// <summary>
		/// Takes at most one packet per direction per call. The source tag is added first so the
		/// listener and route both see it.
		/// </summary>
		public void tick_rx() {
			for(int a = 0; a < MaxDirectionCount; a++) {
				if(dirs[a] != null) {
					dirs[a].tick_rx();
					var p = dirs[a].recv();
					if(p != null) {
						p.Tags.add(ePacketTags.SourceDirection, a);
						if(RecvPacketListener != null) {
							RecvPacketListener.Invoke(p);
						}
						route(p);
					}
				}
			}
		}
		public void tick_tx() {
			for(int a = 0; a < MaxDirectionCount; a++) {
				if(dirs[a] != null) {
					dirs[a].tick_tx();
				}
			}
		}

		public override string ToString() {
			return "TransportNode";
		}

		/// <summary>
		/// Indexed by direction id. Holds null for an empty slot.
		/// </summary>
		private Pipeline[] dirs;
		private int dirs_count;
	}
}

/*
 * A transport-layer frame header with a compact binary encoding. Two bytes come first: a flag byte
 * with a 4-bit hop count, then a byte whose high nibble is the command and whose low nibble
 * depends on that command. An optional forward path and a mandatory backward path follow. Empty
 * marks a frame holding no header: copying, querying and rendering all check it first. The query
 * methods decide confirmation needs and classify Confirmation results from the decoded fields.
 */
using Tormeno.Net.Libs;
using Tormeno.UDDB.Libs;

namespace Tormeno.Net.Pkt {
	public class TransportFrame : iFrame {
		public bool HiPriority { get; set; }
		public bool ConfirmationReqFlag { get; set; }
		public bool ReplyFree { get; set; }
		public eTransportDirection Direction { get; set; }
		public eTransportCommand Cmd { get; set; }
		public sbyte Hops { get; set; }
		public NetPath BPath { get; set; }
		public NetPath FPath { get; set; }
		public eTransportResultCode ResultCode { get; set; }
		public eBroadcastTarget BroadcastTarget { get; set; }
		public byte EchoID { get; set; }

		public TransportFrame () {
			this.Empty = true;
		}

		/// <summary>
		/// An empty source copies only the Empty flag. For a non-empty source, new NetPath objects
		/// are built from its paths instead of sharing the source's path references.
		/// </summary>
		public TransportFrame (TransportFrame src) {
			this.Empty = src.Empty;
			if(this.Empty) return;
			this.HiPriority = src.HiPriority;
			this.ConfirmationReqFlag = src.ConfirmationReqFlag;
			this.ReplyFree = src.ReplyFree;
			this.Direction = src.Direction;
			this.Cmd = src.Cmd;
			this.Hops = src.Hops;
			this.BPath = src.BPath == null ? null : new NetPath(src.BPath);
			this.FPath = src.FPath == null ? null : new NetPath(src.FPath);
			this.ResultCode = src.ResultCode;
			this.BroadcastTarget = src.BroadcastTarget;
			this.EchoID = src.EchoID;
		}

		/// <summary>
		/// Decides from command, direction and flags whether this frame calls for a confirmation.
		/// error says whether delivery failed.
		/// </summary>
		public bool isConfirmationRequired (bool error) {
			if(this.Empty) return false;
			// Backward frames and reply-free frames return false before the command is examined.
			if(this.Direction == eTransportDirection.Backward) return false;
			if(this.ReplyFree) return false;
			switch(this.Cmd) {
				case eTransportCommand.Confirmation:
					//Всегда передается ответственному абоненту, даже если не был запрошен.
					//После передачи стека возвратного пути конечному адресату, флаг ConfirmationReqFlag
					//будет сброшен, а фрейм передан выше, к приложению.
					return false;
				case eTransportCommand.Broadcast:
					// A failed broadcast asks for no confirmation. A successful forward broadcast
					// asks for one only when ConfirmationReqFlag is set.
					if(error) return false;
					if(Direction == eTransportDirection.Forward && ConfirmationReqFlag) return true;
					break;
				case eTransportCommand.Mail:
					// A forward Mail with ConfirmationReqFlag set always needs confirming. Without
					// the flag, the result equals error, so only failed deliveries are confirmed.
					if(Direction == eTransportDirection.Forward && ConfirmationReqFlag) return true;
					if(Direction == eTransportDirection.Backward && !ConfirmationReqFlag) return false;   //Фрейм "частичное подтверждение", сформированный по ошибке передачи.
					return error;
				case eTransportCommand.Echo:
					// A forward Echo asks for confirmation only when delivery succeeded and the
					// flag is set.
					if(!error && Direction == eTransportDirection.Forward && ConfirmationReqFlag) return true;
					if(error && Direction == eTransportDirection.Backward && ConfirmationReqFlag) return true;   //Доставка фрейма туда не удалась. Протокол вернул фрейм с ошибкой. Фрейм всегда и сразу считается доставленным.
					break;
				default: break;
			}
			return false;
		}

		public bool tryGetResultCode (out eTransportResultCode code) {
			// When the frame is empty or not a Confirmation, code is set to Delivery and false is
			// returned, so the out value means nothing then.
			code = eTransportResultCode.Delivery;
			if(Empty || Cmd != eTransportCommand.Confirmation) return false;
			code = ResultCode;
			return true;
		}

		public bool isDelivery () {
			if(Empty || Cmd != eTransportCommand.Confirmation) return false;
			return ResultCode == eTransportResultCode.Delivery;
		}

		public bool isReplyFreeDelivery () {
			if(Empty || Cmd != eTransportCommand.Confirmation) return false;
			return ResultCode == eTransportResultCode.ReplyFreeDelivery;
		}

		public bool isP2P () {
			if(Empty) return false;
			// Mail and Confirmation travel along an explicit forward path. Broadcast and Echo do
			// not.
			return Cmd == eTransportCommand.Mail || Cmd == eTransportCommand.Confirmation;
		}

		public byte ID {
			get {
				return 21;
			}
		}

		public bool Empty {
			get; set;
		}

		public bool assemble (iPacket pkt) {
			return true;
		}
		public bool disassemble (iPacket pkt) {
			return true;
		}

		public void serialize (SerialStream dest) {
			// Flag byte layout: bit 7 set for Backward, bit 6 for HiPriority, bit 5 for
			// ConfirmationReqFlag, bit 4 for ReplyFree, and the low nibble holds Hops. Example:
			// Backward, HiPriority and Hops = 3 give 0xC3. A negative Hops such as -1 is written
			// as 15.
			int tmp = (Direction == eTransportDirection.Backward ? 0b10000000 : 0) 
				| (HiPriority ? 0b01000000 : 0) 
				| (ConfirmationReqFlag ? 0b00100000 : 0) 
				| (ReplyFree ? 0b00010000 : 0) 
				| (Hops & 0xF);
			dest.push_byte((byte)tmp);
			// The second byte holds Cmd in the high nibble. Its low nibble is ResultCode,
			// BroadcastTarget or EchoID, or zero for Mail.
			tmp = (byte)Cmd << 4;
			switch(Cmd) {
				case eTransportCommand.Confirmation:
					tmp |= (byte)ResultCode & 0xF;
					dest.push_byte((byte)tmp);
					FPath.serialize(dest);
					break;
				case eTransportCommand.Broadcast:
					tmp |= (byte)BroadcastTarget & 0xF;
					dest.push_byte((byte)tmp);
					break;
				case eTransportCommand.Mail:
					dest.push_byte((byte)tmp);
					FPath.serialize(dest);
					break;
				case eTransportCommand.Echo:
					// Only the low four bits of EchoID are written, so an EchoID of 0x1A is read
					// back as 0xA.
					tmp |= EchoID & 0xF;
					dest.push_byte((byte)tmp);
					break;
			}
			// BPath is written for every command and must not be null here.
			BPath.serialize(dest);
		}

		public void deserialize (SerialStream src) {
			// The frame is marked non-empty before decoding. If decoding throws, the frame is left
			// partly filled.
			this.Empty = false;
			byte tmp = src.pop_byte();
			Direction = (tmp & 0b10000000) == 0 ? eTransportDirection.Forward : eTransportDirection.Backward;
			HiPriority = (tmp & 0b01000000) != 0;
			ConfirmationReqFlag = (tmp & 0b00100000) != 0;
			ReplyFree = (tmp & 0b00010000) != 0;
			// Hops is read back as 0 to 15, so negative values do not survive a round trip.
			Hops = (sbyte)(tmp & 0xF);
			tmp = src.pop_byte();
			Cmd = (eTransportCommand)(tmp >> 4);
			switch(Cmd) {
				case eTransportCommand.Confirmation:
					ResultCode = (eTransportResultCode)(tmp & 0xF);
					// An existing NetPath is reused and decoded into. For Broadcast and Echo,
					// FPath is not touched and keeps whatever it held before.
					if(FPath == null) FPath = new NetPath();
					if(!FPath.deserialize(src)) throw new PacketException("TransportFrame.FPath.deserialization fail", null);
					break;
				case eTransportCommand.Broadcast:
					BroadcastTarget = (eBroadcastTarget)(tmp & 0xF);
					break;
				case eTransportCommand.Mail:
					if(FPath == null) FPath = new NetPath();
					if(!FPath.deserialize(src)) throw new PacketException("TransportFrame.FPath.deserialization fail", null);
					break;
				case eTransportCommand.Echo:
					EchoID = (byte)(tmp & 0xF);
					break;
				// Only the four known commands are accepted. Any other high nibble throws before
				// BPath is read.
				default: throw new PacketException("Неизвестная транспортная команда", null);
			}
			if(BPath == null) BPath = new NetPath();
			if(!BPath.deserialize(src)) throw new PacketException("TransportFrame.BPath.deserialization fail", null);
		}

		/// <summary>
		/// Форматированный список полей
		/// </summary>
		/// <param name="dest">Назначение</param>
		/// <param name="dev_lib">Библиотека устройств</param>
		/// <param name="options">Параметры</param>
		public void render (StringStream dest, Desc.iDeviceLibrary dev_lib, ePacketRenderOptions options) {
			// StrongFormat wraps the fields in "TRN:{...}". An empty frame then renders as just
			// "TRN:{}".
			if(options.HasFlag(ePacketRenderOptions.StrongFormat)) dest.push("TRN:{");
			if(!this.Empty) {
				dest.push(Direction == eTransportDirection.Forward?"FW,":"BW,");
				// The three flags are listed only with TransportFieldFull, so ToString, which
				// passes the short options, omits them.
				if(options.HasFlag(ePacketRenderOptions.TransportFieldFull)) {
					if(HiPriority) dest.push("HP,");
					if(ConfirmationReqFlag) dest.push("CR,");
					if(ReplyFree) dest.push("RF,");
				}
				dest.push("HOP:");
					dest.push(Hops);
				dest.push(",");
				dest.push(Cmd);
				dest.push(",");
				switch(Cmd) {
					case eTransportCommand.Confirmation:
						dest.push("RC:");
							dest.push(ResultCode.HumanFriendlyName());
						dest.push(",FP:");
							dest.push(FPath.ToString());
						break;
					case eTransportCommand.Broadcast:
						dest.push("Target:");
							dest.push(BroadcastTarget.render());
						break;
					case eTransportCommand.Mail:
						dest.push("FP:");
							dest.push(FPath.ToString());
						break;
					case eTransportCommand.Echo:
						dest.push("eid:");
							dest.push(EchoID.ToString("X"));
						break;
					default: dest.push("Неизвестная транспортная команда"); break;
				}
				dest.push(",BP:");
					dest.push(BPath.ToString());
			}
			if(options.HasFlag(ePacketRenderOptions.StrongFormat)) dest.push("}");
		}

		public override string ToString () {
			StringStream ret = new StringStream(1024);
			// dev_lib is not used by render, so null is passed.
			render(ret, null, ePacketRenderOptions.ChannelFieldShort | ePacketRenderOptions.TransportFieldShort | ePacketRenderOptions.OuroborosFieldShort | ePacketRenderOptions.StrongFormat);
			return ret.ToString();
		}
	}
}

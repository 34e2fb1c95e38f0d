/*
 * Extension methods that set up TransportFrame headers and derive replies from them. The create
 * methods reset a frame to a fresh forward header with zero hops, keeping any existing BPath
 * instance. reply and confirm build a backward frame from a forward request, and isTransit decides
 * from the hop count whether a frame still has to be passed on.
 */
using Tormeno.Net.Pkt;

namespace Tormeno.Net.Pkt {
	public static class TransportStuff {
		public static void createMail (this TransportFrame self, NetPath fw_path) {
			self.Empty = false;
			self.Direction = eTransportDirection.Forward;
			self.HiPriority = false;
			self.ConfirmationReqFlag = false;
			self.ReplyFree = false;
			self.Cmd = eTransportCommand.Mail;
			self.Hops = 0;
			// A new NetPath is built from fw_path, so the caller's path object is not stored in
			// the frame.
			self.FPath = new NetPath(fw_path);
			if(self.BPath == null) self.BPath = new NetPath();
		}

		public static void createEcho (this TransportFrame self, int echoId) {
			self.Empty = false;
			self.Direction = eTransportDirection.Forward;
			self.HiPriority = false;
			self.ConfirmationReqFlag = false;
			self.ReplyFree = false;
			self.Cmd = eTransportCommand.Echo;
			// echoId is cast to byte here, and serialization keeps only its low four bits.
			self.EchoID = (byte)echoId;
			self.Hops = 0;
			if(self.BPath == null) self.BPath = new NetPath();
		}

		public static void createBroadcast (this TransportFrame self, eBroadcastTarget target) {
			self.Empty = false;
			self.Direction = eTransportDirection.Forward;
			self.HiPriority = false;
			self.ConfirmationReqFlag = false;
			self.ReplyFree = false;
			self.Cmd = eTransportCommand.Broadcast;
			self.BroadcastTarget = target;
			self.Hops = 0;
			if(self.BPath == null) self.BPath = new NetPath();
		}

		/// <summary>
		/// Turns a forward request into a backward Confirmation that carries code. Returns true on
		/// success, false (and self left empty) when source is empty or already backward.
		/// </summary>
		public static bool confirm (this TransportFrame self, TransportFrame source, eTransportResultCode code) {
			if(!self.reply(source)) return false;
			self.Direction = eTransportDirection.Backward;
			self.Cmd = eTransportCommand.Confirmation;
			self.ResultCode = code;
			// ReplyFree is cleared so the confirmation is not skipped as reply-free.
			self.ReplyFree = false;
			return true;
		}

		public static bool tryConvertToReply (this TransportFrame self) {
			if(self.Empty) return false;
			if(self.Direction == eTransportDirection.Backward) return false;
			self.Direction = eTransportDirection.Backward;
			return true;
		}

		public static bool reply (this TransportFrame self, TransportFrame request) {
			// self is marked empty first, so a rejected request leaves it empty.
			self.Empty = true;
			if(request.Empty) return false;
			if(request.Direction == eTransportDirection.Backward) return false;
			self.Empty = false;
			self.Direction = eTransportDirection.Backward;
			self.HiPriority = request.HiPriority;
			// ConfirmationReqFlag is cleared because a reply does not itself ask for confirmation.
			self.ConfirmationReqFlag = false;
			self.ReplyFree = request.ReplyFree;
			self.Cmd = request.Cmd;
			self.Hops = request.Hops;
			self.ResultCode = request.ResultCode;
			self.BroadcastTarget = request.BroadcastTarget;
			self.EchoID = request.EchoID;
			// The path objects are assigned by reference, so request and reply share the same
			// FPath and BPath instances.
			self.FPath = request.FPath;
			self.BPath = request.BPath;
			return true;
		}

		public static bool isTransit (this TransportFrame self) {
			if(self.Empty) return false;
			// A backward frame is in transit until Hops reaches 0. A forward Mail or Confirmation
			// is in transit while Hops is below the FPath length. For example, with a path of
			// length 3, Hops 1 is transit and Hops 3 is not.
			if(self.Direction == eTransportDirection.Backward) return self.Hops != 0;
			return (self.Cmd == eTransportCommand.Confirmation || self.Cmd == eTransportCommand.Mail) && self.Hops < self.FPath.Length;
		}

		public static bool isMulticast (this TransportFrame self) {
			// Empty is not checked, so the result comes from whatever Cmd the frame holds.
			return self.Cmd == eTransportCommand.Echo || self.Cmd == eTransportCommand.Broadcast;
		}

		public static string render (this eBroadcastTarget t) {
			// Each set flag adds its letter after '!'. For example, Global|Point gives "!GP", and
			// no flags give "!".
			return '!' +
				(t.HasFlag(eBroadcastTarget.Global) ? "G" : string.Empty) +
				(t.HasFlag(eBroadcastTarget.Node) ? "N" : string.Empty) +
				(t.HasFlag(eBroadcastTarget.Point) ? "P" : string.Empty) +
				(t.HasFlag(eBroadcastTarget.Dumb) ? "D" : string.Empty);
		}
	}
}

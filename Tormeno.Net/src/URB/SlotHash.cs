/*
 * Packs a URB command, an interface id and an element id into one int key for looking up servers
 * by slot.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Pkt;

namespace Tormeno.Net.URB {
	public static class SlotHash {
		/// <summary>
		/// The command fills bits 16 and up, the low byte of the interface id bits 8 to 15, and the
		/// low byte of the element id bits 0 to 7. With interface 0x12 and element 0x34 the key is
		/// cmd * 65536 + 0x1234. Get is folded into Set so both find the same server. Ids above 255
		/// lose their high bits.
		/// </summary>
		public static int getHash(eURBCommand command, int interface_id, int element_id) {
			return (int)(command == eURBCommand.Get ? eURBCommand.Set : command) * (1 << 16)
			  + ((interface_id & 0x0000_00FF) << 8)
			  + (element_id & 0x0000_00FF);
		}
		public static int getHash(this iSlot s) {
			return getHash(s.Command, s.InterfaceID, s.ElementID);
		}
		public static int getHash(OuroborosFrame urb) {
			return getHash(urb.Cmd, urb.InterfaceID, urb.ElementID);
		}

		/// <summary>
		/// Methods, properties and events map to Call, Set and Event keys, with the parent ID as
		/// interface.
		/// </summary>
		public static int getHash(iMethod m) {
			return getHash(eURBCommand.Call, m.Parent.ID, m.ID);
		}

		public static int getHash(iProperty m) {
			return getHash(eURBCommand.Set, m.Parent.ID, m.ID);
		}

		public static int getHash(iEvent m) {
			return getHash(eURBCommand.Event, m.Parent.ID, m.ID);
		}
	}
}

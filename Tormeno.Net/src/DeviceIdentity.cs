/*
 * Reduces a DeviceCard to its serial, VID and CID and serialises those three fields in that order.
 * It also gives value equality and a matching hash, so instances can key hashed collections.
 */
namespace Tormeno.Net {
	using Net.Desc;
	using Net.Libs;
	using System;

	/// <summary>
	/// Цифровой идентификатор устройства 
	/// Берется из DeviceCard
	/// </summary>
	public class DeviceIdentity : iSerializable, IEquatable<DeviceIdentity> {
		public DeviceIdentity() {
		}

		public DeviceIdentity(DeviceCard dc) {
			this.SN = dc.SN;
			this.VID = dc.VID;
			this.CID = dc.CID;
		}

		public DeviceIdentity(uint sn, ushort vid, ushort cid) {
			this.SN = sn;
			this.VID = vid;
			this.CID = cid;
		}

		public uint SN { get; set; }

		public ushort VID { get; set; }

		public ushort CID { get; set; }

		public void save(SerialStream st) {
			st.push_uint(this.SN);
			st.push_ushort(this.VID);
			st.push_ushort(this.CID);
		}

		public void load(SerialStream st) {
			this.SN = st.pop_uint();
			this.VID = st.pop_ushort();
			this.CID = st.pop_ushort();
		}

		public override string ToString() {
			return string.Format("sn:{0} vid:{1} cid:{2}", this.SN, this.VID, this.CID);
		}

		public bool Equals(DeviceIdentity other) {
			if (other == null)
				return false;
			if (object.ReferenceEquals(this, other))
				return true;
			return this.SN == other.SN && this.VID == other.VID && this.CID == other.CID;
		}

		public override bool Equals(object obj) {
			if (obj == null)
				return false;
			if (object.ReferenceEquals(this, obj))
				return true;
			// The exact type must match, so a subclass instance never equals a base instance that
			// has the same fields.
			if (obj.GetType() != this.GetType())
				return false;
			return this.Equals((DeviceIdentity)obj);
		}

		public override int GetHashCode() {
			// Multiply-by-397 and XOR mixing. For example, SN=1, VID=2, CID=3 gives (397^2)=399,
			// 399*397=158403, and 158403^3=158400.
			return (((int)this.SN * 397) ^ this.VID.GetHashCode()) * 397 ^ this.CID.GetHashCode();
		}

		/// <summary>
		/// Matches only serial, VID and CID; DID and the versions on the card are ignored.
		/// </summary>
		public bool isSimilar(DeviceCard dc) {
			if (dc == null)
				return false;
			return this.SN == dc.SN && this.VID == dc.VID && this.CID == dc.CID;
		}
	}
}

/*
 * Holds a device's numeric card: three ids, a serial number and three versions. It is written to
 * and read from a SerialStream in one fixed field order, so save and load must change together.
 * copyFrom gives a copy its own Version objects.
 */
namespace Tormeno.Net {
	using Net.Desc;
	using Net.Libs;
	using UDDB;
	using System;
	using System.Text;
	using Instance = Tormeno.Net.Desc.Instance;

	public class DeviceCard : IEquatable<DeviceCard>, iSerializable {
		/// <summary>
		/// The fixed seed makes the random part of serial numbers repeat the same sequence on every
		/// run; only the time term differs between runs.
		/// </summary>
		private static Random rnd = new Random(7);

		public DeviceCard() {
			this.HV = new Tormeno.UDDB.Version(1);
			this.SV = new Tormeno.UDDB.Version(1);
			this.UV = new Tormeno.UDDB.Version(1);
		}

		public DeviceCard(DeviceCard o) {
			this.copyFrom(o);
		}

		public DeviceCard(int vid) {
			// DID and VID both take vid, cast to ushort, so larger values wrap; for example, 65537
			// becomes 1.
			this.DID = (ushort)vid;
			this.VID = (ushort)vid;
			this.CID = 0;
			DateTime date1 = new DateTime(2000, 1, 1, 0, 0, 0);
			// Ticks elapsed since 2000-01-01 are cut to their low 32 bits and XORed with a random
			// int to form the serial.
			this.SN = (uint)(DateTime.Now.Subtract(date1).Ticks) ^ (uint)rnd.Next(int.MaxValue);
			this.HV = new Tormeno.UDDB.Version(1);
			this.SV = new Tormeno.UDDB.Version(1);
			this.UV = new Tormeno.UDDB.Version(1);
		}

		public ushort DID { get; set; }

		public ushort VID { get; set; }

		public ushort CID { get; set; }

		public uint SN { get; set; }

		public Tormeno.UDDB.Version HV { get; set; }

		public Tormeno.UDDB.Version SV { get; set; }

		public Tormeno.UDDB.Version UV { get; set; }

		public void copyFrom(DeviceCard o) {
			this.DID = o.DID;
			this.VID = o.VID;
			this.CID = o.CID;
			this.SN = o.SN;
			// Fresh Version objects are built here so this card never shares them with o, and
			// changing one card's version leaves the other untouched.
			this.HV = new Tormeno.UDDB.Version(o.HV.Hi, o.HV.Low);
			this.SV = new Tormeno.UDDB.Version(o.SV.Hi, o.SV.Low);
			this.UV = new Tormeno.UDDB.Version(o.UV.Hi, o.UV.Low);
		}

		public void save(SerialStream st) {
			st.push_ushort(this.DID);
			st.push_ushort(this.VID);
			st.push_ushort(this.CID);
			st.push_uint(this.SN);
			st.push_ushort(this.HV.Value);
			st.push_ushort(this.SV.Value);
			st.push_ushort(this.UV.Value);
		}

		public void load(SerialStream st) {
			this.DID = st.pop_ushort();
			this.VID = st.pop_ushort();
			this.CID = st.pop_ushort();
			this.SN = st.pop_uint();
			// load assigns into the existing Version objects, so they must already exist; every
			// constructor creates them.
			this.HV.Value = st.pop_ushort();
			this.SV.Value = st.pop_ushort();
			this.UV.Value = st.pop_ushort();
		}

		[Obsolete]
		public bool copyTo(Instance dc) {
			dc.getItem("UV").Value = this.UV.Value;
			dc.getItem("SV").Value = this.SV.Value;
			dc.getItem("HV").Value = this.HV.Value;
			dc.getItem("sn").Value = this.SN;
			dc.getItem("DID").Value = this.DID;
			dc.getItem("VID").Value = this.VID;
			dc.getItem("CID").Value = this.CID;
			return true;
		}

		/// <summary>
		/// Versions are compared by Value, so two cards with distinct but equal Version objects are
		/// still equal.
		/// </summary>
		public bool Equals(DeviceCard o) {
			if (o == null)
				return false;
			return this.DID == o.DID && this.VID == o.VID && this.CID == o.CID && this.SN == o.SN
				&& this.HV.Value == o.HV.Value && this.SV.Value == o.SV.Value && this.UV.Value == o.UV.Value;
		}

		public override string ToString() {
			StringBuilder sb = new StringBuilder();
			sb.Append("{SN:").Append(this.SN)
				.Append(", VID:").Append(this.VID)
				.Append(", CID:").Append(this.CID)
				.Append(", DID:").Append(this.DID)
				.Append(", SV:").Append(this.SV)
				.Append(", HV:").Append(this.HV)
				.Append(", UV:").Append(this.UV)
				.Append("}");
			return sb.ToString();
		}
	}
}

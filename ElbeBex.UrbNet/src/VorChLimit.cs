/*
 * Holds five BoundValue limits and copies them to and from a Tormeno.Net.Desc.Instance, pairing
 * each property with a same-named, snake-case field on the instance's dynamic Value.
 */
namespace ElbeBex.UrbNet {
    public class VorChLimit : IUrbType, IUrbDeserializable, IUrbSerializable {
        /// <summary>
        /// Each property gets its own BoundValue up front, so both methods can call into it without
        /// a null check.
        /// </summary>
        public VorChLimit() {
            Kam9960 = new BoundValue();
            Kam30 = new BoundValue();
            Kchm = new BoundValue();
            Azimuth = new BoundValue();
            MagCarrDb = new BoundValue();
        }
        public BoundValue MagCarrDb { get; set; }
        public BoundValue Azimuth { get; set; }
        public BoundValue Kchm { get; set; }
        public BoundValue Kam30 { get; set; }
        public BoundValue Kam9960 { get; set; }

        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst) {
            // Field names are bound at run time through dynamic, so a mismatched name fails only
            // when this runs.
            dynamic value = inst.Value;
            Kam9960.DeserializeFrom(value.kam9960);
            Kam30.DeserializeFrom(value.kam30);
            Kchm.DeserializeFrom(value.kchm);
            Azimuth.DeserializeFrom(value.azimuth);
            MagCarrDb.DeserializeFrom(value.mag_carr_db);
        }

        public void SerializeTo(global::Tormeno.Net.Desc.Instance inst) {
            // Uses the same five field names as DeserializeFrom.
            dynamic value = inst.Value;
            Kam9960.SerializeTo(value.kam9960);
            Kam30.SerializeTo(value.kam30);
            Kchm.SerializeTo(value.kchm);
            Azimuth.SerializeTo(value.azimuth);
            MagCarrDb.SerializeTo(value.mag_carr_db);
        }
    }
}

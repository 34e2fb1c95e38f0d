/*
 * Holds three integer delays read from the tDelay_1, tDelay_2 and tDelay_3 members of an
 * Instance's Value; this class only reads them and has no SerializeTo.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet {

    public class DME2Efficiency : IUrbDeserializable {

        public int Delay1 { get; set; }
        public int Delay2 { get; set; }
        public int Delay3 { get; set; }

        public void DeserializeFrom(Instance inst) {
            Delay1 = inst.Value.tDelay_1;
            Delay2 = inst.Value.tDelay_2;
            Delay3 = inst.Value.tDelay_3;
        }
    }

}

/*
 * Fills this object's double properties from the members of a deserialized instance's Value, one
 * assignment per property, so every property is overwritten each time DeserializeFrom runs.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class VorModRtt : IUrbDeserializable
    {
        /// <summary>
        /// Nothing is checked or converted explicitly here.
        /// </summary>
        public void DeserializeFrom(Instance inst) 
        {
            PoutSB1 = inst.Value.PoutSB1;
            PoutSB2 = inst.Value.PoutSB2;
            PoutCSB = inst.Value.PoutCSB;
            CarrierPhaseOffset1 = inst.Value.CarrierPhaseOffset1;
            CarrierPhaseOffset2 = inst.Value.CarrierPhaseOffset2;
            // From here on, the source members use different casing (amCSB, t, uInput, u11v, u5v)
            // from the properties, so renaming either side must keep this mapping matched by hand.
            AmCSB = inst.Value.amCSB;
            FmCSB = inst.Value.fmCSB;
            T = inst.Value.t;
            Uinput = inst.Value.uInput;
            U11V = inst.Value.u11v;
            U5V = inst.Value.u5v;

        }

        public double U5V { get; set; }

        public double U11V { get; set; }

        public double Uinput { get; set; }

        public double T { get; set; }

        public double FmCSB { get; set; }

        public double AmCSB { get; set; }

        public double CarrierPhaseOffset2 { get; set; }

        public double CarrierPhaseOffset1 { get; set; }

        public double PoutCSB { get; set; }

        public double PoutSB2 { get; set; }

        public double PoutSB1 { get; set; }
    }
}

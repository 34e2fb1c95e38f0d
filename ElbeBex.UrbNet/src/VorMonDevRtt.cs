/*
 * Holds five double values copied from an Instance by DeserializeFrom; the setters are private, so
 * only that method fills them, and until it runs each reads zero.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class VorMonDevRtt : IUrbDeserializable
    {
        public double MagCarrDb { get; private set; }
        public double Azimuth { get; private set; }
        public double Kchm { get; private set; }
        public double Kam30 { get; private set; }
        public double Kam9960 { get; private set; }

        /// <summary>
        /// Copies each named field of inst.Value into its matching property.
        /// </summary>
        public void DeserializeFrom(Instance inst)
        {
            Kam9960 = inst.Value.kam9960;
            Kam30 = inst.Value.kam30;
            Kchm = inst.Value.kchm;
            Azimuth = inst.Value.azimuth;
            MagCarrDb = inst.Value.mag_carr_db;
        }
    }
}

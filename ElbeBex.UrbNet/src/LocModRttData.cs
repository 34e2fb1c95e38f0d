/*
 * Copies four numeric fields from a descriptor instance into read-only double properties that only
 * DeserializeFrom sets.
 */
using Tormeno.Net.Desc;
namespace ElbeBex.UrbNet
{
    public class LocModRttData : IUrbDeserializable
    {
        public double Temperature { get; private set; }
        public double DiffPhase { get; private set; }
        public double Sdm { get; private set; }
        public double Ddm { get; private set; }

        public void DeserializeFrom(Tormeno.Net.Desc.Instance inst)
        {
            // Field t feeds Temperature and diffPhase feeds DiffPhase; each value goes through an
            // explicit double cast.
            Temperature = (double)(inst.Value.t);
            DiffPhase = (double)(inst.Value.diffPhase);
            Sdm = (double)(inst.Value.Sdm);
            Ddm = (double)(inst.Value.Ddm);
        }
    }
}

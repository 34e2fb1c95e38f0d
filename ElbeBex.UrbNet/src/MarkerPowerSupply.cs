/*
 * Copies four numeric fields (pwrAmpCurrent1, pwrAmpCurrent2, u24v, u5v) from a descriptor
 * instance into double properties.
 */
using Tormeno.Net.Desc;
namespace ElbeBex.UrbNet
{
    public class MarkerPowerSupply : IUrbDeserializable
    {
        public void DeserializeFrom(Tormeno.Net.Desc.Instance inst)
        {
            // Each field goes through an explicit double cast; unlike the Rtt readers, setters
            // here are public.
            PowerAmp1 = (double)(inst.Value.pwrAmpCurrent1);
            PowerAmp2 =(double)(inst.Value.pwrAmpCurrent2);
            U24V = (double)(inst.Value.u24v);
            U5V = (double)(inst.Value.u5v);
        }

        public double U5V { get; set; }
        public double U24V { get; set; }
        public double PowerAmp2 { get; set; }
        public double PowerAmp1 { get; set; }
    }
}

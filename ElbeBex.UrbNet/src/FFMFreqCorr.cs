/*
 * Converts a frequency-correction setting between an Instance's dynamic Value fields and typed
 * properties. manual_offs is copied to ManualOffs as is, and the en_auto_freq text becomes a bool.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class FFMFreqCorr : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public int ManualOffs { get; set; }
        public bool EnAutoFreq { get; set; }
        
        public void DeserializeFrom(Instance inst)
        {
            ManualOffs = inst.Value.manual_offs;
            // Only the exact text "eafEnable" gives true. "eafDisable", any other text or null
            // gives false.
            EnAutoFreq = (string)inst.Value.en_auto_freq == "eafEnable";
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.manual_offs = ManualOffs;
            inst.Value.en_auto_freq = EnAutoFreq ? "eafEnable" : "eafDisable";
        }
    }
}

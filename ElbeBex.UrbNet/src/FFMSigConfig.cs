/*
 * Maps the link field of a signal settings instance to a bool: only "eaeEnable" reads as true, and
 * writing stores "eaeEnable" or "eaeDisable".
 */
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class FFMSigConfig : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public bool IsEnabled { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            IsEnabled = (string) inst.Value.link == "eaeEnable";
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.link = IsEnabled ? "eaeEnable" : "eaeDisable";
        }
    }
}

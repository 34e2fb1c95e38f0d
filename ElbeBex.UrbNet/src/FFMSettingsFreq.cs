/*
 * Maps a frequency settings instance to an alarm flag plus a nested FFMFreqConfig and back,
 * storing the alarm as "eaeEnable" or "eaeDisable".
 */
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class FFMSettingsFreq : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public FFMSettingsFreq()
        {
            CurrFreq = new FFMFreqConfig();
        }

        public bool AlarmEnabled { get; set; }
        public FFMFreqConfig CurrFreq { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Any value other than "eaeEnable" reads as false.
            AlarmEnabled = (string) inst.Value.freqAlarm == "eaeEnable";
            CurrFreq = new FFMFreqConfig();
            CurrFreq.DeserializeFrom(inst.Value.currFreq);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.freqAlarm = AlarmEnabled ? "eaeEnable" : "eaeDisable";
            // If CurrFreq is null, the instance's currFreq field is left untouched.
            if (CurrFreq != null)
                CurrFreq.SerializeTo(inst.Value.currFreq);
        }
    }
}

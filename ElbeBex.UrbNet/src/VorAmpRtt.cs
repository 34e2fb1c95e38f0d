/*
 * Holds amplifier telemetry. DeserializeFrom copies a temperature and five ADC voltage readings,
 * looked up by field name on the instance's Value, into double properties.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class VorAmpRtt: IUrbDeserializable
    {        
        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst)
        {
            // Each property comes from the Value field with the matching name.
            Temperature = inst.Value.temp;
            Adc48V = inst.Value.adc48v;
            Adc12V = inst.Value.adc12v;
            Adc5V = inst.Value.adc5v;
            Adc3_3V = inst.Value.adc3_3v;
            Adc1_9V = inst.Value.adc1_9v;
        }

        public double Temperature { get; set; }
        public double Adc1_9V { get; set; }
        public double Adc3_3V { get; set; }
        public double Adc5V { get; set; }
        public double Adc12V { get; set; }
        public double Adc48V { get; set; }
    }
}

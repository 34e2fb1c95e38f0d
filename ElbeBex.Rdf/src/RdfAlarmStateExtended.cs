/*
 * Unpacks a descriptor instance into ten alarm-state properties: temperature, six voltage rails,
 * FRAM, external RAM and battery. DeserializeFrom decodes each field of inst.Value in a fixed
 * order through one shared RdfAlarmState decoder, then copies the decoder's Value into the
 * matching property.
 */
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    /// <summary>
    /// Расширенное описание состояния сигналов тревоги, ибо 
    /// Tui не содержит различия между Voltage_1_2V и Voltage_1_2VD.
    /// </summary>
    public class RdfAlarmStateExtended : IUrbDeserializable
    {
        public RdfAlarmStateEnum Temperature { get; set; }
        public RdfAlarmStateEnum Voltage25V { get; set; }
        public RdfAlarmStateEnum Voltage5VA { get; set; }
        public RdfAlarmStateEnum Voltage12V { get; set; }
        public RdfAlarmStateEnum Voltage19V { get; set; }
        public RdfAlarmStateEnum Voltage24V { get; set; }
        public RdfAlarmStateEnum Voltage33V { get; set; }

        public RdfAlarmStateEnum Fram { get; set; }
        public RdfAlarmStateEnum ExtRam { get; set; }
        public RdfAlarmStateEnum Battery { get; set; }


        public void DeserializeFrom(global::Tormeno.Net.Desc.Instance inst)
        {
            // One decoder is reused for all ten fields, so each property must take p.Value before
            // the next DeserializeFrom call overwrites it.
            RdfAlarmState p = new RdfAlarmState();
            p.DeserializeFrom(inst.Value.Temperature);
            Temperature = p.Value;

            p.DeserializeFrom(inst.Value.Voltage_2_5V);
            Voltage25V = p.Value;

            p.DeserializeFrom(inst.Value.Voltage_5VA);
            Voltage5VA = p.Value;

            // The digital-rail fields Voltage_1_2VD, Voltage_1_9VD and Voltage_3_3VD fill
            // Voltage12V, Voltage19V and Voltage33V.
            p.DeserializeFrom(inst.Value.Voltage_1_2VD);
            Voltage12V = p.Value;

            p.DeserializeFrom(inst.Value.Voltage_1_9VD);
            Voltage19V = p.Value;

            p.DeserializeFrom(inst.Value.Voltage_24V);
            Voltage24V = p.Value;

            p.DeserializeFrom(inst.Value.Voltage_3_3VD);
            Voltage33V = p.Value;

            // The memory and battery alarms are decoded the same way, after the voltage rails.
            p.DeserializeFrom(inst.Value.Fram);
            Fram = p.Value;

            p.DeserializeFrom(inst.Value.ExtRam);
            ExtRam = p.Value;

            p.DeserializeFrom(inst.Value.Battery);
            Battery = p.Value;
        }
    }
}

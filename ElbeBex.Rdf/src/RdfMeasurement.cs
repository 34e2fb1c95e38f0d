/*
 * Holds one set of temperature, voltage and current readings, filled in through the
 * IUrbDeserializable interface from fields of an Instance's Value. The caller passes an Instance
 * to DeserializeFrom, which copies each field into its matching property.
 */
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf {
    public class RdfMeasurement : IUrbDeserializable {
        public double Temperature { get; set; }
        public double Voltage25V { get; set; }
        public double Voltage5VA { get; set; }
        public double Voltage12VD { get; set; }
        public double Voltage19VD { get; set; } 
        public double Voltage24V { get; set; }
        public double Voltage33VD { get; set; } 

        public double Current33V { get; set; } 
        public double Current19V { get; set; } 
        public double Current25V { get; set; } 
        public double Current5V { get; set; } 
        public double Current12V { get; set; } 
        public double Current24V { get; set; } 
        public double CurrentAnt { get; set; }

        /// <summary>
        /// Overwrites every property from inst.Value without checks, so a reused object keeps
        /// nothing from an earlier reading.
        /// </summary>
        public void DeserializeFrom(Instance inst) {
            Temperature = inst.Value.Temperature; 
            Voltage25V = inst.Value.Voltage_25V; 
            Voltage5VA = inst.Value.Voltage_5VA; 
            // Some property names drop the decimal point of their source field: Voltage12VD holds
            // Voltage_1_2VD, and Current25V below holds Current_2_5V.
            Voltage12VD = inst.Value.Voltage_1_2VD; 
            Voltage19VD = inst.Value.Voltage_1_9VD; 
            Voltage24V = inst.Value.Voltage_24V; 
            Voltage33VD = inst.Value.Voltage_3_3VD; 
            Current33V = inst.Value.Current_3_3V; 
            Current19V = inst.Value.Current_1_9V; 
            Current25V = inst.Value.Current_2_5V; 
            Current5V = inst.Value.Current_5V; 
            Current12V = inst.Value.Current_1_2V; 
            Current24V = inst.Value.Current_24V; 
            CurrentAnt = inst.Value.Current_ANT; 
        }
    }
}

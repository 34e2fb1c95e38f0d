/*
 * Holds one telemetry snapshot that DeserializeFrom fills in a single pass by copying named
 * members of an Instance's dynamic value into the properties.
 */
namespace ElbeBex.UrbNet
{
    using global::Tormeno.Net.Desc;

    public class MarkerRealTimeTelemetry
        : IUrbDeserializable
    {
        public void DeserializeFrom(Instance inst)
        {
            // Members are bound at runtime, so a missing member or an unconvertible type fails
            // during this call rather than at compile time.
            dynamic value = inst.Value;

            Temperature = value.t;
            AvgPower = value.avgPower;
            // Nested groups are read here: table feeds the two double frequencies, and freqTable
            // feeds the two int components.
            CarrierFrequency = value.table.pwr0;
            ModulationFrequency = value.table.pwr1;
            Kam = value.kam;
            CarrierFrequencyComponent = value.freqTable.freq0;
            ModulationFrequencyComponent = value.freqTable.freq1;
            DotDuration = value.timetable.dotTime;
            DashDuration = value.timetable.dashTime;
            Vswr = value.vswr;
        }

        public double Temperature { get; private set; } = default;

        public double AvgPower { get; private set; } = default;

        public double CarrierFrequency { get; private set; } = default;

        public double ModulationFrequency { get; private set; } = default;


        /// <summary>
        /// Unlike the read-only-outside properties, these can be overwritten by callers after
        /// deserialization.
        /// </summary>
        public double DotDuration { get; set; } = 0;

        public double DashDuration { get; set; } = 0;

        public int CarrierFrequencyComponent { get; set; }

        public int ModulationFrequencyComponent { get; set; }

        public double Vswr { get; private set; }

        public double Kam { get; private set; }
    }
}

/*
 * Holds one channel's limit settings and copies them to and from a described instance tree, whose
 * `Value` members are reached by name. `DeserializeFrom` reads twelve `RttLimits` triples plus
 * gain, index and a control flag. `SerializeTo` writes the same members back under the same names,
 * so a read followed by a write keeps the fields it covers.
 */
using Tormeno.Net.Desc;

using ElbeBex.Core.Common;

namespace ElbeBex.UrbNet
{
    public class ChannelLimitsData : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        /// <summary>
        /// Each limit property has a narrow and a wide variant, and each is read from and written
        /// to the sub-instance whose name matches it in `DeserializeFrom` and `SerializeTo`.
        /// </summary>
        public RttLimits SDMNarrow { get; set; }
        public RttLimits SDMWide { get; set; }
        public RttLimits DDMNarrow { get; set; }
        public RttLimits DDMWide { get; set; }

        public RttLimits MAGNarrow {get;set;} 
        public RttLimits MAGWide { get; set; }
        public RttLimits MAGWide90 { get; set; }
        public RttLimits MAGNarrow90 { get; set; }
        public RttLimits MAGNarrow150 { get; set; }
        public RttLimits MAGWide150 { get; set; }
        public RttLimits DiffPhazeNarr0 { get; set; }
        public RttLimits DiffPhazeWide0 { get; set; }

        public int ChannelGain { get; set; }
        public int ChannelRealIndex { get; set; }
        public bool IsControled { get; set; }

        /// <summary>
        /// Builds limits from the sub-instance's `down`, `mid` and `up` members, each cast to
        /// double, passed in that order.
        /// </summary>
        static private RttLimits DeserializeRttStream(Instance inst) =>
            new RttLimits((double)inst.Value.down.Value, (double)inst.Value.mid.Value, (double)inst.Value.up.Value);

        /// <summary>
        /// Writes into a sub-instance that must already exist in `inst`, because nothing is created
        /// here. `Max` goes to `up`, `Min` to `down` and `Avg` to `mid`.
        /// </summary>
        static private void SerializeToRttStream(Instance inst, RttLimits rtt) {
            inst.Value.up = rtt.Max;
            inst.Value.down = rtt.Min;
            inst.Value.mid = rtt.Avg;
            }

        public void DeserializeFrom(Instance inst)
        {
            // Only the exact string "eccControl" gives true; any other value gives false.
            IsControled = (string)inst.Value.channel_enabled == "eccControl";
            SDMNarrow = DeserializeRttStream(inst.Value.sdm_narr);
            SDMWide = DeserializeRttStream(inst.Value.sdm_wide);
            DDMNarrow = DeserializeRttStream(inst.Value.ddm_narr); 
            DDMWide = DeserializeRttStream(inst.Value.ddm_wide); 

            MAGNarrow = DeserializeRttStream(inst.Value.mag_db_0_narr); 
            MAGWide = DeserializeRttStream(inst.Value.mag_db_0_wide); 
            MAGNarrow90 = DeserializeRttStream(inst.Value.mag_db_90_narr);
            MAGWide90 = DeserializeRttStream(inst.Value.mag_db_90_wide);
            MAGNarrow150 = DeserializeRttStream(inst.Value.mag_db_150_narr);
            MAGWide150 = DeserializeRttStream(inst.Value.mag_db_150_wide);
            DiffPhazeNarr0 = DeserializeRttStream(inst.Value.diff_phaze_0_narr);
            DiffPhazeWide0 = DeserializeRttStream(inst.Value.diff_phaze_0_wide);

            ChannelGain = inst.Value.channel_gain;
            ChannelRealIndex = inst.Value.channel_real_index;
        }
        /// <summary>
        /// Every member name here must match the one read in `DeserializeFrom`, or a read and write
        /// would touch different fields.
        /// </summary>
        public void SerializeTo(Instance inst) {
            SerializeToRttStream(inst.Value.sdm_narr, SDMNarrow);
            SerializeToRttStream(inst.Value.sdm_wide, SDMWide);
            SerializeToRttStream(inst.Value.ddm_narr, DDMNarrow);
            SerializeToRttStream(inst.Value.ddm_wide, DDMWide);

            SerializeToRttStream(inst.Value.mag_db_0_narr, MAGNarrow);
            SerializeToRttStream(inst.Value.mag_db_0_wide, MAGWide);
            SerializeToRttStream(inst.Value.mag_db_90_narr, MAGNarrow90);
            SerializeToRttStream(inst.Value.mag_db_90_wide, MAGWide90);
            SerializeToRttStream(inst.Value.mag_db_150_narr, MAGNarrow150);
            SerializeToRttStream(inst.Value.mag_db_150_wide, MAGWide150);
            SerializeToRttStream(inst.Value.diff_phaze_0_narr, DiffPhazeNarr0);
            SerializeToRttStream(inst.Value.diff_phaze_0_wide, DiffPhazeWide0);

            inst.Value.channel_gain = ChannelGain;
            // False is written as "eccNoConrol", which `DeserializeFrom` reads back as false.
            inst.Value.channel_enabled = IsControled ? "eccControl" : "eccNoConrol";
            inst.Value.channel_real_index = ChannelRealIndex;
            
        }
    }
}

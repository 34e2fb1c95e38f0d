/*
 * Holds five detector values as doubles and copies them to and from an Instance's Value, whose
 * members carry the property names with a lower-case first letter.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class DME2Detectors : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public double DetPUM { get; set; }
        public double DetUM { get; set; }
        public double DetDirect { get; set; }
        public double DetReflect { get; set; }
        public double DetLoad { get; set; }

        /// <summary>
        /// Overwrites all five properties from inst.Value, so earlier values on this object are not
        /// kept.
        /// </summary>
        public void DeserializeFrom(Instance inst)
        {
            DetPUM = inst.Value.detPUM;
            DetUM = inst.Value.detUM;
            DetDirect = inst.Value.detDirect;
            DetReflect = inst.Value.detReflect;
            DetLoad = inst.Value.detLoad;
        }

        /// <summary>
        /// Writes the same five members DeserializeFrom reads, so a write followed by a read
        /// restores each value.
        /// </summary>
        public void SerializeTo(Instance inst)
        {
            inst.Value.detPUM = DetPUM;
            inst.Value.detUM = DetUM;
            inst.Value.detDirect = DetDirect;
            inst.Value.detReflect = DetReflect;
            inst.Value.detLoad = DetLoad;
        }
    }
}

/*
 * Holds four pulse timing numbers, which DeserializeFrom fills from the current value of each
 * same-named member under the given instance's Value.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class DME2ImpulseParams: IUrbDeserializable
    {
        public double PulseWidth { get; set; }
        public double PulseRising { get; set; }
        public double PulseFalling { get; set; }
        public double SpanReply { get; set; }

        /// <summary>
        /// Each property is overwritten, so nothing from an earlier call is kept.
        /// </summary>
        public void DeserializeFrom(Instance inst)
        {
            PulseWidth = inst.Value.pulseWidth.Value.current;
            PulseRising = inst.Value.pulseRising.Value.current;
            PulseFalling = inst.Value.pulseFalling.Value.current;
            SpanReply = inst.Value.spanReply.Value.current;
        }
    }

}

/*
 * Holds a maximum, average and minimum value and copies them to and from an Instance's dynamic
 * Value fields up, mid and down.
 */
using System.Reactive;
using System.Reactive.Linq;
using Tormeno.Net;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet {
    public class BoundValue : IUrbType {
        public double Max { get; set; }
        public double Avg { get; set; }
        public double Min { get; set; }

        /// <summary>
        /// Each value maps back to its own property, so serializing then deserializing restores the
        /// same triple.
        /// </summary>
        public void DeserializeFrom(Instance inst) {
            Max = inst.Value.up;
            Avg = inst.Value.mid;
            Min = inst.Value.down;
        }

        public void SerializeTo(Instance inst) {
            inst.Value.up = Max;
            inst.Value.mid = Avg;
            inst.Value.down = Min;
        }
    }
}

/*
 * Copies a kit parameter set to and from an Instance's Value: two power integers directly, then
 * the detectors and controlMap sub-values through the nested objects' own DeserializeFrom and
 * SerializeTo, in the same order both ways.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet {

    public class DME2KitParam : IUrbType {

        public DME2ControlMap ControlMap { get; set; }
        public DME2Detectors Detectors { get; set; }
        public int PowerPUM { get; set; }
        public int PowerUM { get; set; }

        /// <summary>
        /// Creating the nested objects here lets DeserializeFrom and SerializeTo call into them
        /// without null checks; setting either property to null later would break both methods.
        /// </summary>
        public DME2KitParam() {
            ControlMap = new DME2ControlMap();
            Detectors = new DME2Detectors();
        }

        public void DeserializeFrom(Instance inst) {

            PowerPUM = inst.Value.powerPUM;
            PowerUM = inst.Value.powerUM;

            Detectors.DeserializeFrom(inst.Value.detectors);
            ControlMap.DeserializeFrom(inst.Value.controlMap);
        }

        public void SerializeTo(Instance inst) {
            inst.Value.powerPUM = PowerPUM ;
            inst.Value.powerUM = PowerUM ;

            Detectors.SerializeTo(inst.Value.detectors);
            ControlMap.SerializeTo(inst.Value.controlMap);
        }

    } /* Class DME2KitParam */

} /* Namespace ElbeBex.UrbNet */

/*
 * Converts a modulation frequency and a manipulation type between enum properties and their string
 * names in an Instance's Value. Reading never fails on an unknown name, but writing throws on an
 * enum value that has no case.
 */
using System;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Newtonsoft.Json;

namespace ElbeBex.UrbNet {
    public class ModulationManipulationConfig : IUrbType {
        public ModulationFrequencyEnum Frequency { get; set; }
        public ManipulationEnum Manipulation { get; set; }

        public void DeserializeFrom(Instance inst) {
            // A string that matches no case, including null, leaves Frequency at its previous
            // value instead of raising an error.
            switch ((string) inst.Value.modulationFrequency) {
                case "Freq400Hz": {
                    Frequency = ModulationFrequencyEnum.Freq400Hz;
                    break;
                }
                case "Freq1300Hz": {
                    Frequency = ModulationFrequencyEnum.Freq1300Hz;
                    break;
                }
                case "Freq3000Hz": {
                    Frequency = ModulationFrequencyEnum.Freq3000Hz;
                    break;
                }
            }

            // As with the frequency, an unmatched manipulationType keeps the current Manipulation
            // value.
            switch ((string) inst.Value.manipulationType) {
                case "Dot": {
                    Manipulation = ManipulationEnum.Dot;
                    break;
                }
                case "DotDash": {
                    Manipulation = ManipulationEnum.DotDash;
                    break;
                }
                case "Dash": {
                    Manipulation = ManipulationEnum.Dash;
                    break;
                }
            }
        }

        /// <summary>
        /// The frequency is written before the manipulation is checked. An invalid Manipulation
        /// therefore throws after modulationFrequency has already been set on the instance.
        /// </summary>
        public void SerializeTo(Instance inst) {
            switch (Frequency) {
                case ModulationFrequencyEnum.Freq400Hz: {
                    inst.Value.modulationFrequency = "Freq400Hz";
                    break;
                }
                case ModulationFrequencyEnum.Freq1300Hz: {
                    inst.Value.modulationFrequency = "Freq1300Hz";
                    break;
                }
                case ModulationFrequencyEnum.Freq3000Hz: {
                    inst.Value.modulationFrequency = "Freq3000Hz";
                    break;
                }
                // This is reached by an enum value with no case here, for example an integer cast
                // to ModulationFrequencyEnum. Nothing is written for the frequency in that case.
                default: {
                    throw new ArgumentOutOfRangeException();
                }
            }

            switch (Manipulation) {
                case ManipulationEnum.Dot: {
                    inst.Value.manipulationType = "Dot";
                    break;
                }
                case ManipulationEnum.DotDash: {
                    inst.Value.manipulationType = "DotDash";
                    break;
                }
                case ManipulationEnum.Dash: {
                    inst.Value.manipulationType = "Dash";
                    break;
                }
                // When this branch is reached, the frequency field has already been updated while
                // manipulationType keeps its old content.
                default: {
                    throw new ArgumentOutOfRangeException();
                }
            }
        }
    }
}

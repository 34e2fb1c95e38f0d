/*
 * Converts the sdm alarm flag and sdm_bounds between an Instance's Value and typed properties. It
 * follows the same pattern as the mag_db_0 parameters, using the same enable text.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class FFMSdmPar: IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public FFMSdmPar()
        {
            Bounds = new FFMBounds();
        }
        public bool AlarmEnabled { get; set; }
        public FFMBounds Bounds { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            AlarmEnabled = (string)inst.Value.sdm_alarm == "eaeEnable";
            // Each read builds a new FFMBounds, so no values from an earlier Bounds object carry
            // over.
            Bounds = new FFMBounds();
            Bounds.DeserializeFrom(inst.Value.sdm_bounds);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.sdm_alarm = AlarmEnabled ? "eaeEnable" : "eaeDisable";
            // If Bounds is null, sdm_bounds in the instance stays as it was and only the alarm
            // text is written.
            if (Bounds != null)
            {
                Bounds.SerializeTo(inst.Value.sdm_bounds);
            }
        }
    }
}

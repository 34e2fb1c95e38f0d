/*
 * Converts the mag_db_0 alarm flag and its bounds between an Instance's Value and typed
 * properties. In both directions the bounds sub-object is handed to FFMBounds to read or write.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using ElbeBex.Core;

namespace ElbeBex.UrbNet
{
    public class FFMMagPar: IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public FFMMagPar()
        {
            Bounds = new FFMBounds();
        }
        public bool AlarmEnabled { get; set; }
        public FFMBounds Bounds { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            AlarmEnabled = (string)inst.Value.mag_db_0_alarm == "eaeEnable";
            // Each read builds a new FFMBounds, so no values from an earlier Bounds object carry
            // over.
            Bounds = new FFMBounds();
            Bounds.DeserializeFrom(inst.Value.mag_db_0_bounds);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.mag_db_0_alarm = AlarmEnabled ? "eaeEnable" : "eaeDisable";
            // If Bounds is null, mag_db_0_bounds in the instance stays as it was and only the
            // alarm text is written.
            if (Bounds != null)
            {
                Bounds.SerializeTo(inst.Value.mag_db_0_bounds);
            }
        }
    }
}

/*
 * Copies an alarm flag, stored as one of two strings, and a nested FFMBounds between an Instance
 * and these properties.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    //urb_fd modem ddm par
    public class FFMDdmPar : IUrbType
    {
        public FFMDdmPar()
        {
            Bounds = new FFMBounds();
        }
        public bool AlarmEnabled { get; set; }
        public FFMBounds Bounds { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Any value other than exactly "eaeEnable" reads as disabled.
            AlarmEnabled = (string)inst.Value.ddm_alarm == "eaeEnable";
            Bounds = new FFMBounds();
            Bounds.DeserializeFrom(inst.Value.ddm_bounds);
        }

        public void SerializeTo(Instance inst)
        {
            inst.Value.ddm_alarm = AlarmEnabled ? "eaeEnable" : "eaeDisable";
            // A null Bounds leaves ddm_bounds in the instance as it was.
            if(Bounds != null)
                Bounds.SerializeTo(inst.Value.ddm_bounds);
            
        }
    }
}

/*
 * Holds the state of the real-time clock card and fills itself from a dynamic Urb instance whose
 * fields are read by name.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;

namespace ElbeBex.UrbNet
{
    public class RtcCard : IUrbDeserializable
    {
        public bool LocalSource { get; set; }
        public bool MasterSource { get; set; }
        public int OscFreq { get; set; }
        public DateTime LastSync { get; set; }
        public bool Valid { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            // Integer flags become true when nonzero; last_sync is a raw Urb timestamp converted
            // to DateTime through UrbClock.
            LocalSource = (int)inst.Value.local_source != 0;
            MasterSource = (int)inst.Value.master_source != 0;
            OscFreq = inst.Value.osc_freq;
            LastSync = UrbClock.urbTime2Native((uint)inst.Value.last_sync);
            Valid = (int)inst.Value.valid != 0;
        }
    }
}

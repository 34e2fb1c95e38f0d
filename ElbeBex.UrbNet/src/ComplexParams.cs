/*
 * Holds a complex's delay settings, its failed-kit reuse flag and its reserve settings. It copies
 * them to and from the fields of an Instance's Value, and can also read them from a profile Param.
 * Reading from either source overwrites every property. The nested Reserve object is filled or
 * written through its own method of the same kind.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Desc.Profile;
using Tormeno.Net.Driver.CPX;

namespace ElbeBex.UrbNet
{
    public class ComplexParams : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public ComplexParams ()
        {
            // Reserve is created here so the three copy methods can call into it without a null
            // check; if Reserve is later set to null, those calls throw NullReferenceException.
            Reserve = new ReservType ();
        }

        public int PowerOnDelay { get; set; }

        public int UnknowStateDelay { get; set; }

        public int FirstKspDelay { get; set; }

        public int LastWishDelay { get; set; }

        public int NotReadyDelay { get; set; }

        public bool ReuseFailedKit { get; set; }

        public ReservType Reserve { get; set; }

        public void DeserializeFrom (Instance inst)
        {
            PowerOnDelay = inst.Value.power_on_delay;
            UnknowStateDelay = inst.Value.unknow_state_delay;
            FirstKspDelay = inst.Value.first_ksp_delay;
            LastWishDelay = inst.Value.last_wish_delay;
            NotReadyDelay = inst.Value.not_ready_delay;
            // The flag is stored as an integer, and any nonzero value reads as true: a stored 2
            // becomes true and is written back as 1.
            ReuseFailedKit = (int) inst.Value.reuse_failed_kit != 0;
            Reserve.DeserializeFrom (inst.Value.reserve);
        }


        public void SerializeTo (Instance inst)
        {
            inst.Value.power_on_delay = PowerOnDelay;
            inst.Value.unknow_state_delay = UnknowStateDelay;
            inst.Value.first_ksp_delay = FirstKspDelay;
            inst.Value.last_wish_delay = LastWishDelay;
            inst.Value.not_ready_delay = NotReadyDelay;
            inst.Value.reuse_failed_kit = ReuseFailedKit ? 1 : 0;
            // The nested reserve is written into the sub-field of the same instance, after the
            // scalar fields.
            Reserve.SerializeTo (inst.Value.reserve);
        }

        public void DeserializeFromProfile (Param param)
        {
            PowerOnDelay = (int) param.power_on_delay;
            UnknowStateDelay = (int) param.first_after_ksp_state_delay;
            FirstKspDelay = (int) param.after_ksp_state_delay;
            LastWishDelay = (int) param.last_wish_delay;
            NotReadyDelay = (int) param.not_ready_delay;
            ReuseFailedKit = param.reuse_failed_kit;
            Reserve.DeserializeFromProfile (param.reserve);
        }
    }
}

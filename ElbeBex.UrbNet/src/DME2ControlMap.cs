/*
 * Holds nine measurement sub-objects (two power, five time, one sensitivity, one VSWR) and copies
 * each one to or from the same-named member of an Instance's Value, so a whole group moves between
 * an Instance and these objects in one call.
 */
using Tormeno.Net.Desc;


namespace ElbeBex.UrbNet
{
    public class DME2ControlMap : IUrbType
    {
        /// <summary>
        /// Creates every sub-object up front because both transfer methods call into each property
        /// without a null check; a property set to null afterwards would make them throw.
        /// </summary>
        public DME2ControlMap()
        {
            CmPowerTransmitter = new DME2CmPower();
            CmPowerDirect = new DME2CmPower();
            CmReplyDelay = new DME2CmTime();
            CmReplySpan = new DME2CmTime();
            CmPulseWidth = new DME2CmTime();
            CmPulseRise = new DME2CmTime();
            CmPulseFall = new DME2CmTime();
            CmSensitivity = new DME2CmSensitivity();
            CmVswr = new DME2CmVswr();
        }

        public DME2CmPower CmPowerTransmitter { get; set; }
        public DME2CmPower CmPowerDirect { get; set; }
        public DME2CmTime CmReplyDelay { get; set; }
        public DME2CmTime CmReplySpan { get; set; }
        public DME2CmTime CmPulseWidth { get; set; }
        public DME2CmTime CmPulseRise { get; set; }
        public DME2CmTime CmPulseFall { get; set; }
        public DME2CmSensitivity CmSensitivity { get; set; }
        public DME2CmVswr CmVswr { get; set; }

        /// <summary>
        /// Fills the existing sub-objects in place rather than replacing them; each one reads the
        /// Value member named like its property but with a lowercase first letter.
        /// </summary>
        public void DeserializeFrom(Instance inst)
        {
            CmPowerTransmitter.DeserializeFrom(inst.Value.cmPowerTransmitter);
            CmPowerDirect.DeserializeFrom(inst.Value.cmPowerDirect);
            CmReplyDelay.DeserializeFrom(inst.Value.cmReplyDelay);
            CmReplySpan.DeserializeFrom(inst.Value.cmReplySpan);
            CmPulseWidth.DeserializeFrom(inst.Value.cmPulseWidth);
            CmPulseRise.DeserializeFrom(inst.Value.cmPulseRise);
            CmPulseFall.DeserializeFrom(inst.Value.cmPulseFall);
            CmSensitivity.DeserializeFrom(inst.Value.cmSensitivity);
            CmVswr.DeserializeFrom(inst.Value.cmVswr);
        }

        /// <summary>
        /// Mirrors DeserializeFrom member for member, writing each sub-object into the matching
        /// Value member.
        /// </summary>
        public void SerializeTo(Instance inst)
        {
            CmPowerTransmitter.SerializeTo(inst.Value.cmPowerTransmitter);
            CmPowerDirect.SerializeTo(inst.Value.cmPowerDirect);
            CmReplyDelay.SerializeTo(inst.Value.cmReplyDelay);
            CmReplySpan.SerializeTo(inst.Value.cmReplySpan);
            CmPulseWidth.SerializeTo(inst.Value.cmPulseWidth);
            CmPulseRise.SerializeTo(inst.Value.cmPulseRise);
            CmPulseFall.SerializeTo(inst.Value.cmPulseFall);
            CmSensitivity.SerializeTo(inst.Value.cmSensitivity);
            CmVswr.SerializeTo(inst.Value.cmVswr);
        }
    }
}

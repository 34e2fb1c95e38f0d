/*
 * Reads a device status snapshot from a deserialized Instance: the bearing list, an alarm
 * evaluation and three on/off flags taken from string fields.
 */
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.Rdf
{
    public class RdfCommonState: IUrbDeserializable
    {
        /// <summary>
        /// Reused on every DeserializeFrom call; only its resulting Value is exposed, through
        /// State.
        /// </summary>
        private readonly RdfAlarmState _alarmState = new RdfAlarmState();

        public RdfCommonState()
        {
            Pelengs = new RdfPelengArrayV2();
        }

        public RdfPelengArrayV2 Pelengs { get; private set; }

        public RdfAlarmStateEnum State { get; private set; }

        public bool IsEnable { get; set; }

        public bool IsLocalControl { get; set; }

        public bool IsSelfControlEnabled { get; set; }

        public void DeserializeFrom(Instance inst)
        {
            Pelengs.DeserializeFrom(inst.Value.peleng);
            _alarmState.DeserializeFrom(inst.Value.integralEvaluation);
            State = _alarmState.Value;
            // Each flag is true only when its string field equals the literal exactly; any other
            // string yields false.
            IsEnable = (string) inst.Value.switchState == "essOn";
            IsLocalControl = (string) inst.Value.MuDu == "emdMu";
            IsSelfControlEnabled = (string) inst.Value.selfControlState == "running";
        }
    }
}

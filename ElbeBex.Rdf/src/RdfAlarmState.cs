/*
 * Maps a deserialized instance's text value onto RdfAlarmStateEnum: the three recognised codes
 * become Normal, Warning and Error, and every other value is rejected.
 */
using ElbeBex.UrbNet;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public class RdfAlarmState : IUrbDeserializable
    {
        public RdfAlarmStateEnum Value { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            switch ((string)inst.Value)
            {
                case "easNorm":
                    Value = RdfAlarmStateEnum.Normal;
                    break;
                case "easWarning":
                    Value = RdfAlarmStateEnum.Warning;
                    break;
                case "easAlarm":
                    Value = RdfAlarmStateEnum.Error;
                    break;
                default:
                    // A null value matches no case and ends up here too, so Value is never left at
                    // its default after a call that returns.
                    throw new System.ArgumentOutOfRangeException(nameof(inst));
            }
        }
    }
}

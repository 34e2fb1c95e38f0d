/*
 * Converts alarm-state names held in an EnumInstance to EAlarmStateEnum and back, using
 * case-sensitive string switches over three states. Unlike CountAntHelper, these are plain static
 * methods rather than extensions. SPelengAdvV3 uses them for its integralEvaluation item. Unknown
 * names or values throw ArgumentOutOfRangeException, naming the enum as the parameter.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public static class EAlarmStateHelper
    {
        public static EAlarmStateEnum DeserializeFrom(EnumInstance value)
        {
            switch (value.EnumName)
            {
                case "easNorm":
                    return EAlarmStateEnum.EasNorm;
                case "easWarning":
                    return EAlarmStateEnum.EasWarning;
                case "easAlarm":
                    return EAlarmStateEnum.EasAlarm;
                default:
                    throw new ArgumentOutOfRangeException("EAlarmStateEnum");
            }
        }

        /// <summary>
        /// Writes into the caller's instance instead of returning a new one; an undefined value
        /// throws before EnumName changes.
        /// </summary>
        public static void SerializeTo(EnumInstance src, EAlarmStateEnum value)
        {
            switch (value)
            {
                case EAlarmStateEnum.EasNorm:
                    src.EnumName = "easNorm";
                    break;
                case EAlarmStateEnum.EasWarning:
                    src.EnumName = "easWarning";
                    break;
                case EAlarmStateEnum.EasAlarm:
                    src.EnumName = "easAlarm";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("EAlarmStateEnum");
            }
        }
    }
}

/*
 * Translates between the "notRunning" and "running" names in an EnumInstance and
 * SelfControlStateEnum, for SPelengAdvV3.SelfControlState. Matching is exact and case-sensitive.
 * Anything else, in either direction, throws ArgumentOutOfRangeException, and SerializeTo throws
 * before EnumName is touched.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public static class SelfControlStateHelper
    {
        public static SelfControlStateEnum DeserializeFrom(EnumInstance value)
        {
            switch (value.EnumName)
            {
                case "notRunning":
                    return SelfControlStateEnum.NotRunning;
                case "running":
                    return SelfControlStateEnum.Running;
                default:
                    throw new ArgumentOutOfRangeException("SelfControlStateEnum");
            }
        }

        /// <summary>
        /// Changes the passed instance in place rather than returning a new one.
        /// </summary>
        public static void SerializeTo(EnumInstance src, SelfControlStateEnum value)
        {
            switch (value)
            {
                case SelfControlStateEnum.NotRunning:
                    src.EnumName = "notRunning";
                    break;
                case SelfControlStateEnum.Running:
                    src.EnumName = "running";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("SelfControlStateEnum");
            }
        }
    }
}

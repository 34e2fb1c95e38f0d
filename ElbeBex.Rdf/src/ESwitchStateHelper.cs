/*
 * Maps the "essOff" and "essOn" names in an EnumInstance to ESwitchStateEnum and back, backing
 * SPelengAdvV3.SwitchState. Matching is case-sensitive, so "EssOn" throws like any other unknown
 * name. Writing an undefined enum value also throws and leaves EnumName unchanged.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public static class ESwitchStateHelper
    {
        public static ESwitchStateEnum DeserializeFrom(EnumInstance value)
        {
            switch (value.EnumName)
            {
                case "essOff":
                    return ESwitchStateEnum.EssOff;
                case "essOn":
                    return ESwitchStateEnum.EssOn;
                default:
                    throw new ArgumentOutOfRangeException("ESwitchStateEnum");
            }
        }

        public static void SerializeTo(EnumInstance src, ESwitchStateEnum value)
        {
            switch (value)
            {
                case ESwitchStateEnum.EssOff:
                    src.EnumName = "essOff";
                    break;
                case ESwitchStateEnum.EssOn:
                    src.EnumName = "essOn";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ESwitchStateEnum");
            }
        }
    }
}

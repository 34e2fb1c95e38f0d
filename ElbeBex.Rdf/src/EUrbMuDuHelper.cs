/*
 * Converts the "emdMu" and "emdDu" names in an EnumInstance to EUrbMuDuEnum and back, backing
 * SPelengAdvV3.MuDu. Reading any other name throws ArgumentOutOfRangeException. Writing changes
 * the passed instance's EnumName in place, and an undefined value throws before anything is
 * written.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public static class EUrbMuDuHelper
    {
        public static EUrbMuDuEnum DeserializeFrom(EnumInstance value)
        {
            switch (value.EnumName)
            {
                case "emdMu":
                    return EUrbMuDuEnum.EmdMu;
                case "emdDu":
                    return EUrbMuDuEnum.EmdDu;
                default:
                    throw new ArgumentOutOfRangeException("EUrbMuDuEnum");
            }
        }

        public static void SerializeTo(EnumInstance src, EUrbMuDuEnum value)
        {
            switch (value)
            {
                case EUrbMuDuEnum.EmdMu:
                    src.EnumName = "emdMu";
                    break;
                case EUrbMuDuEnum.EmdDu:
                    src.EnumName = "emdDu";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("EUrbMuDuEnum");
            }
        }
    }
}

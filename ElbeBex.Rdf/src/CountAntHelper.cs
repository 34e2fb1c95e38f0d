/*
 * Maps antenna-type names stored in an EnumInstance to AntennTypeEnum and back, as extension
 * methods on EnumInstance. Only "ecp5ant" and "ecp9ant" are recognized, with case-sensitive
 * matching. Any other name or value throws ArgumentOutOfRangeException.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public static class CountAntHelper
    {
        public static AntennTypeEnum DeserializeFrom(this EnumInstance value)
        {
            switch (value.EnumName)
            {
                case "ecp5ant":
                    return AntennTypeEnum.Ecp5ant;
                case "ecp9ant":
                    return AntennTypeEnum.Ecp9ant;
                default:
                    throw new ArgumentOutOfRangeException("CountAntEnum");
            }
        }

        /// <summary>
        /// Changes the EnumName of the passed instance in place; an undefined value throws before
        /// anything is written.
        /// </summary>
        public static void SerializeTo(this EnumInstance src, AntennTypeEnum value)
        {
            switch (value)
            {
                case AntennTypeEnum.Ecp5ant:
                    src.EnumName = "ecp5ant";
                    break;
                case AntennTypeEnum.Ecp9ant:
                    src.EnumName = "ecp9ant";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("CountAntEnum");
            }
        }
    }
}

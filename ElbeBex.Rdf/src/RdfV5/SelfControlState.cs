/*
 * Converts between SelfControlStateEnum and the UDDB enum SelfControlState, whose item names
 * notRunning and running start in lower case while the C# members do not. The validator compares
 * the UDDB name and item set, DeserializeFrom switches on an EnumInstance's name and SerializeTo
 * writes the matching name; both throw ArgumentOutOfRangeException outside the two known items.
 */
using Tormeno.Net.Desc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElbeBex.Rdf.RdfV5
{
    public static class SelfControlStateHelper
    {
        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "SelfControlState")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "SelfControlState"));

            // Item names come from the EnumType's elements; a non-enum type throws
            // InvalidCastException at this cast.
            var actualEnum = new HashSet<string>(((EnumType)type).Elements.Select(d => d.Name));
            var generatedEnum = new HashSet<string>(new[] { 
                "notRunning",
                "running"
            });

            // Set equality here is case-sensitive, so an item spelled Running in UDDB fails this
            // check.
            if (!actualEnum.SetEquals(generatedEnum))
                throw new Exception(string.Format("UDDB enum type 'RDF734v4.RDF734v4.SelfControlState' not equal C# generated type {0}. UDDB({1})!=C#({2}) ", "SelfControlStateEnum", string.Join(",", actualEnum), string.Join(",", generatedEnum)));
        }

        [Localizable(false)]
        public static SelfControlStateEnum DeserializeFrom(this Instance value)
        {
            switch (((EnumInstance)value).EnumName)
            {
                case "notRunning":
                    return SelfControlStateEnum.NotRunning;
                case "running":
                    return SelfControlStateEnum.Running;
                default:
                    throw new ArgumentOutOfRangeException("SelfControlStateEnum", ((EnumInstance)value).EnumName, string.Format("Enum item with value '{0}' not exist in UDDB type 'RDF734v4.RDF734v4.SelfControlState.'. Avalable values: {1}", ((EnumInstance)value).EnumName, string.Join(",", Enum.GetNames(typeof(SelfControlStateEnum)))));
            }
        }

        [Localizable(false)]
        public static void SerializeTo(this EnumInstance src, SelfControlStateEnum value)
        {
            // An out-of-range value, such as (SelfControlStateEnum)5, reaches the default branch
            // and throws; src is left unchanged.
            switch (value)
            {
                case  SelfControlStateEnum.NotRunning:
                    src.EnumName = "notRunning";
                    break; 
                case  SelfControlStateEnum.Running:
                    src.EnumName = "running";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("SelfControlStateEnum");
            }
        }
    }
}

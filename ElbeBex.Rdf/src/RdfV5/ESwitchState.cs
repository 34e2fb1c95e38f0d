/*
 * Maps the C# ESwitchStateEnum to the UDDB enum type eSwitchState by item name.
 * ValidateGeneratedTypeWithUddb checks a type description against the two expected names,
 * DeserializeFrom turns an enum instance into the C# value, and SerializeTo writes a C# value back
 * as a name; each direction throws on a name or value it does not map.
 */
using Tormeno.Net.Desc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElbeBex.Rdf.RdfV5
{
    public static class ESwitchStateHelper
    {
        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "eSwitchState")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "eSwitchState"));

            // The type name is checked first, and this cast then throws InvalidCastException if
            // the type is not an EnumType.
            var actualEnum = new HashSet<string>(((EnumType)type).Elements.Select(d => d.Name));
            var generatedEnum = new HashSet<string>(new[] { 
                "essOff",
                "essOn"
            });

            // SetEquals ignores order and duplicates, so this fails only on a missing or extra
            // name, e.g. UDDB items {essOff, essOn, essAuto}.
            if (!actualEnum.SetEquals(generatedEnum))
                throw new Exception(string.Format("UDDB enum type 'RDF734v4.RDF734v4.eSwitchState' not equal C# generated type {0}. UDDB({1})!=C#({2}) ", "ESwitchStateEnum", string.Join(",", actualEnum), string.Join(",", generatedEnum)));
        }

        [Localizable(false)]
        public static ESwitchStateEnum DeserializeFrom(this Instance value)
        {
            // Casting to EnumInstance throws InvalidCastException for any other kind of instance.
            switch (((EnumInstance)value).EnumName)
            {
                case "essOff":
                    return ESwitchStateEnum.EssOff;
                case "essOn":
                    return ESwitchStateEnum.EssOn;
                default:
                    throw new ArgumentOutOfRangeException("ESwitchStateEnum", ((EnumInstance)value).EnumName, string.Format("Enum item with value '{0}' not exist in UDDB type 'RDF734v4.RDF734v4.eSwitchState.'. Avalable values: {1}", ((EnumInstance)value).EnumName, string.Join(",", Enum.GetNames(typeof(ESwitchStateEnum)))));
            }
        }

        [Localizable(false)]
        public static void SerializeTo(this EnumInstance src, ESwitchStateEnum value)
        {
            switch (value)
            {
                case  ESwitchStateEnum.EssOff:
                    src.EnumName = "essOff";
                    break; 
                case  ESwitchStateEnum.EssOn:
                    src.EnumName = "essOn";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("ESwitchStateEnum");
            }
        }
    }
}

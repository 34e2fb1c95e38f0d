/*
 * Translates between EUrbMuDuEnum and the UDDB enum eUrbMuDu, whose items are emdMu and emdDu. The
 * validator rejects a type with another name or a different item set, DeserializeFrom reads an
 * EnumInstance's name into the C# value, and SerializeTo sets that name from a C# value; unknown
 * names or values throw ArgumentOutOfRangeException.
 */
using Tormeno.Net.Desc;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace ElbeBex.Rdf.RdfV5
{
    public static class EUrbMuDuHelper
    {
        [Localizable(false)]
        public static void ValidateGeneratedTypeWithUddb(iType type)
        {
            if (type.Name != "eUrbMuDu")
                throw new Exception(string.Format("UDDB type name not equal with generated. UDDB({0})!=C#({1})", type.Name, "eUrbMuDu"));

            // Fails with InvalidCastException when the type is not an EnumType; validation stops
            // at the first failed check.
            var actualEnum = new HashSet<string>(((EnumType)type).Elements.Select(d => d.Name));
            var generatedEnum = new HashSet<string>(new[] { 
                "emdMu",
                "emdDu"
            });

            // Compared as sets, so item order in UDDB does not matter, but a renamed item such as
            // emdMU fails here.
            if (!actualEnum.SetEquals(generatedEnum))
                throw new Exception(string.Format("UDDB enum type 'RDF734v4.RDF734v4.eUrbMuDu' not equal C# generated type {0}. UDDB({1})!=C#({2}) ", "EUrbMuDuEnum", string.Join(",", actualEnum), string.Join(",", generatedEnum)));
        }

        [Localizable(false)]
        public static EUrbMuDuEnum DeserializeFrom(this Instance value)
        {
            switch (((EnumInstance)value).EnumName)
            {
                case "emdMu":
                    return EUrbMuDuEnum.EmdMu;
                case "emdDu":
                    return EUrbMuDuEnum.EmdDu;
                default:
                    // The message lists the C# enum names, EmdMu and EmdDu, which differ in case
                    // from the UDDB names the switch accepts.
                    throw new ArgumentOutOfRangeException("EUrbMuDuEnum", ((EnumInstance)value).EnumName, string.Format("Enum item with value '{0}' not exist in UDDB type 'RDF734v4.RDF734v4.eUrbMuDu.'. Avalable values: {1}", ((EnumInstance)value).EnumName, string.Join(",", Enum.GetNames(typeof(EUrbMuDuEnum)))));
            }
        }

        [Localizable(false)]
        public static void SerializeTo(this EnumInstance src, EUrbMuDuEnum value)
        {
            switch (value)
            {
                case  EUrbMuDuEnum.EmdMu:
                    src.EnumName = "emdMu";
                    break; 
                case  EUrbMuDuEnum.EmdDu:
                    src.EnumName = "emdDu";
                    break;
                default:
                    throw new ArgumentOutOfRangeException("EUrbMuDuEnum");
            }
        }
    }
}

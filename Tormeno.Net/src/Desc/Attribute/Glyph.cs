/*
 * Describes a glyph icon given as a preset id, XAML or SVG code, with a color and a byte opacity,
 * built either directly or from a glyph attribute. The extension helpers take the glyph attribute
 * off an entity, or check a single attribute and hand the built Glyph to a callback.
 */
using System;

using UDDB = Tormeno.UDDB;

namespace Tormeno.Net.Desc.Attribute {
    public class Glyph {
        public enum eType { 
            Unknown, Preset, Svg, Xaml }
        public Glyph() {
            this.Type = eType.Unknown;
        }
        public Glyph(string glyph_name, string color = "#000000") {
            this.Type = eType.Preset;
            this.Code = glyph_name;
            this.Color = color;
        }
        /// <summary>
        /// Argument keys are tried in the order id, xaml, svg, so an attribute carrying both id and
        /// svg becomes Preset, and one with none of them throws. Color falls back from color to
        /// fill to black.
        /// </summary>
        public Glyph(UDDB.Attribute attr)
            : this() {
            string start;
            if (attr.tryGetArg("id", out start)) this.Type = eType.Preset;
            else if (attr.tryGetArg("xaml", out start)) this.Type = eType.Xaml;
            else if (attr.tryGetArg("svg", out start)) this.Type = eType.Svg;
            else throw new Exception("Не заданн обязательный аргумент id|xaml|svg для атрибута glyph, attr:" + attr.ToString());
            this.Code = start;

            string start2;
            if (attr.tryGetArg("color", out start2)) this.Color = start2;
            else if (attr.tryGetArg("fill", out start2)) this.Color = start2;
            else this.Color = "#000000";

            string start3;
            // A value up to 1.0 is a fraction: 0.5 gives 127.5, cast to 127, and negatives clamp
            // to 0. Above 1.0 it is a percentage clamped to 100, so 50 gives about 127.5 and is
            // cast to 127. With no opacity argument the glyph is fully opaque at 255.
            if (attr.tryGetArg("opacity", out start3)) {
                double start4;
                if (double.TryParse(start3, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out start4)) {
                    if (start4 <= 1.0) {
                        if (start4 < 0.0) start4 = 0.0;
                        this.Opacity = (byte)(start4 * 255.0);
                    } else {
                        if (start4 > 100) start4 = 100;
                        this.Opacity = (byte)(start4 * 2.55);
                    }
                } else throw new Exception("Не могу разобрать параметр opacity для атрибута glyph, attr:" + attr.ToString());
            } else this.Opacity = 255;
        }

        public const string cAttrName = "glyph";

        public eType Type { get; set; }
        public string Code { get; set; }
        public string Color { get; set; }
        public byte Opacity { get; set; }
    }

    public static class GlyphExtension {
        public static Glyph getGlyphDescription(this iEntity self) {
            // An entity with no attribute list or no glyph attribute yields null rather than a
            // Glyph.
            UDDB.Attribute attr = self.Attributes?[Glyph.cAttrName];
            if (attr == null) return null;
            return new Glyph(attr);
        }
        public static bool tryApply(UDDB.Attribute attr, Action<Glyph> apply) {
            // The name match ignores case, but any non-empty prefix rejects the attribute. apply
            // runs only after the Glyph is built, so a malformed attribute throws before the
            // callback is reached.
            if (!attr.Name.Equals(Glyph.cAttrName, StringComparison.InvariantCultureIgnoreCase) || !String.IsNullOrEmpty(attr.PrefixString)) return false;
            apply(new Glyph(attr));
            return true;
        }
    }
}

/*
 * Recognises the lens.* attributes of a lens node and passes their parsed arguments to a callback
 * supplied by the caller. Each tryApply first checks the prefix and name through LensAttr.@is. On
 * a mismatch it returns false and never calls the callback, so a caller can try the parsers in
 * turn and stop at the first that returns true. Required integer arguments must be present and
 * parse in the invariant culture, or an exception is thrown. Optional float and bool arguments
 * come out as null when absent. LensStuff maps a world rectangle into screen coordinates from a
 * lens's position and scale.
 */
using System;
using System.Globalization;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Lens
{
    /// <summary>
    /// lens.* attributes of a lens node (positions and sizes in cells of the parent's grid):
    /// lens.pos(x, y), lens.size(w, h), lens.rect(x, y, w, h[, r: radius, phi: degrees]),
    /// lens.grid(w, h), lens.style(style: ..., color: ..., ...).
    /// </summary>
    internal static class LensAttr
    {
        /// <summary>
        /// The prefix is compared ignoring case, so "LENS.pos" and "lens.POS" both match.
        /// </summary>
        public const string cPrefix = "lens";

        /// <summary>
        /// Name and prefix are both compared ignoring case. An attribute with no prefix never
        /// matches, because the null check stops Equals from being called on a null PrefixString.
        /// </summary>
        public static bool @is(Tormeno.UDDB.Attribute attr, string name)
        {
            return attr.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase)
                && attr.PrefixString != null && attr.PrefixString.Equals(cPrefix, StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// A missing argument throws an exception that names the attribute and the argument. Text
        /// that is not a plain integer makes int.Parse throw, for example "1.5".
        /// </summary>
        public static int @int(Tormeno.UDDB.Attribute attr, int inx, string name)
        {
            var v = attr.getArg(inx, name);
            if (v == null) throw new Exception($"Атрибут {cPrefix}.{attr.Name}: нет аргумента {name}");
            return int.Parse(v, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Returns null rather than 0 when the argument is absent, so callers can tell "not given"
        /// from a given zero. The invariant culture makes '.' the decimal point whatever the
        /// machine's locale.
        /// </summary>
        public static float? @float(Tormeno.UDDB.Attribute attr, string name)
        {
            var v = attr.getArg(name);
            return v == null ? (float?)null : float.Parse(v, CultureInfo.InvariantCulture);
        }

        public static bool? @bool(Tormeno.UDDB.Attribute attr, string name)
        {
            var v = attr.getArg(name);
            if (v == null) return null;
            // Only "1" or "true" in any case gives true. Any other present text, such as "yes" or
            // "0", gives false, not null.
            return v == "1" || v.Equals("true", StringComparison.InvariantCultureIgnoreCase);
        }
    }

    public static class LayoutPositionAttr
    {
        public const string cName = "pos";
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<int, int> apply)
        {
            if (!LensAttr.@is(attr, cName)) return false;
            // Both coordinates are read before apply runs, so a missing or malformed x or y throws
            // and apply is never called.
            apply(LensAttr.@int(attr, 0, "x"), LensAttr.@int(attr, 1, "y"));
            return true;
        }
    }

    public static class LayoutSizeAttr
    {
        public const string cName = "size";
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<int, int> apply)
        {
            if (!LensAttr.@is(attr, cName)) return false;
            // Same shape as pos: w and h are read by index 0 and 1 before apply is called.
            apply(LensAttr.@int(attr, 0, "w"), LensAttr.@int(attr, 1, "h"));
            return true;
        }
    }

    public static class LayoutGridAttr
    {
        public const string cName = "grid";
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<int, int> apply)
        {
            if (!LensAttr.@is(attr, cName)) return false;
            // Reads the parent's grid dimensions exactly as size reads a node's size.
            apply(LensAttr.@int(attr, 0, "w"), LensAttr.@int(attr, 1, "h"));
            return true;
        }
    }

    /// <summary>
    /// The polar part (radius, phi) is given only when both r and phi are.
    /// </summary>
    public static class LayoutRectAttr
    {
        public const string cName = "rect";
        public static bool tryApply(Tormeno.UDDB.Attribute attr, Action<int, int, int, int, Tuple<float, float>> apply)
        {
            if (!LensAttr.@is(attr, cName)) return false;
            // r and phi are optional named arguments, read before the four required integers.
            var r = LensAttr.@float(attr, "r");
            var phi = LensAttr.@float(attr, "phi");
            // Example: lens.rect(1, 2, 3, 4, r: 10, phi: 90) gives apply(1, 2, 3, 4, (10, 90)).
            // Giving r: 10 without phi gives the same four integers and a null tuple.
            apply(LensAttr.@int(attr, 0, "x"), LensAttr.@int(attr, 1, "y"), LensAttr.@int(attr, 2, "w"), LensAttr.@int(attr, 3, "h"),
                r != null && phi != null ? new Tuple<float, float>(r.Value, phi.Value) : null);
            return true;
        }
    }

    /// <summary>
    /// Style names (resolved by the view's iStyleResolver); "local" keeps the style from the
    /// children.
    /// </summary>
    public static class LensStyleAttr
    {
        public const string cName = "style";
        /// <summary>
        /// apply takes fourteen values in a fixed order: the style name, nine further strings
        /// (color to textalign), angle, cornerradius, label and local. Any change to the argument
        /// list must keep this order on both sides.
        /// </summary>
        public static bool tryApply(Tormeno.UDDB.Attribute attr,
            Action<string, string, string, string, string, string, string, string, string, string, float?, float?, bool?, bool> apply)
        {
            if (!LensAttr.@is(attr, cName)) return false;
            // Every string option not written in the attribute arrives as null. label stays null
            // when absent, whereas local falls back to false.
            apply(attr.getArg2(0, "style"), attr.getArg("color"), attr.getArg("color2"),
                attr.getArg("glyph"), attr.getArg("glyphcolor"),
                attr.getArg("fillstyle"), attr.getArg("strokecolor"), attr.getArg("strokecolor2"), attr.getArg("strokestyle"),
                attr.getArg("textalign"),
                LensAttr.@float(attr, "angle"), LensAttr.@float(attr, "cornerradius"),
                LensAttr.@bool(attr, "label"),
                LensAttr.@bool(attr, "local") ?? false);
            return true;
        }
    }

    public static class LensStuff
    {
        /// <summary>
        /// World rectangle to screen: relative to the lens position, times its scale.
        /// </summary>
        public static Rect world2screen(this iLens lens, iRect world)
        {
            // Example: lens position (10, 20), scale 2 and world rectangle (15, 30, 5, 5) give
            // screen rectangle (10, 20, 10, 10). The int casts truncate toward zero, so 2.7
            // becomes 2 and -2.7 becomes -2.
            double s = lens.Scale;
            return new Rect((int)((world.X - lens.Position.X) * s), (int)((world.Y - lens.Position.Y) * s),
                (int)(world.Width * s), (int)(world.Height * s));
        }
    }
}

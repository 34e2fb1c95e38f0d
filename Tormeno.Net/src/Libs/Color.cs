/*
 * Handles colors packed into one 32-bit word, one byte per channel with red or hue in the lowest
 * byte and alpha in the highest. RGB holds only that packing. HSV keeps both its own H, S, V, A
 * bytes and the equivalent RGB packing, so iColor.RGBA gives RGB for either type. Conversions go
 * through toHSV and toRgb, and parse reads hex color strings.
 */
using System;

namespace Tormeno.Net.Libs
{
    public static class ColorExtension
    {
        /// <summary>
        /// Tolerance used when comparing channel values and testing for zero in toHSV.
        /// </summary>
        public const float cColorEpsilon = 0.004f;

        /// <summary>
        /// Byte extractors: byte 0 is red or hue, byte 1 green or saturation, byte 2 blue or value,
        /// byte 3 alpha.
        /// </summary>
        public static int getR(this iColor c) { return (int)(c.RGBA) & 0xff; }
        public static int getG(this iColor c) { return (int)(c.RGBA >> 8) & 0xff; }
        public static int getB(this iColor c) { return (int)(c.RGBA >> 16) & 0xff; }
        public static int getA(this iColor c) { return (int)(c.RGBA >> 24) & 0xff; }

        public static int getH(this HSV c) { return (int)(c.HSVA) & 0xff; }
        public static int getS(this HSV c) { return (int)(c.HSVA >> 8) & 0xff; }
        public static int getV(this HSV c) { return (int)(c.HSVA >> 16) & 0xff; }
        public static int getA(this HSV c) { return (int)(c.HSVA >> 24) & 0xff; }

        public static HSV toHSV(this RGB rgb)
        {
            // Channels go in as 0 to 255 byte values, which is why toHSV divides cmax by 255 to
            // get value; alpha goes in as the A fraction.
            return toHSV(rgb.getR(), rgb.getG(), rgb.getB(), rgb.A);
        }

        public static HSV toHSV(this iColor rgb)
        {
            return toHSV(new RGB(rgb));
        }

        /// <summary>
        /// Hue comes from whichever channel is largest, in degrees. For r=0, g=255, b=0: cmax 255,
        /// delta 255, saturation 1, green is the maximum, so hue = (2 + 0) × 60 = 120 and value =
        /// 1.
        /// </summary>
        public static HSV toHSV(float r, float g, float b, float a)
        {
            float hue, saturation;

            var R = r;
            var G = g;
            var B = b;

            float cmax = Math.Max(Math.Max(R, G), B);
            float cmin = Math.Min(Math.Min(R, G), B);
            float delta = cmax - cmin;

            // A black input has cmax near 0, and saturation is set to 0 there to avoid dividing by
            // zero.
            if (cmax.isZero(cColorEpsilon))
                saturation = 0;
            else
                saturation = delta / cmax;

            // A grey input has no defined hue and gets 0.
            if (saturation.isZero(cColorEpsilon))
                hue = 0;
            else
            {
                if (R.EqualsWithTolerance(cmax, cColorEpsilon))
                    hue = (G - B) / delta;
                else if (G.EqualsWithTolerance(cmax, cColorEpsilon))
                    hue = 2 + (B - R) / delta;
                else if (B.EqualsWithTolerance(cmax, cColorEpsilon))
                    hue = 4 + (R - G) / delta;
                else hue = 0;

                hue *= 60;
                // Wraps negative hues: r=255, g=0, b=128 gives (0 − 128) / 255 × 60 ≈ −30.1, which
                // becomes about 329.9.
                if (hue < 0) hue += 360;
            }

            return new HSV(hue, saturation, cmax / 255, a);
        }

        public static RGB toRgb(this HSV hsv)
        {
            return new RGB(hsv);
        }

        /// <summary>
        /// Takes hue in degrees and the other inputs as fractions, and returns an RGB scaled to
        /// bytes. For h=120, s=1, v=1: hh=2, i=2, f=0, p=0, t=0, so the result is red 0, green 255,
        /// blue 0.
        /// </summary>
        public static RGB toRgb(float h, float s, float v, float a)
        {
            // Hue is wrapped into 0 up to 360, so −30 becomes 330.
            float hue = h;
            while (hue < 0) hue += 360;
            while (hue >= 360) hue -= 360;

            float red, green, blue;
            float value = v;
            float saturation = s;

            // Zero value gives black and zero saturation gives grey, before the sector math.
            if (value <= 0)
                red = green = blue = 0;
            else if (saturation <= 0)
                red = green = blue = value;
            else
            {
                var hh = hue / 60;
                // i picks a 60-degree sector, normally 0 to 5. f is the position inside the
                // sector; p, q and t are the falling and rising channel levels.
                var i = (int)Math.Floor(hh);
                var f = hh - i;
                var p = value * (1 - saturation);
                var q = value * (1 - saturation * f);
                var t = value * (1 - saturation * (1 - f));

                switch (i)
                {
                    case 0:
                        red = value;
                        green = t;
                        blue = p;
                        break;
                    case 1:
                        red = q;
                        green = value;
                        blue = p;
                        break;
                    case 2:
                        red = p;
                        green = value;
                        blue = t;
                        break;
                    case 3:
                        red = p;
                        green = q;
                        blue = value;
                        break;
                    case 4:
                        red = t;
                        green = p;
                        blue = value;
                        break;
                    case 5:
                        red = value;
                        green = p;
                        blue = q;
                        break;
                    // Sectors 6 and −1 map to the same colors as 0 and 5.
                    case 6:
                        red = value;
                        green = t;
                        blue = p;
                        break;
                    case -1:
                        red = value;
                        green = p;
                        blue = q;
                        break;
                    default:
                        red = green = blue = value;
                        break;
                }
            }

            return RGB.make(red, green, blue, a);
        }

        /// <summary>
        /// Both overloads limit values to the byte range 0 to 255.
        /// </summary>
        public static int clamp(int i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }

        public static float clamp(float i)
        {
            if (i < 0) return 0;
            if (i > 255) return 255;
            return i;
        }
    }

    public struct RGB : iColor
    {
        /// <summary>
        /// Accepts an optional leading '#' and 3, 4, 6 or 8 hex digits. Any other input returns
        /// false and leaves dst at Default.
        /// </summary>
        public static bool parse(string str, out RGB dst)
        {
            dst = RGB.Default;

            if (String.IsNullOrEmpty(str))
                return false;

            if (str[0] == '#')
                str = str.Substring(1);

            UInt64 e;
            if (Hex.hex2bin(str, out e))
            {
                // Short forms repeat each digit, so "f80" gives red 0xff, green 0x88 and blue
                // 0x00, with alpha 0xff.
                if (str.Length == 3)
                {
                    var rr = (int)((e >> 8) & 0xf);
                    var gg = (int)((e >> 4) & 0xf);
                    var bb = (int)((e >> 0) & 0xf);

                    rr |= rr << 4;
                    gg |= gg << 4;
                    bb |= bb << 4;

                    dst = new RGB(rr, gg, bb, 0xff);
                    return true;
                }
                else if (str.Length == 4)
                {
                    var rr = (int)((e >> 12) & 0xf);
                    var gg = (int)((e >> 8) & 0xf);
                    var bb = (int)((e >> 4) & 0xf);
                    var aa = (int)((e >> 0) & 0xf);

                    rr |= rr << 4;
                    gg |= gg << 4;
                    bb |= bb << 4;
                    aa |= aa << 4;

                    dst = new RGB(rr, gg, bb, aa);
                    return true;
                }
                else if (str.Length == 6)
                {
                    var rr = (int)((e >> 16) & 0xff);
                    var gg = (int)((e >> 8) & 0xff);
                    var bb = (int)((e >> 0) & 0xff);

                    dst = new RGB(rr, gg, bb, 0xff);
                    return true;
                }
                else if (str.Length == 8)
                {
                    var rr = (int)((e >> 24) & 0xff);
                    var gg = (int)((e >> 16) & 0xff);
                    var bb = (int)((e >> 8) & 0xff);
                    var aa = (int)((e >> 0) & 0xff);

                    dst = new RGB(rr, gg, bb, aa);
                    return true;
                }
            }

            return false;
        }

        public static RGB make(String str)
        {
            RGB v;

            if (RGB.parse(str, out v))
                return v;

            // Throws FormatException where the two-argument overload returns the caller's default
            // instead.
            throw new System.FormatException(String.Format("Failed to parse '{0}' color.", str));
        }

        public static RGB make(String str, RGB _default)
        {
            RGB v;

            if (RGB.parse(str, out v))
                return v;

            return _default;
        }

        public static RGB make(int r, int g, int b, int a = 255)
        {
            return new RGB(r, g, b, a);
        }

        /// <summary>
        /// Inputs are fractions scaled by 255, clamped, and then truncated: 0.5 becomes 127.5 and
        /// then 127.
        /// </summary>
        public static RGB make(float r, float g, float b, float a = 1)
        {
            var _r = r * 255;
            var _g = g * 255;
            var _b = b * 255;
            var _a = a * 255;
            return new RGB((int)ColorExtension.clamp(_r), (int)ColorExtension.clamp(_g), (int)ColorExtension.clamp(_b), (int)ColorExtension.clamp(_a));
        }

        public static RGB Black = make(0, 0, 0, 255);
        public static RGB Default = make(255, 0, 255, 255);

        /// <summary>
        /// Packed as alpha, blue, green, red from the high byte down: RGB(0x12, 0x34, 0x56, 0xff)
        /// stores 0xff563412.
        /// </summary>
        public readonly uint rgba;

        public RGB(iColor c)
        {
            rgba = c.RGBA;
        }

        /// <summary>
        /// Takes an already packed value as is, with no clamping.
        /// </summary>
        public RGB(int rgb)
        {
            rgba = (uint)rgb;
        }

        public RGB(int r, int g, int b, int a)
        {
            // Each channel is clamped to 0 to 255 before shifting, so no channel spills into its
            // neighbor.
            rgba = ((uint)(ColorExtension.clamp(a) << 24)) | ((uint)(ColorExtension.clamp(b) << 16)) | ((uint)(ColorExtension.clamp(g) << 8)) | ((uint)(ColorExtension.clamp(r)));
        }

        public RGB(RGB v)
        {
            rgba = v.RGBA;
        }

        public RGB(HSV v)
        {
            // Copies the RGB packing that the HSV computed when it was built.
            rgba = v.RGBA;
        }

        #region impl iColor

        public uint RGBA { get { return rgba; } }
        /// <summary>
        /// Channel fractions divide the byte by 256, so 255 reads as about 0.996.
        /// </summary>
        public float R { get { return ColorExtension.getR(this) / 256.0f; } }
        public float G { get { return ColorExtension.getG(this) / 256.0f; } }
        public float B { get { return ColorExtension.getB(this) / 256.0f; } }
        public float A { get { return ColorExtension.getA(this) / 256.0f; } }

        #endregion
    }

    public struct HSV : iColor
    {
        public static HSV make(int h, int s, int v, int a = 255)
        {
            return new HSV(h, s, v, a);
        }

        public static HSV make(float h, float s, float v, float a = 1)
        {
            return new HSV(h, s, v, a);
        }

        /// <summary>
        /// rgba is the RGB equivalent and hsva holds the H, S, V, A bytes; both are fixed in the
        /// constructor.
        /// </summary>
        public readonly uint rgba;
        public readonly uint hsva;

        public HSV(int h, int s, int v, int a)
        {
            // The hue byte covers the full circle: a hue byte of 85 is converted below to 85 × 360
            // / 256 ≈ 119.5 degrees.
            hsva = ((uint)(ColorExtension.clamp(a) << 24)) | ((uint)(ColorExtension.clamp(v) << 16)) | ((uint)(ColorExtension.clamp(s) << 8)) | ((uint)(ColorExtension.clamp(h)));
            rgba = ColorExtension.toRgb(h * 360 / 256.0f, s / 256.0f, v / 256.0f, a / 256.0f).RGBA;
        }

        public HSV(float h, float s, float v, float a)
        {
            // The hue is in degrees and the other float inputs are fractions. Each is scaled to one
            // byte and clamped to 0 to 255, so no field overflows into the next.
            hsva = ((uint)ColorExtension.clamp((int)(a * 256)) << 24) | ((uint)ColorExtension.clamp((int)(v * 256)) << 16) | ((uint)ColorExtension.clamp((int)(s * 256)) << 8) | ((uint)ColorExtension.clamp((int)(h * 256 / 360)));
            // The RGB packing comes from the unrounded float inputs, not from the bytes just
            // stored.
            rgba = ColorExtension.toRgb(h, s, v, a).RGBA;
        }

        /// <summary>
        /// Both converting constructors go through toHSV and then copy the result's two packings.
        /// </summary>
        public HSV(iColor c) : this(ColorExtension.toHSV(new RGB(c))) { }

        public HSV(HSV c)
        {
            rgba = c.RGBA;
            hsva = c.HSVA;
        }

        public HSV(RGB c) : this(ColorExtension.toHSV(c)) { }

        #region impl iColor

        public uint RGBA { get { return rgba; } }
        public uint HSVA { get { return hsva; } }

        /// <summary>
        /// H is a fraction of the full circle, not degrees.
        /// </summary>
        public float H { get { return ColorExtension.getH(this) / 256.0f; } }
        public float S { get { return ColorExtension.getS(this) / 256.0f; } }
        public float V { get { return ColorExtension.getV(this) / 256.0f; } }
        public float A { get { return ColorExtension.getA(this) / 256.0f; } }

        #endregion
    }
}

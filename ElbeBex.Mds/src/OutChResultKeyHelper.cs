/*
 * Maps each OutChResultKey value to the lowercase text key of its result entry, through an
 * extension method. Fourteen values are mapped: the same six forms for 1 and 2, plus one total key
 * for each.
 */
using System;

namespace ElbeBex.Mds
{
    internal static class OutChResultKeyHelper
    {
        /// <summary>
        /// Each case returns a fixed string; for example, Int2Max gives "int2_max" and Out1ErrP
        /// gives "out1errp".
        /// </summary>
        public static string GetStingName(this OutChResultKey key)
        {
            switch (key)
            {
                case OutChResultKey.Out1Qt: return "out1qt";
                case OutChResultKey.Int1Min: return "int1_min";
                case OutChResultKey.Int1Max: return "int1_max";
                case OutChResultKey.Int1R: return "int1_r";
                case OutChResultKey.Out1Err: return "out1err";
                case OutChResultKey.Out1ErrP: return "out1errp";
                case OutChResultKey.Out2Qt: return "out2qt";
                case OutChResultKey.Int2Min: return "int2_min";
                case OutChResultKey.Int2Max: return "int2_max";
                case OutChResultKey.Int2R: return "int2_r";
                case OutChResultKey.Out2Err: return "out2err";
                case OutChResultKey.Out2ErrP: return "out2errp";
                case OutChResultKey.Out1Total: return "out1total";
                case OutChResultKey.Out2Total: return "out2total";
                // Any value without a case, including an integer cast to the enum, throws
                // ArgumentOutOfRangeException carrying that value instead of returning a string.
                default:
                    throw new ArgumentOutOfRangeException(nameof(key), key, null);
            }
        }
    }
}

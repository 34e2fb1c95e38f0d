/*
 * Maps the three InKitResultKey values to fixed result-key strings.
 */
using System;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    internal static class InKitResultKeyHelper
    {
        public static string GetStringName(this InKitResultKey key)
        {
            switch (key)
            {
                case InKitResultKey.Kit1:
                    return @"kit1";
                case InKitResultKey.Kit2:
                    return @"kit2";
                case InKitResultKey.KitR:
                    return @"kit_r";
                default:
                    // Unlike InChResultKeyHelper, unmapped values throw instead of falling back to
                    // the enum name.
                    throw new ArgumentOutOfRangeException(nameof(key), key, null);
            }
        }
    }
}

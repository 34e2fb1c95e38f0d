/*
 * Extension that turns a device state into its Russian label for display; None maps to an empty
 * string, and any value outside the listed cases throws ArgumentOutOfRangeException.
 */
using System;
using Net.Services.Mds;

namespace ElbeBex.Mds
{
    public static class StateEnumLocalize
    {
        public static string GetDisplayName(this StateEnum state)
        {
            switch (state)
            {
                case StateEnum.Unknown:
                    return "Неизвестно";
                case StateEnum.Error:
                    return "Авария";
                case StateEnum.Warning:
                    return "Ухудшение";
                case StateEnum.Normal:
                    return "Норма";
                case StateEnum.None:
                    return string.Empty;
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}

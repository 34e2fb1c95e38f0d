/*
 * Converts a StateEnum value to a localized display string for the UI.
 */
using System;

namespace ElbeBex.DmRcu
{
    public static class StateEnumLocalize
    {
        public static string GetDisplayName(this StateEnum state)
        {
            switch (state)
            {
                case StateEnum.Unknown:
                    return DmsRS.StateEnumLocalize_GetDisplayName_Unknown;
                case StateEnum.Error:
                    return DmsRS.StateEnumLocalize_GetDisplayName_Error;
                case StateEnum.Warning:
                    return DmsRS.StateEnumLocalize_GetDisplayName_Warning;
                case StateEnum.Normal:
                    return DmsRS.StateEnumLocalize_GetDisplayName_Normal;
                // None maps to an empty string, so it shows nothing instead of a label.
                case StateEnum.None:
                    return String.Empty;
                // Any value outside the five named members, such as an integer cast to StateEnum,
                // throws instead of returning text.
                default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}

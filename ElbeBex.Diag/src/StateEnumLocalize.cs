/*
 * Turns each state value into its localized label from the resource strings, as an extension
 * method on the enum.
 */
using System;

namespace ElbeBex.Diag {
    public static class StateEnumLocalize {
        public static string GetDisplayName(this StateEnum state) {
            switch (state) {
                case StateEnum.Unknown:
                    return DiagRS.StateEnumLocalize_GeDisplayName_Unknown;
                case StateEnum.Ok:
                    return DiagRS.StateEnumLocalize_GeDisplayName_Ok;
                case StateEnum.Warning:
                    return DiagRS.StateEnumLocalize_GeDisplayName_Warning;
                case StateEnum.Alarm:
                    return DiagRS.StateEnumLocalize_GeDisplayName_Alarm;
                default:
                    // A value outside the four named members, such as a cast integer, throws
                    // instead of yielding a blank label.
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }
    }
}

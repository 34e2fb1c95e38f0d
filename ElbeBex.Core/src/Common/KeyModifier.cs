/*
 * Bit flags for hotkey modifier keys, combined with bitwise OR; for example, Ctrl | Shift gives 6.
 */
using System;

namespace ElbeBex.Core.Common
{
    /// <summary>
    /// Клавиши-модификаторы сочетания клавиш
    /// </summary>
    [Flags]
    public enum KeyModifier
    {
        None = 0,
        Alt = 1,
        Ctrl = 2,
        Shift = 4,
        Win = 8,
        NoRepeat = 16384
    }
}

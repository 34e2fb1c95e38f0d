/*
 * Holds a Complex, with a settable onReboot callback and an onChange event that each receive the
 * iCPX itself. The enums list the kits and the reserve types.
 */
using Tormeno.Net.Libs;
using System;

namespace Tormeno.Net.Driver.CPX
{
    public interface iCPX
    {
        Complex Complex { get; }
        /// <summary>
        /// This is a plain settable Action property, not an event, so assigning it replaces any
        /// handler set before.
        /// </summary>
        Action<iCPX> onReboot { get; set; }
        event Action<iCPX> onChange;
    }

    public enum eKit
    {
        Kit1,Kit2,Common,Unused
    }

    public enum eTypeOfReserve
    {
        Cold,Hot
    }
}

/*
 * A global action described by a GlobalActionDescription that carries its arguments as a Tuple.
 */
using System;

namespace Tormeno.Net.Desc.Profile
{
    public interface iGlobalAction
    {
        GlobalActionDescription Description { get; }
        Tuple Args { get; }

    }
}

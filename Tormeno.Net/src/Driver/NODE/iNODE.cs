/*
 * Node driver with a BroadcastNetEvent switch and a NetEvent that carries a path, the kind of
 * event and a uint.
 */
using System;

namespace Tormeno.Net.Driver.NODE
{
    /// <summary>
    /// No member equals 0, so a default eNodeEvent matches neither Plug nor Unplug.
    /// </summary>
    public enum eNodeEvent { Plug = 1, Unplug = 2 }

    public interface iNodeDriver
    {
        bool BroadcastNetEvent { get; set; }
        event Action<NetPath, eNodeEvent, uint> NetEvent;
    }
}

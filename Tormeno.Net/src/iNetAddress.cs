/*
 * Network address that can be saved into a transport frame, cloned and compared for equality. It
 * tells whether it is mail, echo, broadcast or resolved, and gives an int response time factor.
 */
using System;

namespace Tormeno.Net
{
    public interface iNetAddress : IEquatable<iNetAddress>
    {
        void save(Pkt.TransportFrame dest);

        bool IsMail { get; }
        bool IsEcho { get; }
        bool IsBroadcast { get; }
        iNetAddress clone();
        bool isResolved { get;  }
        int getResponseTimeFactor();
    }
}

/*
 * Named, disposable source of PacketTraceInfo notifications raised through onTrace.
 */
using System;

namespace Tormeno.Net
{
    public interface iTracer : IDisposable
    {
        string Name { get; }
        event Action<PacketTraceInfo> onTrace;
    }
}

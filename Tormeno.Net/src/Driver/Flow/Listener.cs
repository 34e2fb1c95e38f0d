/*
 * Exposes a read-only flow state with a change event for a flow listener; its Dispose and
 * getStatus bodies do nothing.
 */
using System;

namespace Tormeno.Net.Driver.Flow
{
    public class Listener : IDisposable
    {
        public Driver.eFlowState State { get; private set; }

        public event Action<Listener> onStateChanged;

        public void Dispose()
        {
        }

        public void getStatus()
        {
            
        }
    }
}

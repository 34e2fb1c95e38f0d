/*
 * Disposable flow sender whose Dispose does nothing, so disposing it releases nothing.
 */
using System;

namespace Tormeno.Net.Driver.Flow
{
    public class Sender : IDisposable
    {
        public void Dispose()
        {
        }
    }
}

/*
 * Implements iFlowService by throwing NotSupportedException from both factory methods, so no
 * Sender or Listener is created here.
 */
using System;

namespace Tormeno.Net.Driver.Flow
{
    public class Service : iFlowService
    {
        public Sender makeFlow()
        {
            throw new NotSupportedException();
        }

        public Listener makeListener()
        {
            throw new NotSupportedException();
        }
    }
}

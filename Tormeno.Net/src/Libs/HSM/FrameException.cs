/*
 * An exception type with only a parameterless constructor and no message.
 */
using System;

namespace Tormeno.Net.Libs.HSM
{
    public class FrameException : Exception
    {
        public FrameException() : base() { }
    }

}

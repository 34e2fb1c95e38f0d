/*
 * RtcDriver.WriteDateTime throws this when the device's sync method returns zero. It has the
 * standard constructors, including the protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet
{
    [Serializable]
    public class RtcSyncException : Exception
    {
        public RtcSyncException()
        {
        }

        public RtcSyncException(string message) : base(message)
        {
        }

        public RtcSyncException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RtcSyncException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}

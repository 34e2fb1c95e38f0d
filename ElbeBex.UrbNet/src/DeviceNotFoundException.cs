/*
 * Exception that GetDevice throws when a virtual path is still unknown after a ping. The protected
 * constructor lets serialization rebuild it, as the [Serializable] attribute expects.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet
{
    [Serializable]
    public class DeviceNotFoundException : Exception
    {
        public DeviceNotFoundException()
        {
        }

        public DeviceNotFoundException(string message) : base(message)
        {
        }

        public DeviceNotFoundException(string message, Exception inner) : base(message, inner)
        {
        }

        protected DeviceNotFoundException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }
    }
}

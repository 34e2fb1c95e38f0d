/*
 * RtcDriver.ReadDateTime throws this when the date read from the device cannot be converted. It
 * has the standard exception constructors, including the protected one used for serialization.
 */
using System;
using System.Runtime.Serialization;
namespace ElbeBex.UrbNet
{
    [Serializable]
    public class RtcDeviceTimeFormatException : Exception
    {
        public RtcDeviceTimeFormatException()
        {
        }

        public RtcDeviceTimeFormatException(string message) : base(message)
        {
        }

        public RtcDeviceTimeFormatException(string message, Exception inner) : base(message, inner)
        {
        }

        protected RtcDeviceTimeFormatException(
            SerializationInfo info,
            StreamingContext context) : base(info, context)
        {
        }
    }
}

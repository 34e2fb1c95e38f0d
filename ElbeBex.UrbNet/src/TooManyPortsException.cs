/*
 * Defines a serializable exception that adds no fields of its own, only the usual message and
 * inner exception.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {

  [Serializable]
  public class TooManyPortsException : Exception {
    public TooManyPortsException() { }
    public TooManyPortsException(string message) : base(message) { }
    public TooManyPortsException(string message, Exception inner) : base(message, inner) { }
    protected TooManyPortsException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

}

/*
 * Defines an exception that carries only a message and an optional inner exception, with the
 * protected constructor that standard serialization uses to rebuild an instance.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class BusyOperationException : Exception {
    public BusyOperationException() { }
    public BusyOperationException(string message) : base(message) { }
    public BusyOperationException(string message, Exception inner) : base(message, inner) { }
    protected BusyOperationException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

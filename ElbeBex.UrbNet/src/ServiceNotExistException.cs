/*
 * Defines an exception with the standard four constructors and no extra data, so this condition
 * can be caught by type alone.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class ServiceNotExistException : Exception {
    public ServiceNotExistException() { }
    public ServiceNotExistException(string message) : base(message) { }
    public ServiceNotExistException(string message, Exception inner) : base(message, inner) { }
    protected ServiceNotExistException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

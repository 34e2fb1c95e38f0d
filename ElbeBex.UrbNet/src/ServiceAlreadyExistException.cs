/*
 * Defines a serializable exception carrying just a message and an optional inner exception,
 * distinguished from other errors only by its type.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class ServiceAlreadyExistException : Exception {
    public ServiceAlreadyExistException() { }
    public ServiceAlreadyExistException(string message) : base(message) { }
    public ServiceAlreadyExistException(string message, Exception inner) : base(message, inner) { }
    protected ServiceAlreadyExistException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

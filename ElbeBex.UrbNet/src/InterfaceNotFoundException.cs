/*
 * Defines a plain exception type whose only distinction is its type, so callers can catch this
 * case apart from others; it is serializable.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class InterfaceNotFoundException : Exception {
    public InterfaceNotFoundException() { }
    public InterfaceNotFoundException(string message) : base(message) { }
    public InterfaceNotFoundException(string message, Exception inner) : base(message, inner) { }
    protected InterfaceNotFoundException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

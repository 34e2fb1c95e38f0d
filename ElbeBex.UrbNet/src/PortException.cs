/*
 * Defines a serializable exception type with only the standard constructors, so this error can be
 * caught separately.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {

  [Serializable]
  public class PortException : Exception {
    public PortException() { }
    public PortException(string message) : base(message) { }
    public PortException(string message, Exception inner) : base(message, inner) { }
    protected PortException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }

}

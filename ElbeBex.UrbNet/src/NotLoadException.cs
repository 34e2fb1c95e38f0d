/*
 * Defines a serializable exception that adds nothing beyond message and inner exception, letting
 * callers tell this failure apart by type.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class NotLoadException : Exception {
    public NotLoadException() { }
    public NotLoadException(string message) : base(message) { }
    public NotLoadException(string message, Exception inner) : base(message, inner) { }
    protected NotLoadException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

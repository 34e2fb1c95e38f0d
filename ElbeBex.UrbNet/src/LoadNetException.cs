/*
 * Defines an exception with the usual message, inner exception and serialization constructors and
 * no extra data, so callers can catch it by type.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class LoadNetException : Exception {
    public LoadNetException() { }
    public LoadNetException(string message) : base(message) { }
    public LoadNetException(string message, Exception inner) : base(message, inner) { }
    protected LoadNetException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
  }
}

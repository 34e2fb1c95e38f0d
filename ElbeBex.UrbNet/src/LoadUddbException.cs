/*
 * Defines an exception that can keep the full text gathered while loading, and that text replaces
 * the default string form of the exception.
 */
using System;
using System.Runtime.Serialization;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class LoadUddbException : Exception {
    public LoadUddbException() { }
    /// <summary>
    /// The second string is stored as LoadingTrace rather than as part of the message.
    /// </summary>
    public LoadUddbException(string message, string text) : base(message) { LoadingTrace = text; }
    public LoadUddbException(string message, Exception inner) : base(message, inner) { }
    protected LoadUddbException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }

    public string LoadingTrace { get; }

    /// <summary>
    /// When no trace was given, as with all the other constructors, the usual message and stack
    /// text are returned.
    /// </summary>
    public override string ToString() {
      return LoadingTrace ?? base.ToString();
    }

  }
}

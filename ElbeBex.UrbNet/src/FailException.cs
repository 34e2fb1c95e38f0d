/*
 * Defines an exception that can also carry the side an error came from and a result code, both of
 * types from the Tormeno.Net libraries.
 */
using System;
using System.Runtime.Serialization;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;

namespace ElbeBex.UrbNet {
  [Serializable]
  public class FailException : Exception {
    public eErrorSide ErrorSide { get; private set; }
    public ResultCode ResultCode { get; private set; }

    public FailException() { }
    public FailException(string message) : base(message) { }
    public FailException(string message, Exception inner) : base(message, inner) { }
    protected FailException(
    SerializationInfo info, StreamingContext context) : base(info, context) { }
    /// <summary>
    /// Only this constructor sets ErrorSide and ResultCode; every other constructor, including the
    /// serialization one, leaves both at their type defaults.
    /// </summary>
    public FailException(string message, eErrorSide errorSide, ResultCode resultCode) : base(message) { ErrorSide = errorSide; ResultCode = resultCode; }
  }
}

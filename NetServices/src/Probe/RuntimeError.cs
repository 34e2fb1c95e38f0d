using System;

namespace Net.Services.Drivers
{
  /// <summary>
  /// An error a driver met while running (not in answer to a call), passed on to its owner.
  /// </summary>
  public class RuntimeError
  {
    public RuntimeError(Exception exception)
    {
      Exception = exception;
    }

    public Exception Exception { get; }
  }
}

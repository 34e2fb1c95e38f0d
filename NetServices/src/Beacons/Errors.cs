namespace Net.Services.Errors
{
  /// <summary>
  /// Codes of the drivers' failures.
  /// </summary>
  public enum ErrorCode
  {
    None,
    Error,
    Timeout,
    DeviceError
  }
}

namespace Net.Services
{
  /// <summary>
  /// Task helpers of the library. The one caller (022 RdfConfigViewModel) only aliases the name
  /// and calls no member, so none is written.
  /// </summary>
  public static class TaskEx
  {
  }
}

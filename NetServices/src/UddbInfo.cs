namespace Net.Services
{
  /// <summary>
  /// What is known about the loaded device description database.
  /// </summary>
  public class UddbInfo
  {
    /// <summary>
    /// The database version as the database reports it (iUDDB.GetVersion), null when unknown.
    /// </summary>
    public string Version { get; set; }
  }
}

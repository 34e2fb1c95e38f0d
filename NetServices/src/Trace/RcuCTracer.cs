using System.Threading.Tasks;

namespace Net.Services.Trace
{
  /// <summary>
  /// Commands given to a beacon's remote control unit (global service "RcuC").
  /// </summary>
  public class RcuCTracer : TracerBase
  {
    public const string Service = "RcuC";

    public RcuCTracer(TracePublisher publisher) : base(publisher, Service)
    {
    }

    /// <summary>
    /// The action is named as the command (On, Off, ActivateKit1 ...).
    /// </summary>
    public Task TraceCommand(string user, string devicePath, ECommandEnum command)
    {
      return Trace(command.ToString(), user, devicePath);
    }

    public Task ResetWorkTime(string user, string devicePath)
    {
      return Trace(nameof(ResetWorkTime), user, devicePath);
    }
  }

  /// <summary>
  /// Control commands of a complex that the tools record.
  /// </summary>
  public enum ECommandEnum
  {
    On,
    Off,
    ActivateKit1,
    ActivateKit2,
    ActivateOff
  }
}

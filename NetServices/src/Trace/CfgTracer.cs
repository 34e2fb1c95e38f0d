using System.Threading.Tasks;

namespace Net.Services.Trace
{
  /// <summary>
  /// Changes of device configuration folders (global service "Cfg").
  /// </summary>
  public class CfgTracer : TracerBase
  {
    public const string Service = "Cfg";

    public CfgTracer(TracePublisher publisher) : base(publisher, Service)
    {
    }

    public Task ComplexFolderApply(string user, string devicePath)
    {
      return Trace(nameof(ComplexFolderApply), user, devicePath);
    }

    /// <summary>
    /// Record <paramref name="param"/> at <paramref name="recordPath"/> of the folder was changed.
    /// </summary>
    public Task ComplexFolderUpdateRecord(string user, string devicePath, string param, string recordPath)
    {
      return Trace(nameof(ComplexFolderUpdateRecord), user, devicePath, Arg("param", param), Arg("path", recordPath));
    }
  }
}

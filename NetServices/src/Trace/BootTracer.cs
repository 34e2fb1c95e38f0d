using System.Threading.Tasks;

namespace Net.Services.Trace
{
  /// <summary>
  /// Firmware loader actions (global service "Boot"). Unlike the other tracers the device path
  /// comes first, as the loader calls them.
  /// </summary>
  public partial class BootTracer : TracerBase
  {
    public const string Service = "Boot";

    public BootTracer(TracePublisher publisher) : base(publisher, Service)
    {
    }

    public Task Burn(string devicePath, string user, int imageId)
    {
      return Trace(nameof(Burn), user, devicePath, Arg("imageId", imageId));
    }

    public Task Format(string devicePath, string user)
    {
      return Trace(nameof(Format), user, devicePath);
    }

    public Task RebootToBootloaderMode(string devicePath, string user)
    {
      return Trace(nameof(RebootToBootloaderMode), user, devicePath);
    }

    public Task RebootToWorkMode(string devicePath, string user)
    {
      return Trace(nameof(RebootToWorkMode), user, devicePath);
    }

    public Task Remove(string devicePath, string user, int imageId)
    {
      return Trace(nameof(Remove), user, devicePath, Arg("imageId", imageId));
    }
  }
}

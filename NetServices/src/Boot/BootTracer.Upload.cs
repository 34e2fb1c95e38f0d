using System.Threading.Tasks;
using Net.Services.Drivers.Boot;

namespace Net.Services.Trace
{
  public partial class BootTracer
  {
    /// <summary>
    /// The image <paramref name="header"/> was uploaded under <paramref name="imageId"/>.
    /// </summary>
    public Task Upload(string devicePath, string user, int imageId, ImageHeaderEx header)
    {
      return Trace(nameof(Upload), user, devicePath, Arg("imageId", imageId), Arg("soft", header.SoftName),
        Arg("version", ImageHeaderEx.ToVersion(header.SoftVersion)));
    }
  }
}

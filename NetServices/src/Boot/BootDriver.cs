using System;
using System.Threading.Tasks;
using Net.Services.Drivers.Boot;
using Tormeno.Net.Desc;

namespace Net.Services.Boot
{
  /// <summary>
  /// The firmware loader (BOOT interface) of a device in bootloader mode. Each step is one method
  /// of the loader; a result other than OK fails the step with <see cref="BootException"/>.
  /// <c>progress</c> gets the step's percent done.
  /// </summary>
  public interface IBootDriver : IDisposable
  {
    string DevicePath { get; }

    /// <summary>
    /// Asks the loader whether the image fits the board (signature, revisions).
    /// </summary>
    Task CheckImageCompatibility(ImageHeaderEx header);

    /// <summary>
    /// Erases the loader's image storage.
    /// </summary>
    Task Format(Action<int> progress = null);

    /// <summary>
    /// What the loader holds under the id; an absent image is a result, not a failure.
    /// </summary>
    Task<BootImageInfo> GetImageInfo(int imageId);

    Task Remove(int imageId, string password, Action<int> progress = null);

    /// <summary>
    /// Sends the image's header, then its body in chunks.
    /// </summary>
    Task Upload(int imageId, string password, ImageFile file, Action<int> progress = null);

    /// <summary>
    /// The loader checks the uploaded image.
    /// </summary>
    Task Test(int imageId, Action<int> progress = null);

    /// <summary>
    /// The loader writes the image as the device's work image.
    /// </summary>
    Task Burn(int imageId, Action<int> progress = null);

    /// <summary>
    /// Restarts the device: into the loader again when <paramref name="bootloader"/>, else into
    /// its work image.
    /// </summary>
    Task Reboot(bool bootloader);
  }

  public static class BootHelper
  {
    public const string InterfaceName = "BOOT";

    /// <summary>
    /// The loader of the device at <paramref name="path"/>. The device need not be in bootloader
    /// mode yet: the interface is opened at each call.
    /// </summary>
    public static Task<IBootDriver> GetBoot(this IUrbHost host, string path)
    {
      var net = host.IoC.Resolve<IUddbNetService>();
      return Task.FromResult<IBootDriver>(new BootDriver(net, path));
    }
  }
}

namespace Net.Services.Drivers.Boot
{
  using Net.Services.Boot;

  public class BootDriver : IBootDriver
  {
    /// <summary>
    /// Bytes of the body sent per uploadData (a variable array carries at most 255 items).
    /// </summary>
    public const int ChunkSize = 128;

    public const int Timeout = 3000;

    /// <summary>
    /// Timeout of the steps that work the flash memory (format, remove, test, burn).
    /// </summary>
    public const int LongTimeout = 300000;

    private readonly BootRemote _remote;

    public BootDriver(IUddbNetService net, string path)
    {
      _remote = new BootRemote(net, path, BootHelper.InterfaceName);
    }

    public string DevicePath => _remote.DevicePath;

    public async Task CheckImageCompatibility(ImageHeaderEx header)
    {
      Check("checkImage", await _remote.Call("checkImage", a => header.Save(a["header"]), Timeout).ConfigureAwait(false));
    }

    public Task Format(Action<int> progress = null)
    {
      return Step("format", null, progress);
    }

    public async Task<BootImageInfo> GetImageInfo(int imageId)
    {
      var ret = await _remote.Call("getImageInfo", a => a["image"].SetLong(imageId), Timeout).ConfigureAwait(false);
      var info = new BootImageInfo { Rc = (EResultEnum)ret.getItem("rc").AsLong() };
      if (info.Rc == EResultEnum.OK)
        info.Header = ReadHeader(ret.getItem("header"));
      return info;
    }

    public Task Remove(int imageId, string password, Action<int> progress = null)
    {
      return Step("remove", a =>
      {
        a["image"].SetLong(imageId);
        a["password"].Value = password ?? string.Empty;
      }, progress);
    }

    public async Task Upload(int imageId, string password, ImageFile file, Action<int> progress = null)
    {
      progress?.Invoke(0);
      Check("uploadBegin", await _remote.Call("uploadBegin", a =>
      {
        a["image"].SetLong(imageId);
        a["password"].Value = password ?? string.Empty;
        file.Header.Save(a["header"]);
      }, Timeout).ConfigureAwait(false));

      long total = file.Header.DeflatedSize;
      long offset = 0;
      var buffer = new byte[ChunkSize];
      int count;
      while ((count = file.Read(buffer, 0, buffer.Length)) > 0)
      {
        var at = offset;
        var n = count;
        Check("uploadData", await _remote.Call("uploadData", a =>
        {
          a["image"].SetLong(imageId);
          a["offset"].SetLong(at);
          var data = (ArrayInstance)a["data"];
          data.Length = n;
          for (var i = 0; i < n; i++)
            data.getItem(i).SetLong(buffer[i]);
        }, Timeout).ConfigureAwait(false));
        offset += count;
        progress?.Invoke((int)(offset * 100 / total));
      }
      progress?.Invoke(100);
    }

    public Task Test(int imageId, Action<int> progress = null)
    {
      return Step("test", a => a["image"].SetLong(imageId), progress);
    }

    public Task Burn(int imageId, Action<int> progress = null)
    {
      return Step("burn", a => a["image"].SetLong(imageId), progress);
    }

    public async Task Reboot(bool bootloader)
    {
      Check("reboot", await _remote.Call("reboot", a => a["bootloader"].SetLong(bootloader ? 1 : 0), Timeout).ConfigureAwait(false));
    }

    /// <summary>
    /// One method that works the flash: 0 % when sent, 100 % when the loader answers OK.
    /// </summary>
    private async Task Step(string method, Action<Tormeno.Net.Desc.Tuple> fill, Action<int> progress)
    {
      progress?.Invoke(0);
      Check(method, await _remote.Call(method, fill, LongTimeout).ConfigureAwait(false));
      progress?.Invoke(100);
    }

    private static void Check(string method, Instance ret)
    {
      var rc = (EResultEnum)ret.AsLong();
      if (rc != EResultEnum.OK)
        throw new BootException(rc, method);
    }

    private static ImageHeaderEx ReadHeader(Instance header)
    {
      var result = new ImageHeaderEx
      {
        SoftName = (string)header.getItem("softName").Value,
        SoftVersion = (uint)header.getItem("softVersion").AsLong(),
        BoardSignature = (string)header.getItem("boardSignature").Value,
        DeflatedSize = (uint)header.getItem("deflatedSize").AsLong(),
        Timestamp = (uint)header.getItem("timestamp").AsLong()
      };
      var revisions = header.getItem("boardRevisions");
      result.BoardRevisionList = new ushort[revisions.ItemsCount];
      for (var i = 0; i < revisions.ItemsCount; i++)
        result.BoardRevisionList[i] = (ushort)revisions.getItem(i).AsLong();
      return result;
    }

    public void Dispose()
    {
      _remote.Dispose();
    }
  }
}

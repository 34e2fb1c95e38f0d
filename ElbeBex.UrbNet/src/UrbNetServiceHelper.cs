/*
 * Builds a display name for a device path. It first tries the infra device map service, joining
 * its names with " • ". Next it uses the device map's display name, and it falls back to the path
 * itself.
 */
using System;
using System.Threading.Tasks;

namespace ElbeBex.UrbNet
{
  public static class UrbNetServiceHelper
  {
    public static async Task<string> GetDeviceFullName(this IUrbNetService stc, string virtualPath)
    {
      // Try csdk library device info
      var names = await UrbNetService.Instance.CreateService<IInfraDeviceMapService>().GetDeviceFullName(virtualPath);
      if (names != null) return string.Join(" • ", names);


      // Try inside device map
      DeviceInfo deviceInfo = await UrbNetHelper.GetMap(UrbNetService.Instance).GetDevice(virtualPath);

      return deviceInfo?.DisplayName ?? virtualPath;
    }
  }
}

using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using ElbeBex.Core;
using ElbeBex.DeviceBrowser;
using ElbeBex.UrbNet;
using Tormeno.Net;

namespace Tests.Shared
{
  /// <summary>A device tool's link asked by the device browser whether it is offered for a device.</summary>
  public static class DeviceLinks
  {
    /// <summary>
    /// link.CheckDevice for the device the net's map knows at path, the root user logged in with the
    /// permission. The link's constructor loads its icons into the WPF application, which does not
    /// run here: the link is made without it and given the user service in the field the
    /// constructor sets (authField), and whatever else it sets (fill).
    /// </summary>
    public static bool offered<T>(iVirtualNet net, string path, UserPermission permission, string authField = "_userManager", Action<T> fill = null) where T : IDeviceAppLink
    {
      var folder = Path.Combine(Path.GetTempPath(), "links-" + Guid.NewGuid().ToString("N"));
      Directory.CreateDirectory(folder);
      try
      {
        using var auth = new AuthService(new AuthRepository(new TestAppInfo(folder)), new[] { permission });
        auth.ForceLogin(AuthService.RootUserName);
        var link = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        typeof(T).GetField(authField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(link, auth);
        fill?.Invoke(link);
        return link.CheckDevice(new DeviceInfo(net.Map.getDevice(new NetPath(path))));
      }
      finally
      {
        Directory.Delete(folder, true);
      }
    }
  }
}

/*
 * Answers queries about a device's interfaces. It finds the device by virtual path through the map
 * service of the UrbNetService singleton, then reads interface descriptions from the library of
 * the network given at construction. Interface lists give name, title and text, and element lists
 * give properties followed by methods.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net;
using Tormeno.Net.Desc;
using NLog;

namespace ElbeBex.UrbNet {

  public class UddbInfoService : DispatcherObject, IUddbInfoService {

    private readonly iVirtualNet _defaultNet;
    private readonly Logger _logger = LogManager.GetCurrentClassLogger();

    public UddbInfoService(iVirtualNet defaultNet) {
      _defaultNet = defaultNet;
    }

    public async Task<DeviceInterfaceInfo[]> GetDeviceInterfaces(string virtualPath) {
      IDeviceMapService net = UrbNetHelper.GetMap(UrbNetService.Instance);
      var device = await net.GetDevice(virtualPath);

      // Each entry of ImplementIfc is resolved together with the device's Vid, and the result is
      // cast to iEntity to read its descriptive fields.
      return device.ImplementIfc
        .Select(a => _defaultNet.Library.getInterface(device.Vid, a))
        .Select(a => new DeviceInterfaceInfo(((iEntity)a).Name, ((iEntity)a).Title, ((iEntity)a).Text))
        .ToArray();
    }

    public async Task<InterfaceElementInfo[]> GetInterfaceItems(string virtualPath, string interfaceName) {
      IDeviceMapService net = UrbNetHelper.GetMap(UrbNetService.Instance);
      var device = await net.GetDevice(virtualPath);

      iInterface iface = _defaultNet.Library.getInterface(device.Vid, interfaceName);

      // Properties come first, then methods, each in the order the interface lists them.
      return iface.Properties.Items.Select(a => new InterfaceElementInfo(a))
        .Concat(iface.Methods.Items.Select(a => new InterfaceElementInfo(a)))
        .ToArray();
    }

    #region DISPIZABLE

    public bool IsDisposed { get; set; }

    /// <summary>
    ///   Безопасное высвобожднение ресурсов
    /// </summary>
    public Task DisposeAsync() {
      return Task.Factory.StartNew(() => {
        return;
      });
    }

    public Task DisposeOnceAsync() {
      // The flag is set at once, before the returned task runs.
      IsDisposed = true;
      return Task.Factory.StartNew(() => {
        return;
      });
    }

    #endregion

  }

}

/*
 * Supplies a single cached UddbInfoService built over the default network passed on the first
 * Create call. The base class builds it on the network dispatcher, and later calls reuse it.
 */
using Tormeno.Net;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Фабрика для создания сервиса 
  /// </summary>
  public class UddbInfoFactory : SingletonNetThreadServiceFactory<IUddbInfoService> {
    protected override IUddbInfoService InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice) {
      return new UddbInfoService(defaultNet);
    }
  }

}

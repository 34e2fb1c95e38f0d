using System;
using Tormeno.Net;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Прородитель серверов, реализующих' INetService' в потоке 'IUrbNetService'
  /// </summary>
  /// <typeparam name="T">Тип создаваемого сервиса</typeparam>
  public abstract class NetThreadServiceFactory<T> : ServiceFactoryBase<T> where T : class, INetService {

    protected abstract T InternalCreateService(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice);

    /// <summary>
    ///   Создает сервис
    /// </summary>
    /// <param name="urbNet">Урб-среда</param>
    /// <param name="defaultNet">Сеть доступа сервиса</param>
    /// <param name="netUser">Сетевой пользователь данного сервиса</param>
    /// <param name="clientDevice">Сетевое устройство, представляющее данный сервис</param>
    public override INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice) {
      // The service is built synchronously on the net dispatcher thread, so the service
      // constructor runs on the thread that owns the net objects. A new instance is created on
      // every call.
      return (INetService)urbNet.Dispatcher.Invoke(new Func<IUrbNetService, iVirtualNet, iUser, VirtualDevice, T>(InternalCreateService), urbNet, defaultNet, netUser, clientDevice);
    }

  }

}

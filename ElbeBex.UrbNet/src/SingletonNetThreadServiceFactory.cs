using System;
using Tormeno.Net;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Прородитель фабрик, реализующих' INetService' в потоке 'IUrbNetService'. Обеспечивает единсивенность экземпляра для конкретного кэширования
  /// </summary>
  /// <typeparam name="T">Тип создаваемого сервиса</typeparam>
  public abstract class SingletonNetThreadServiceFactory<T> : ServiceFactoryBase<T> where T : class, INetService {

    private T _service;

    protected abstract T InternalCreateServiceOnce(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice);

    /// <summary>
    ///   Создает сервис
    /// </summary>
    /// <param name="urbNet">Урб-среда</param>
    /// <param name="defaultNet">Сеть доступа сервиса</param>
    /// <param name="netUser">Сетевой пользователь данного сервиса</param>
    /// <param name="clientDevice">Сетевое устройство, представляющее данный сервис</param>
    public override INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice) {
      // The first call creates the service and caches it; later calls return it and ignore their
      // arguments. The check is not locked, so concurrent first calls can create two instances.
      if (_service == null) _service = (T)urbNet.Dispatcher.Invoke(new Func<IUrbNetService, iVirtualNet, iUser, VirtualDevice, T>(InternalCreateServiceOnce), urbNet, defaultNet, netUser, clientDevice);
      return _service;
    }

    /// <summary>
    ///   Высвобождает упрвляемые ресурсы
    /// </summary>
    public override System.Threading.Tasks.Task DisposeAsync() {
      // Disposes the cached service instead of the factory. With no service yet, a completed task
      // is returned and IsDisposed stays false.
      return _service?.DisposeAsync() ?? System.Threading.Tasks.Task.FromResult(true);
    }

  }

}

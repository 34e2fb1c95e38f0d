using System;
using System.Reactive.Disposables;
using System.Threading.Tasks;
using Tormeno.Net;

namespace ElbeBex.UrbNet {

  /// <summary>
  ///   Базовый класс для реализации класса фабрики
  /// </summary>
  public abstract class ServiceFactoryBase<T> : INetServiceFactory where T : class, INetService {

    public abstract INetService Create(IUrbNetService urbNet, iVirtualNet defaultNet, iUser netUser, VirtualDevice clientDevice);

    public Type ServiceType { get { return typeof(T); } }

    #region DISIZANBLE

    /// <summary>
    /// Set only by the default DisposeAsync; overrides may leave it unchanged.
    /// </summary>
    public bool IsDisposed { get; set; }

    /// <summary>
    ///   Безопасно высвобождает не управляемые ресурсы
    /// </summary>
    public virtual Task DisposeAsync() {
      // The flag is set on a pool thread when the task runs, not when this method returns.
      return Task.Factory.StartNew(() => {
        IsDisposed = true;
      });
    }

    #endregion
  }

}

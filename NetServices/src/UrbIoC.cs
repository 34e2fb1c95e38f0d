using System;
using System.Collections.Generic;
using System.Linq;

namespace Net.Services
{
  /// <summary>
  /// Thread-safe type-to-instance container of an <see cref="UrbHost"/>.
  /// </summary>
  public class UrbIoC : IUrbIoC, IDisposable
  {
    private readonly Dictionary<Type, object> _services = new Dictionary<Type, object>();
    private readonly object _sync = new object();

    public T Resolve<T>()
    {
      T service;
      if (!TryResolve(out service))
        throw new InvalidOperationException(string.Format("Service {0} is not registered", typeof(T).FullName));
      return service;
    }

    public bool TryResolve<T>(out T service)
    {
      lock (_sync)
      {
        object found;
        if (_services.TryGetValue(typeof(T), out found))
        {
          service = (T)found;
          return true;
        }
      }
      service = default(T);
      return false;
    }

    public void Register<T>(T service)
    {
      lock (_sync)
      {
        _services[typeof(T)] = service;
      }
    }

    /// <summary>
    /// Returns the registered service, or registers the one <paramref name="create"/> makes; the
    /// factory runs under the lock, so one instance is ever made per type.
    /// </summary>
    public T GetOrAdd<T>(Func<T> create)
    {
      lock (_sync)
      {
        object found;
        if (_services.TryGetValue(typeof(T), out found))
          return (T)found;
        var service = create();
        _services[typeof(T)] = service;
        return service;
      }
    }

    /// <summary>
    /// Disposes every disposable service the container holds, except the ones it was handed from
    /// outside in <paramref name="keep"/>.
    /// </summary>
    public void Dispose(params object[] keep)
    {
      object[] services;
      lock (_sync)
      {
        services = _services.Values.ToArray();
        _services.Clear();
      }
      foreach (var d in services.Where(a => !keep.Contains(a)).OfType<IDisposable>())
        d.Dispose();
    }

    public void Dispose()
    {
      Dispose(new object[0]);
    }
  }
}

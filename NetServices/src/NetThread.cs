using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Net.Services
{
  /// <summary>
  /// Runs work on the thread that owns the net (<see cref="IUddbNetService.Factory"/>), or inline
  /// when the caller already is that thread or the service has no factory yet.
  /// </summary>
  internal static class NetThread
  {
    private static readonly ConcurrentDictionary<TaskFactory, int> _threadIds = new ConcurrentDictionary<TaskFactory, int>();

    public static Task<T> RunAsync<T>(IUddbNetService net, Func<T> func)
    {
      var factory = net.Factory;
      if (factory == null || IsNetThread(factory))
      {
        try
        {
          return Task.FromResult(func());
        }
        catch (Exception ex)
        {
          return Task.FromException<T>(ex);
        }
      }
      return factory.StartNew(() =>
      {
        _threadIds[factory] = Environment.CurrentManagedThreadId;
        return func();
      });
    }

    public static Task RunAsync(IUddbNetService net, Action action)
    {
      return RunAsync(net, () => { action(); return true; });
    }

    /// <summary>
    /// Blocks until the net thread has run <paramref name="func"/>; its exception is rethrown as
    /// is.
    /// </summary>
    public static T Invoke<T>(IUddbNetService net, Func<T> func)
    {
      return RunAsync(net, func).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Lets the net thread make itself known, so that a later call made on it runs inline instead
    /// of waiting for itself.
    /// </summary>
    public static void Learn(IUddbNetService net)
    {
      var factory = net.Factory;
      if (factory != null && !_threadIds.ContainsKey(factory))
        factory.StartNew(() => _threadIds[factory] = Environment.CurrentManagedThreadId);
    }

    private static bool IsNetThread(TaskFactory factory)
    {
      int id;
      return _threadIds.TryGetValue(factory, out id) && id == Environment.CurrentManagedThreadId;
    }
  }
}

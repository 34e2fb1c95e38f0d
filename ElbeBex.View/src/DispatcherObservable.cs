// Stand-in for the dispatcher operators of System.Reactive (its DispatcherObservable), which the package
// ships only in its net6.0-windows10.0.19041 build; the parts target net10.0-windows and get its plain
// net6.0 build. Observing on a dispatcher is observing on that dispatcher's synchronization context. One copy here serves every
// part that references ElbeBex.View.
using System.Windows.Threading;

namespace System.Reactive.Linq
{
    public static class DispatcherObservable
    {
        /// <summary>Notifications are delivered on the given dispatcher.</summary>
        public static IObservable<TSource> ObserveOn<TSource>(this IObservable<TSource> source, Dispatcher dispatcher)
        {
            return source.ObserveOn(new DispatcherSynchronizationContext(dispatcher));
        }

        /// <summary>Notifications are delivered on the dispatcher of the calling thread.</summary>
        public static IObservable<TSource> ObserveOnDispatcher<TSource>(this IObservable<TSource> source)
        {
            return source.ObserveOn(Dispatcher.CurrentDispatcher);
        }
    }
}

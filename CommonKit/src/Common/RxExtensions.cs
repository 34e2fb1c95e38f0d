/*
 * Adds a time-windowed buffer operator for Rx streams. Each subscription keeps its own queue of
 * arrival-stamped values, trims it whenever a value arrives, and emits a copy of what remains.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;

namespace CommonKit
{
    public static class RxExtensions
    {
        /// <summary>
        /// On every value, pushes the list of values received within the last <paramref name="window"/>
        /// (oldest first), the new one included.
        /// </summary>
        public static IObservable<IList<T>> RollingBuffer<T>(this IObservable<T> source, TimeSpan window)
        {
            return Observable.Create<IList<T>>(observer =>
            {
                // Each subscriber gets its own queue, so two subscribers never share or trim each
                // other's items.
                var items = new Queue<KeyValuePair<DateTime, T>>();
                return source.Subscribe(value =>
                {
                    // Values are timed by arrival in UTC. Old items are removed only when a new
                    // value comes in, never on a timer.
                    var now = DateTime.UtcNow;
                    IList<T> snapshot;
                    lock (items)
                    {
                        items.Enqueue(new KeyValuePair<DateTime, T>(now, value));
                        while (now - items.Peek().Key > window) items.Dequeue();
                        // With a 10 s window and values arriving at 0, 4 and 12 s, the 0 s item is
                        // dropped at 12 s (12 > 10), giving [v4, v12].
                        snapshot = items.Select(a => a.Value).ToList();
                    }
                    // The copy is pushed outside the lock, so a slow observer does not hold up
                    // trimming on other threads.
                    observer.OnNext(snapshot);
                }, observer.OnError, observer.OnCompleted);
            });
        }
    }
}

/*
 * Fans one source of items out to many RttStreams keyed by id. The collection is itself an
 * observer and forwards each item, error and completion through an internal Subject to every
 * stream added so far; each stream pulls its own number from the item. A lock guards the
 * dictionary for adding, listing and lookup. Completion or Dispose completes the subject, which
 * disposes each subscribed stream, and then clears the dictionary.
 */
namespace ElbeBex.Core.Common
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;

    public class ObserverRttStreamCollection<T> : IRttStreamCollection, IDisposable, IObserver<T>
    {
        private readonly Dictionary<string, ObserverRttStream<T>> _streams = new Dictionary<string, ObserverRttStream<T>>();
        private readonly object _sync = new object();
        private readonly Subject<T> _valueObserver = new Subject<T>();

        public ObserverRttStream<T> AddStream(Func<T, double> valueGetter, double absoluteMin, double absoluteMax, string description, string title, string id, string limitFormatString, string valueFormatString, RttLimits limits = null, double overflowPercent = 0.2)
        {
            lock (this._sync)
            {
                var stream = new ObserverRttStream<T>(valueGetter, absoluteMin, absoluteMax, description, title, id, limitFormatString, valueFormatString, limits, overflowPercent);
                // Dictionary.Add throws on a duplicate id before the stream is subscribed.
                this._streams.Add(id, stream);
                ((_valueObserver)).Subscribe(stream);
                return stream;
            }
        }

        public void Dispose()
        {
            ((_valueObserver)).OnCompleted();
            lock (this._sync)
            {
                this._streams.Clear();
            }
        }

        public IEnumerable<IRttStream> AllStreams
        {
            get
            {
                lock (this._sync)
                {
                    // Returns a copied array so callers can enumerate it without holding the lock.
                    return (IRttStream[])this._streams.Values.ToArray();
                }
            }
        }

        public IRttStream GetStream(string id)
        {
            ObserverRttStream<T> result = null;
            lock (this._sync)
            {
                // An unknown id leaves result null.
                _streams.TryGetValue(id, out result);
            }
            return result;
        }

        public void OnNext(T value)
        {
            ((_valueObserver)).OnNext(value);
        }

        public void OnError(Exception error)
        {
            ((_valueObserver)).OnError(error);
        }

        public void OnCompleted()
        {
            Dispose();
        }
    }
}

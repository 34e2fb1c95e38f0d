/*
 * The constructor starts polling on a thread-pool task. Loop waits dueTime, then repeatedly calls
 * Poll and waits period, and ManualUpdate starts an extra Poll on its own task. Both paths share
 * one cancellation source and a one-slot semaphore, so a manual poll waits while another poll is
 * running. Dispose cancels the source and completes the subject, and a poll that finishes after
 * that publishes nothing.
 */
using System;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;

namespace CommonKit
{
    /// <summary>
    /// Polls a callback: first after dueTime, then every period, until disposed or cancelled.
    /// Each result, or the exception the callback gave, is pushed as a Sample to the subscribers.
    /// While IsEnabled is false the polls are skipped. Polls never overlap.
    /// </summary>
    public class CallbackSampler<T> : IObservable<Sample<T>>, IDisposable
    {
        private readonly Func<Task<T>> _callback;
        private readonly Subject<Sample<T>> _subject = new Subject<Sample<T>>();
        private readonly CancellationTokenSource _cts;
        /// <summary>
        /// One slot means at most one callback runs at a time, whether it came from the loop or
        /// from ManualUpdate.
        /// </summary>
        private readonly SemaphoreSlim _pollLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// This is an int so Interlocked and Volatile can act on it as a flag: 0 means live, 1
        /// means disposed.
        /// </summary>
        private int _disposed;

        public CallbackSampler(TimeSpan period, Func<Task<T>> callback)
            : this(period, period, callback, CancellationToken.None)
        {
        }

        public CallbackSampler(TimeSpan dueTime, TimeSpan period, Func<Task<T>> callback)
            : this(dueTime, period, callback, CancellationToken.None)
        {
        }

        public CallbackSampler(TimeSpan dueTime, TimeSpan period, Func<Task<T>> callback, CancellationToken cancel)
        {
            _callback = callback ?? throw new ArgumentNullException(nameof(callback));
            // Because the source is linked to the caller's token, cancelling that token stops
            // polling just as Dispose does, but subscribers receive no OnCompleted.
            _cts = CancellationTokenSource.CreateLinkedTokenSource(cancel);
            var token = _cts.Token;
            Task.Run(() => Loop(dueTime, period, token));
        }

        public bool IsEnabled { get; set; } = true;

        /// <summary>
        /// Polls once now, out of turn.
        /// </summary>
        public void ManualUpdate()
        {
            // After Dispose no new poll is started, though one started just before can still reach
            // the semaphore.
            if (Volatile.Read(ref _disposed) != 0) return;
            var token = _cts.Token;
            Task.Run(() => Poll(token));
        }

        private async Task Loop(TimeSpan dueTime, TimeSpan period, CancellationToken token)
        {
            try
            {
                await Task.Delay(dueTime, token).ConfigureAwait(false);
                while (!token.IsCancellationRequested)
                {
                    // Poll is awaited before the delay starts, so period runs from the end of one
                    // poll. With period 5 s and a 2 s callback, polls start about 7 s apart. While
                    // disabled, the loop keeps ticking without polling.
                    if (IsEnabled) await Poll(token).ConfigureAwait(false);
                    await Task.Delay(period, token).ConfigureAwait(false);
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        private async Task Poll(CancellationToken token)
        {
            try
            {
                // If cancellation arrives while waiting, this returns without taking the slot, so
                // the finally that releases it is never reached.
                await _pollLock.WaitAsync(token).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                return;
            }
            try
            {
                Sample<T> sample;
                try
                {
                    sample = new Sample<T>(await _callback().ConfigureAwait(false));
                }
                catch (Exception ex)
                {
                    sample = new Sample<T>(ex);
                }
                // Results that arrive after cancellation are dropped. The ObjectDisposedException
                // catch covers an OnNext that races with Dispose disposing the subject.
                if (!token.IsCancellationRequested) _subject.OnNext(sample);
            }
            catch (ObjectDisposedException)
            {
            }
            finally
            {
                _pollLock.Release();
            }
        }

        public IDisposable Subscribe(IObserver<Sample<T>> observer) => _subject.Subscribe(observer);

        public void Dispose()
        {
            // Exchange lets only the first Dispose call do the work, even with concurrent callers.
            if (Interlocked.Exchange(ref _disposed, 1) != 0) return;
            _cts.Cancel();
            _subject.OnCompleted();
            _subject.Dispose();
        }
    }
}

/*
 * Throttles bursts of exceptions into periodic reports. OnError counts each exception and pushes
 * it into a subject that is sampled at a fixed interval, so the callback gets at most one
 * exception per interval, together with the count seen so far. The counter is then reset.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;

namespace ElbeBex.Rdf
{
	public class ErrorSampleStream: IDisposable
	{
		private readonly OnErrorDeleagte _onError;
		private readonly Subject<Exception> _subject = new Subject<Exception>();
		
		private int _counter;
		private readonly IDisposable _subscribe;

		public delegate void OnErrorDeleagte(int count, Exception value);

		public ErrorSampleStream(TimeSpan sampleInterval, OnErrorDeleagte onError)
		{
			this._onError = onError;
			// Sample passes on only the latest exception of each interval, and emits nothing for
			// an interval with no errors.
			_subscribe = _subject.Sample(sampleInterval).Subscribe(Publish);
		}

		private void Publish(Exception exception)
		{
			var cnt = Thread.VolatileRead(ref _counter);
			_onError.Invoke(cnt, exception);
			Interlocked.Exchange(ref _counter, 0);
		}
		public void OnError(Exception ex)
		{
			Interlocked.Increment(ref _counter);
			_subject.OnNext(ex);
		}

		public void Dispose()
		{
			_subject.Dispose();
			_subscribe.Dispose();
		}
	}
}

using System;
using System.Reactive.Subjects;

namespace CommonKit
{
    /// <summary>
    /// An observable that also holds its latest value.
    /// </summary>
    public interface IObservableValue<out T> : IObservable<T>
    {
        T Value { get; }
    }

    /// <summary>
    /// Value is the last one pushed; subscribers receive the values pushed after they subscribe.
    /// </summary>
    public class ObservableValue<T> : IObservableValue<T>, IObserver<T>, IDisposable
    {
        private readonly Subject<T> _subject = new Subject<T>();
        private T _value;

        public ObservableValue()
        {
        }

        public ObservableValue(T value)
        {
            _value = value;
        }

        public T Value => _value;

        public void OnNext(T value)
        {
            _value = value;
            _subject.OnNext(value);
        }

        public void OnError(Exception error) => _subject.OnError(error);

        public void OnCompleted() => _subject.OnCompleted();

        public IDisposable Subscribe(IObserver<T> observer) => _subject.Subscribe(observer);

        public void Dispose() => _subject.Dispose();
    }
}

/*
 * Lets an RttStream act as an Rx observer: the supplied getter turns each received item into a
 * number, which becomes the stream's new value, and completion disposes the stream.
 */
namespace ElbeBex.Core.Common
{
    using System;

    public class ObserverRttStream<T> : RttStream, IObserver<T>
    {
        private readonly Func<T, double> _valueGetter;

        public ObserverRttStream(Func<T, double> valueGetter, double absoluteMin, double absoluteMax, string description, string title, string id, string limitFormatString, string valueFormatString,
            RttLimits limits = null, double overflowPercent = 0.2)
            : base(absoluteMin, absoluteMax, description, title, id, limitFormatString, valueFormatString, limits, overflowPercent)
        {
            _valueGetter = valueGetter;
        }

        public void OnNext(T value)
        {
            try
            {
                var newValue = this._valueGetter(value);
                base.UpdateValue(newValue);
            }
            catch (Exception)
            {
                // If the getter or the value update throws, the exception is swallowed and the
                // state becomes Unknown.
                this.SetUnknownState();
            }
        }

        /// <summary>
        /// Errors are ignored, so the stream keeps its last value and state.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
            Dispose();
        }
    }
}

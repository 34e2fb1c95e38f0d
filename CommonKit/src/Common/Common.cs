using System;

namespace CommonKit
{
    /// <summary>
    /// Progress report of a long operation: a message and, where known, the done part (0..1).
    /// </summary>
    public delegate void ProgressCallback(string message, double? progress = null);

    /// <summary>
    /// The names after Connected are the same states under the names some tools use: a device
    /// that is On is Connected, one that answers no more is Degraded (Connecting again), Lost or
    /// Off or Silent is None.
    /// </summary>
    public enum ConnectionState
    {
        None,
        Disconnected,
        Connecting,
        Connected,
        Off = None,
        On = Connected,
        Degraded = Connecting,
        Lost = None,
        Silence = None,
        Avalable = Connected,
        Link = Connecting,
    }

    /// <summary>
    /// One polled value, or the error that the poll gave instead.
    /// </summary>
    public class Sample<T>
    {
        public Sample(T value)
        {
            Value = value;
        }

        public Sample(Exception error)
        {
            Error = error ?? throw new ArgumentNullException(nameof(error));
        }

        public T Value { get; }

        public Exception Error { get; }

        public bool IsError => Error != null;
    }

    public class Change<T>
    {
        public Change(T oldValue, T newValue)
        {
            OldValue = oldValue;
            NewValue = newValue;
        }

        public T OldValue { get; }

        public T NewValue { get; }
    }

    /// <summary>
    /// Connection state with tolerance: Upgrade makes it Connected, and it reads Disconnected only
    /// after as many Downgrades in a row as the tolerance given.
    /// </summary>
    public class ConnectionIndicator
    {
        private readonly int _tolerance;
        private int _level;
        private readonly object _sync = new object();

        public ConnectionIndicator(int tolerance)
        {
            if (tolerance < 1) throw new ArgumentOutOfRangeException(nameof(tolerance));
            _tolerance = tolerance;
        }

        public ConnectionState State
        {
            get { lock (_sync) return _level > 0 ? ConnectionState.Connected : ConnectionState.Disconnected; }
        }

        public void Upgrade()
        {
            lock (_sync) _level = _tolerance;
        }

        public void Downgrade()
        {
            lock (_sync) if (_level > 0) _level--;
        }
    }
}

namespace ElbeBex.Core.Common
{
    /// <summary>
    /// A structure containing property value changes.
    /// </summary>
    /// <typeparam name="T">The type of value.</typeparam>
    public class Changes<T>
    {
        /// <summary>
        /// Gets a new value.
        /// </summary>
        public T NewValue { get; private set; }

        /// <summary>
        /// Gets an old value. Property may be set only internally.
        /// </summary>
        public T OldValue { get; internal set; }

        /// <summary>
        /// Constructs an instance of the Changes class.
        /// </summary>
        /// <param name="newValue">The new value.</param>
        /// <param name="oldValue">The old value.</param>
        public Changes(T newValue, T oldValue)
        {
            // Arguments come new first, then old. Swapping them at a call site still compiles,
            // because both are T.
            this.NewValue = newValue;
            this.OldValue = oldValue;
        }
    }
}

/*
 * Checks that a value lies inclusively between bounds read from two callbacks, so the limits can
 * change between validations; it returns an error text or null.
 */
using System;

namespace ElbeBex.View
{
    public class CallbackRangeValidator<T> : IValidator
        where T : IComparable<T>, IComparable
    {
        private readonly Func<T> _maxGetter;
        private readonly Func<T> _minGetter;

        public CallbackRangeValidator(Func<T> minGetter, Func<T> maxGetter)
        {
            _maxGetter = maxGetter;
            _minGetter = minGetter;
        }

        public string IsValid(object value)
        {
            // Both getters are called again on every check and again when the message is built.
            // The value goes through the non-generic CompareTo, so for types like int it must be a
            // boxed T.
            if (_maxGetter().CompareTo(value) < 0)
            {
                return $"Значение должно быть <= {_maxGetter()}";
            }
            if (_minGetter().CompareTo(value) > 0)
            {
                return $"Значение должно быть >= {_minGetter()}";
            }
            return null;
        }
    }
}

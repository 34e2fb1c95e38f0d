/*
 * Checks a value against fixed inclusive bounds: with Range(1, 10), 11 gets the upper-bound
 * message, 0 the lower-bound one, and 10 passes with null.
 */
using System;

namespace ElbeBex.View
{
    public class RangeValidator<T> : IValidator
        where T : IComparable<T>, IComparable
    {
        private readonly T _max;
        private readonly T _min;

        public RangeValidator(T min, T max)
        {
            _max = max;
            _min = min;
        }

        public string IsValid(object value)
        {
            // The value goes to the non-generic CompareTo, so for types like int it must be a
            // boxed T or the call throws.
            if (_max.CompareTo(value) < 0)
            {
                return $"Значение должно быть <= {_max}";
            }
            if (_min.CompareTo(value) > 0)
            {
                return $"Значение должно быть >= {_min}";
            }
            return null;
        }
    }
}

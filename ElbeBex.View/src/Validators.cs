/*
 * Factory shortcuts that build each validator type, so call sites can write
 * Validators.StrIsLong(0, 100) instead of naming constructors.
 */
using System;
using System.Collections.Generic;

namespace ElbeBex.View
{
    public static class Validators
    {
        /// <summary>
        /// Returned as IValidator, unlike the other factories, which return their concrete types.
        /// </summary>
        public static IValidator CallbackValidator(Func<object , string> callback)
        {
            return new CallbackValidator(callback);
        }

        public static LimitStringValidator LimitLengthString(int maxLength)
        {
            return new LimitStringValidator(maxLength);
        }

        /// <summary>
        /// Takes min first while LongStringValidator takes max first, so the arguments swap places
        /// on the way in; isOtherNumberSystem turns on "0b" and "0x" input.
        /// </summary>
        public static LongStringValidator StrIsLong(long min = long.MinValue, long max = long.MaxValue, bool isOtherNumberSystem = false)
        {
            return new LongStringValidator(max, min, isOtherNumberSystem);
        }

        public static DoubleStringValidator StrIsDouble(double min = double.MinValue, double max = double.MaxValue)
        {
            return new DoubleStringValidator(min, max);
        }

        /// <summary>
        /// This overload reads the bounds through callbacks at every validation, so limits can
        /// depend on other fields; the next overload fixes them at construction.
        /// </summary>
        public static CallbackRangeValidator<T> Range<T>(Func<T> min, Func<T> max)
            where T : IComparable<T>, IComparable
        {
            return new CallbackRangeValidator<T>(min, max);
        }

        public static RangeValidator<T> Range<T>(T min, T max)
            where T : IComparable<T>, IComparable
        {
            return new RangeValidator<T>(min, max);
        }

        /// <summary>
        /// The resulting validator rejects a value that matches any item.
        /// </summary>
        public static ExcludeListValidator<T> ExludeList<T>(IEnumerable<T> items)
        {
            return new ExcludeListValidator<T>(items);
        }

        /// <summary>
        /// The resulting validator accepts a value only when it matches an item.
        /// </summary>
        public static OneOfListValidator<T> OneOfList<T>(IEnumerable<T> items)
        {
            return new OneOfListValidator<T>(items);
        }

        public static NotNullValidator NotNull()
        {
            return new NotNullValidator();
        }

        public static NotEmptyStringValidator NotEmptyString()
        {
            return new NotEmptyStringValidator();
        }
    }
}

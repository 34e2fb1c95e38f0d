/*
 * Validates that a string holds a number within a range. It checks in turn for null, for empty or
 * whitespace text, for a parse failure and for the range, and returns the first error text or
 * null.
 */
using System.Globalization;

namespace ElbeBex.View
{
    public class DoubleStringValidator : IValidator
    {
        private readonly NotEmptyStringValidator _notEmty = new NotEmptyStringValidator();
        private readonly double _max;
        private readonly double _min;
        private readonly NotNullValidator _notNull = new NotNullValidator();
        private readonly RangeValidator<double> _rangeValid;

        public DoubleStringValidator(double min = double.MinValue, double max = double.MaxValue)
        {
            _max = max;
            _min = min;
            _rangeValid = new RangeValidator<double>(min, max);
        }

        public string IsValid(object value)
        {
            string notNull = _notNull.IsValid(value);
            if (notNull != null)
            {
                return notNull;
            }

            string notEmpty = _notEmty.IsValid(value);
            if (notEmpty != null)
            {
                return notEmpty;
            }

            double d;
            // Invariant culture with NumberStyles.Any means the decimal point must be '.', while
            // forms like "1e3" (1000) or " -2.5 " are accepted.
            if (double.TryParse((string)value, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out d))
            {
                // The parsed double is boxed as a double, which is the type the
                // RangeValidator<double> comparison expects.
                return _rangeValid.IsValid(d);
            }

            return "Должно быть числом";
        }
    }
}

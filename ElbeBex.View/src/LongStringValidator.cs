/*
 * Validates that a string holds a 64-bit integer within a range. After the null and blank checks
 * it either parses plain decimal text with the current culture or, when other bases are enabled,
 * reads a "0b" binary or "0x" hex prefix before falling back to decimal. A parse failure yields
 * the integer error text, and a parsed value goes on to the range check.
 */
using System;
using System.Globalization;

namespace ElbeBex.View
{
    public class LongStringValidator : IValidator
    {
        private readonly long _max;
        private readonly long _min;
        private readonly bool _isOtherBases;
        private readonly RangeValidator<long> _rangeValid;
        private readonly NotEmptyStringValidator _notEmpty = new NotEmptyStringValidator();
        private readonly NotNullValidator _notNull = new NotNullValidator();

        /// <summary>
        /// Max comes before min in this constructor; the Validators factory passes them in that
        /// order.
        /// </summary>
        public LongStringValidator(long max = long.MaxValue, long min = long.MinValue, bool isOtherBases = false)
        {
            _max = max;
            _min = min;
            _isOtherBases = isOtherBases;
            _rangeValid = new RangeValidator<long>(min, max);

        }

        public string IsValid(object value)
        {
            string notNull = _notNull.IsValid(value);
            if (notNull != null)
            {
                return notNull;
            }

            string notEmpty = _notEmpty.IsValid(value);
            if (notEmpty != null)
            {
                return notEmpty;
            }

            if (_isOtherBases)
            {
                return IsValidiOtherBases(value);
            }
                       
            long l;
            // Current culture with the default integer style: surrounding whitespace and a leading
            // sign are allowed, but prefixed text such as "0x10" fails here.
            if (long.TryParse((string)value, out l))
            {
                return _rangeValid.IsValid(l);
            }
            return "Должно быть целым числом";
        }

        private string IsValidiOtherBases(object value)
        {
            long l;
            string strVal = (string)value;
            // Prefixes are matched case-insensitively, so "0B101" gives 5.
            if (strVal.StartsWith("0b", StringComparison.InvariantCultureIgnoreCase))
            {
                try
                {
                    // Bad digits, overflow past 64 bits and an empty remainder all throw and are
                    // caught below; a 64-digit value starting with 1 comes out negative.
                    l = Convert.ToInt64(strVal.Substring(2), 2);
                    return _rangeValid.IsValid(l);
                }
                catch (Exception)
                {
                    return "Должно быть целым числом";
                }
            }
            if (strVal.StartsWith("0x", StringComparison.InvariantCultureIgnoreCase))
            {
                // Only hex digits may follow the prefix, so "0x1F" gives 31; sixteen digits with
                // the top bit set come out negative, so "0xFFFFFFFFFFFFFFFF" gives -1.
                if (!long.TryParse(strVal.Substring(2), NumberStyles.HexNumber, new NumberFormatInfo(), out l))
                {
                    return "Должно быть целым числом";
                }

                return _rangeValid.IsValid(l);
            }
            // A fresh NumberFormatInfo carries invariant symbols, so this fallback does not depend
            // on the current culture, unlike the plain path above.
            if (!long.TryParse((string) value, NumberStyles.Any, new NumberFormatInfo(), out l))
            {
                return "Должно быть целым числом";
            }
            return _rangeValid.IsValid(l);
        }
    }
}

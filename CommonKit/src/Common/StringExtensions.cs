/*
 * Adds string helpers that call the matching string methods as extensions, plus formatting that
 * can either throw or fall back to the raw format.
 */
using System;

namespace CommonKit
{
    public static class StringExtensions
    {
        public static bool IsNullOrWhiteSpace(this string value) => string.IsNullOrWhiteSpace(value);

        public static bool IsNullOrEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Same as IsNullOrEmpty, so a null string counts as empty.
        /// </summary>
        public static bool IsEmpty(this string value) => string.IsNullOrEmpty(value);

        /// <summary>
        /// Throws FormatException when the placeholders do not match args.
        /// </summary>
        public static string FormatWith(this string format, params object[] args) => string.Format(format, args);

        /// <summary>
        /// Like FormatWith, but a format string that does not fit its arguments is returned unformatted.
        /// </summary>
        public static string TryFormatWith(this string format, params object[] args)
        {
            // A null format gives null rather than an exception.
            if (format == null) return null;
            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // With "{0} {1}" and one argument, "{0} {1}" comes back unchanged.
                return format;
            }
        }
    }
}

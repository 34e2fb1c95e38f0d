/*
 * Central id, display-name and password patterns, plus the case-insensitive comparer that the
 * store dictionaries and lookups share.
 */
using System;
using System.Text.RegularExpressions;

namespace CommonKit.Acl
{
    public static class AclRules
    {
        public const int MaxGroupNestingLevel = 100;

        /// <summary>
        /// A letter followed by 1 to 20 more characters, so ids are 2 to 21 characters long; "a1"
        /// passes, while "1a" and "a" fail.
        /// </summary>
        public const string NameTemplate = @"^[a-zA-Z][a-zA-Z0-9-_]{1,20}$";

        public const string UserDisplayNameTemplate = ".{1,256}";

        public const string PasswordTemplate = @"((?=.*\d)(?=.*[a-z])(?=.*[A-Z]).{5,50})";

        public static readonly StringComparer NameComparer = StringComparer.InvariantCultureIgnoreCase;

        public static readonly Regex NameRegex = new Regex(NameTemplate,
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        public static readonly Regex DisplayNameRegex = new Regex(UserDisplayNameTemplate,
    RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);

        /// <summary>
        /// No IgnoreCase here, so the lowercase and uppercase lookaheads stay distinct: "Abc12"
        /// matches and "abc12" does not.
        /// </summary>
        public static readonly Regex PasswordRegex = new Regex(PasswordTemplate,
            RegexOptions.Compiled | RegexOptions.IgnorePatternWhitespace);
    }
}

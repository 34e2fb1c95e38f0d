/*
 * Recognises macro strings by a leading '%' and expands them; expand copies the input to the
 * output unchanged and returns true.
 */
using System;

namespace Tormeno.UDDB
{
    public class MacroProcessor
    {
        // представляет ли строка макрос
        public static bool isMacro(string s)
        {
            // s must be non-empty: indexing position 0 throws IndexOutOfRangeException on an empty
            // string and NullReferenceException on null.
            return s[0] == '%';
        }

        // развернуть макрос
        public static bool expand(string macro, out string dest)
        {
            dest = macro;
            return true;
        }

        public static string ErrorMessage
        {
            get
            {
                return error;
            }
        }

        private static string error = String.Empty;
    }

}

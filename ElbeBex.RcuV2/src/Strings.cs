/*
 * Joins the string forms of objects with a delimiter, skipping nulls and blank strings; returns an
 * empty string when nothing remains.
 */
using System.Linq;

namespace ElbeBex.RcuV2
{
    internal class Strings
    {
        internal static string Agregate(string delimiter, params object[] objects)
        {
            if (objects == null) return "";
            objects = objects.Where(x => x != null).ToArray();
            // Non-string objects are kept whatever their ToString returns.
            objects = objects.Where(x => (!(x is string) || !string.IsNullOrWhiteSpace(x as string))).ToArray();
            if (objects.Count() == 0) return "";
            return objects.Select(x => x.ToString()).Aggregate((c,v) => string.Format("{0}{1}{2}", c, delimiter, v));
        }
    }
}

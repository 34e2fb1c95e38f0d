using System;
using System.Linq;
using KellermanSoftware.CompareNetObjects;
using NLog;

namespace ElbeBex.Core
{
    public static class ObjectExtensions
    {
        /// <summary>
        /// The evaluator's result, or default when the object is null.
        /// </summary>
        public static TResult With<TInput, TResult>(this TInput o, Func<TInput, TResult> evaluator)
            where TInput : class
        {
            return o == null ? default(TResult) : evaluator(o);
        }
    }

    public static class LoggerExtensions
    {
        /// <summary>
        /// Logs one message when the new value differs from the old one. The message is built by
        /// <paramref name="message"/> from the list of changes: ": 'old' -> 'new'" for a simple value,
        /// one line "  Member: 'old' -> 'new'" per changed member for an object.
        /// </summary>
        public static void LogChanges<T>(this Logger logger, LogLevel level, Func<string, string> message, T oldValue, T newValue)
        {
            var compare = new CompareLogic(new ComparisonConfig { MaxDifferences = int.MaxValue });
            var result = compare.Compare(oldValue, newValue);
            if (result.AreEqual) return;

            var changes = string.Concat(result.Differences.Select(d => string.IsNullOrEmpty(d.PropertyName)
                ? $": '{d.Object1Value}' -> '{d.Object2Value}'"
                : $"\n  {d.PropertyName.TrimStart('.')}: '{d.Object1Value}' -> '{d.Object2Value}'"));
            logger.Log(level, message(changes));
        }

        public static void LogChangesInfo<T>(this Logger logger, Func<string, string> message, T oldValue, T newValue)
        {
            logger.LogChanges(LogLevel.Info, message, oldValue, newValue);
        }
    }
}

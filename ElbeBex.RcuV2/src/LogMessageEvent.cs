/*
 * Carries one log message view model through the Caliburn event aggregator. The extension builds
 * that message stamped with local time and publishes it on the UI thread.
 */
using System;
using Caliburn.Micro;
using ElbeBex.View;

namespace ElbeBex.RcuV2
{
    public class LogMessageEvent
    {
        public LogMessageViewModel Msg { get; }

        public LogMessageEvent(LogMessageViewModel msg)
        {
            Msg = msg;
        }
    }

    public static class LogMessageEventHelper
    {
        public static void PublishLogMessage(this IEventAggregator eve, LogMessageType type, string source, string message)
        {
            // PublishOnUIThread moves delivery to the UI thread, so callers on background threads
            // can publish too.
            eve.PublishOnUIThread(new LogMessageEvent(
                new LogMessageViewModel
                {
                    DateTime = DateTime.Now,
                    Message = message,
                    Source = source,
                    Type = type
                }));
        }
    }
}

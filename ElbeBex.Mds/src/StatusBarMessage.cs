/*
 * Pairs a message type with its text for status bar display.
 */
using System;

namespace ElbeBex.Mds
{
    public class StatusBarMessage
    {
        public MessageType Type { get; set; }

        public string Message { get; set; }
    }
}

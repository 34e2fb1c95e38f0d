/*
 * Collects log entries as activated items of a conductor. Entries built from strings take the next
 * value of the running _index and the current time. A state selects an icon by changing the
 * entry's default icon in place. The overload with sub-messages wraps each string in a sub-entry.
 * Clear empties the items, but _index keeps counting from where it was.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class LogViewerViewModel : ConductorActiveWithEvents<LogEntryViewModel>
    {
        private int _index;
        
        public LogViewerViewModel()
        {
        }

        /// <summary>
        /// A ready-made entry keeps its own index and time, and SetIcon with None leaves its icon
        /// as it is.
        /// </summary>
        public void AddMessage(LogEntryViewModel logEntry)
        {
            SetIcon(StateEnum.None, ref logEntry);
            ActivateItem(logEntry);
        }

        public void AddMessage(string message, StateEnum state = StateEnum.None)
        {
            var logEntry = new LogEntryViewModel
            {
                Index = _index++,
                DateTime = DateTime.Now,
                Message = message
            };

            SetIcon(state, ref logEntry);
            ActivateItem(logEntry);
        }

        /// <summary>
        /// Changes the name and brush on the icon object the entry already holds instead of
        /// replacing it. None keeps the default arrow, and values outside the listed cases throw.
        /// </summary>
        private static void SetIcon(StateEnum state, ref LogEntryViewModel result)
        {
            switch (state)
            {
                case StateEnum.Unknown:
                    result.Icon.IconName = "help_circle_outline";
                    result.Icon.IconBrush = Brushes.Gray;
                    break;
                case StateEnum.Error:
                    result.Icon.IconName = "close";
                    result.Icon.IconBrush = Brushes.Red;
                    break;
                case StateEnum.Warning:
                    result.Icon.IconName = "alert_outline";
                    result.Icon.IconBrush = Brushes.Orange;
                    break;
                case StateEnum.Normal:
                    result.Icon.IconName = "check";
                    result.Icon.IconBrush = Brushes.Green;
                    break;
                case StateEnum.None:
                    break;
                default:
                    throw new ArgumentOutOfRangeException("state", state, null);
            }
        }

        public void Clear()
        {
            Items.Clear();
        }

        public void AddMessage(string message, IEnumerable<string> subMessage, StateEnum state = StateEnum.None)
        {
            // Sub-indexes restart at zero for each entry; the lambda captures subIndex and
            // advances it as ToList enumerates, giving 0, 1, 2 for three sub-messages.
            var subIndex = 0;
            LogEntryViewModel logEntry = new CollapsibleLogEntryViewModel
            {
                Index = _index++,
                DateTime = DateTime.Now,
                Message = message,
                Contents = subMessage.Select(a => new LogSubEntryViewModel { Index = subIndex++, Message = a}).ToList(),
            };

            SetIcon(state, ref logEntry);
            ActivateItem(logEntry);
        }
    }
}

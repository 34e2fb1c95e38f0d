/*
 * Data holders for log rows. A plain entry has a time, an index, a message and an icon that
 * defaults to a slate-gray right arrow. The collapsible entry adds a list of sub-entries. A
 * sub-entry carries its own icon, index and message.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using Caliburn.Micro;

namespace ElbeBex.Mds
{
    public class LogEntryViewModel : PropertyChangedBase
    {
        public DateTime DateTime { get; set; }

        public int Index { get; set; }

        public string Message { get; set; }
        
        public IconViewModel Icon { get; set; } = new IconViewModel
        {
            IconName = "arrow_right_bold",
            IconBrush = Brushes.LightSlateGray
        };
    }

    public class CollapsibleLogEntryViewModel : LogEntryViewModel
    {
        public List<LogSubEntryViewModel> Contents { get; set; }
    }

    public class LogSubEntryViewModel
    {
        public IconViewModel Icon { get; set; }

        public int Index { get; set; }

        public string Message { get; set; }
    }
}

/*
 * Holds settings for the configuration window: the last folder saved to, and lists of strings
 * keyed by an integer, which start empty.
 */
using System.Collections.Generic;

namespace ElbeBex.Cfg
{
    public class CfgWindowSettings
    {
        public CfgWindowSettings()
        {
            EditedItems = new Dictionary<int, List<string>>();
        }

        public string LastSaveFolder { get; set; }

        public Dictionary<int, List<string>> EditedItems { get; private set; }
    }
}

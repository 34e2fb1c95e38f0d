/*
 * Caliburn.Micro conductor that keeps every CfgPropertyViewModel item it holds active at once,
 * alongside plain reload, change and busy flags.
 */
using Caliburn.Micro;

namespace ElbeBex.Cfg
{
    public class BaseCfgViewModel : Conductor<CfgPropertyViewModel>.Collection.AllActive
    {
        #region Properties

        public bool NeedReload { get; set; }

        public bool HasChanges { get; set; }

        public bool IsBusy { get; set; }

        public void Save()
        {
        }

        #endregion

        #region Commands

        #endregion
    }
}

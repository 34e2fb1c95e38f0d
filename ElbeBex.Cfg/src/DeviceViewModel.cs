/*
 * Caliburn.Micro conductor that keeps all its CfgPropertyViewModel items active at once and adds
 * no members of its own.
 */
using Caliburn.Micro;

namespace ElbeBex.Cfg
{
    public class DeviceViewModel : Conductor<CfgPropertyViewModel>.Collection.AllActive
    {}
}

/*
 * Declares a device entry as a Caliburn.Micro conductor that holds a DeviceInfo and a VirtualPath.
 */
using Caliburn.Micro;

using ElbeBex.UrbNet;

namespace ElbeBex.DeviceBrowser
{
    public interface IDeviceViewModel : IConductor, IParent, IHaveDisplayName
    {
        DeviceInfo Info { get; }

        string VirtualPath { get; }
    }
}

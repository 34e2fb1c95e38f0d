/*
 * Manages a virtual device's drivers by interface id. It installs a given driver or one picked by
 * interface id and version, uninstalls, checks and fetches drivers, and is itself ticked and logs.
 */
using Tormeno.Net.Log;
using System;

namespace Tormeno.Net.Driver
{
    public interface iDriverManager : iSyncObject, iLogger
    {
        InterfaceDriverLibrary Library { get; set; }
        iVirtualDevice Host { get; }

        bool install(iDriver drv, Func<iDriver, bool> initiator = null);
        /// <summary>
        /// version defaults to 0 and initiator to null when a caller leaves them out.
        /// </summary>
        bool install(int interface_id, int version = 0, Func<iDriver, bool> initiator = null);
        bool uninstall(int interface_id);
        bool isInstalled(int interface_id);
        iDriver getDriver(int interface_id);
        /// <summary>
        /// Looks up a driver by its class rather than by interface id; T must be a class that
        /// implements iDriver.
        /// </summary>
        T getDriver<T>() where T : class, iDriver;        
    }
}

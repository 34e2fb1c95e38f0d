/*
 * Interface driver that is ticked as a sync object and reports its version and interface id. It is
 * installed on a server with a host manager and an initiator callback that decides with a bool,
 * and it can be uninstalled.
 */
using Tormeno.Net.FrontEnd;
using System;

namespace Tormeno.Net.Driver
{
    /// <summary>
    /// Factory delegate that returns an iDriver.
    /// </summary>
    public delegate iDriver InterfaceDriverFactory();

    public interface iDriver : iSyncObject
    {
        int Version { get; }
        int InterfaceID { get; }
        iDriverManager Host { get;  }

        /// <summary>
        /// Установить драйвер на сервер с указанным интерфейсом.
        /// </summary>
        void install(iDriverManager host, iServerInterface server, Func<iDriver, bool> initiator);
        void uninstall();
        bool Installed { get; }

        bool Initialised { get; }

        iServerInterface Server { get;  }
    }
}

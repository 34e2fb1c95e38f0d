/*
 * Virtual device that is at once a net graph node, a local and a remote front-end device, a ticked
 * net object and a logger. It owns a hub, a driver manager, a node server, an echo manager and a
 * net clock, and holds a settable infra APath. It creates remote client interfaces from an
 * address, a remote interface and a user.
 */
using Tormeno.Net.Graph;
using Tormeno.Net.Driver;
using Tormeno.Net.Proto;
using Tormeno.Net.Ports;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Desc;

namespace Tormeno.Net
{
    public interface iVirtualDevice : iNetDevice,
                                    FrontEnd.iLocalDevice, FrontEnd.iRemoteDevice,
                                    iSyncNetObject, Log.iLogger
    {
        Hub Hub { get; }
        iDriverManager Drivers { get; }
        iNodeServer NodeServer { get; }

        iRemoteClientInterface createRemoteInterface(iNetAddress address, Desc.iInterface remoteInterface, iUser user);

        EchoManager Echo { get; }
        NetClock NetClock { get; }
        APath InfraAPath { get; set; }
        
    }

    
}

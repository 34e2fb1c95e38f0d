/*
 * Extends the front-end remote device with its topology map, a Zombie flag, a node synopsis, an
 * instance card, an OnEvent event and a ping with an optional completer.
 */
using Tormeno.Net.Driver.Infra;
using Tormeno.Net.Driver.NODE;
using Tormeno.Net.FrontEnd;

namespace Tormeno.Net
{
    /// <summary>
    /// It has the same simple name as the FrontEnd.iRemoteDevice it extends, so the base must be
    /// written with its qualifier.
    /// </summary>
    public interface iRemoteDevice : FrontEnd.iRemoteDevice
    {
        iNetTopology Map { get; }

        bool Zombie { get; }

        NodeSynopsis Synopsis { get; }

        InstanceCard InstanceCard { get; }

        event RemoteDeviceEvent OnEvent;
        void ping(TopologyPingCompleter completer = null);
    }
}

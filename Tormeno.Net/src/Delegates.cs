/*
 * Declares the callback signatures for exploration results, log output and network topology
 * changes. The topology events carry an eTopologyEvent code plus an int argument, and the
 * completers receive the topology that finished.
 */
namespace Tormeno.Net
{
    public delegate void ExplorerResult(NetPath path, DeviceCard dc, Tormeno.Net.Driver.NODE.NodeSynopsis synopsis, Tormeno.Net.Driver.Infra.InstanceCard inst, Tormeno.Net.Driver.URB.Point apath);

    public delegate void LogListener(eLogType type, string sender, string text);

    public delegate void RemoteDeviceEvent(iRemoteDevice dev, eTopologyEvent eventID, int arg);

    public delegate void TopologyEvent(iNetTopology sender, iRemoteDevice dev, eTopologyEvent eventID, int arg);

    public delegate void TopologyPingCompleter(iNetTopology sender, NetPath check_path, iRemoteDevice result);

    public delegate void TopologyRefreshCompleter(iNetTopology sender);
}

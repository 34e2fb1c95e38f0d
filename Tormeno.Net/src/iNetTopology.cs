/*
 * Map of the remote devices in a virtual net, keyed by NetPath. Devices are added, removed and
 * looked up by virtual path, and the map is refreshed and pinged with optional completers. Hints
 * bring in forward and backward paths with a transport result code, and paths are simplified,
 * found and converted relative to an origin. It is ticked, logs, and raises topology events.
 */
using System.Collections.Generic;
using Tormeno.Net.Log;

namespace Tormeno.Net
{
    public interface iNetTopology : iSyncObject, iLogger
    {
        iVirtualNet Net { get; }
        bool ActiveMode { get; set; }                        
        /// <summary>
        /// Период опроса сети некоторыми подсистемами.
        /// </summary>
        int AutoPingTimeout { get; set; }

        /// <summary>
        /// Перечень внешних событий топологии
        /// </summary>
        event TopologyEvent Event;

        IEnumerable<iRemoteDevice> AllDevice { get; }

        iRemoteDevice Root { get; }

        iRemoteDevice getDevice(NetPath virtual_path);
        /// <summary>
        /// This overload takes an origin virtual path along with a second path.
        /// </summary>
        iRemoteDevice getDevice(NetPath originVirtualPath, NetPath path);
        iRemoteDevice getNearestDevice(NetPath virtual_path);
        iRemoteDevice getSenderDevice(NetPath originVirtualPath, NetPath backpath);
        /// <summary>
        /// direction is an int, like the bind_direction that iVirtualNet.bind takes for devices.
        /// </summary>
        iRemoteDevice addDevice(NetPath virtualPath, int direction);
        bool removeDevice(NetPath virtualPath);
        void clear();

        /// <summary>
        /// onComplete defaults to null, so callers may leave the completer out, as with ping.
        /// </summary>
        void refresh(TopologyRefreshCompleter onComplete = null);

        void ping(NetPath path, TopologyPingCompleter onComplete = null);

        /// <summary>
        /// trc defaults to eTransportResultCode.Delivery when it is not given.
        /// </summary>
        void hint(NetPath originVirtualPath,NetPath forward_path, NetPath backward_path, eTransportResultCode trc = eTransportResultCode.Delivery);

        NetPath simplifyPath(NetPath virtualPath);
        NetPath findPath(NetPath sourceVirtualPath, NetPath destinationVirtualPath);
        /// <summary>
        /// Both convert methods take an origin virtual path together with the path to convert.
        /// </summary>
        NetPath convertForward2BackwardPath(NetPath originVirtualPath, NetPath fp);
        NetPath convertBackward2ForwardPath(NetPath originVirtualPath, NetPath bp);
    }
}

/*
 * Named virtual network that owns a master hub, a topology map, a device library and a reply
 * timeout predictor, and lists all its ports and devices. It binds and unbinds devices, sockets,
 * edges and port holders at virtual paths and reports each outcome as an eVirtualNetResult. It is
 * disposable, ticked and logs, raises onTick with an int, and exposes a packet tracer.
 */
using Tormeno.Net.Desc;
using Tormeno.Net.Graph;
using Tormeno.Net.Ports;
using System;
using System.Collections.Generic;

namespace Tormeno.Net
{
    public interface iVirtualNet : IDisposable, iSyncNetObject, Log.iLogger
    {
        string Name { get; }

        iVirtualDevice MasterHub { get; }

        iNetTopology Map { get; }

        iDeviceLibrary Library { get; }

        /// <summary>
        /// Typed as iTimeoutCalculator, which computes timeouts from an address or a path.
        /// </summary>
        iTimeoutCalculator ReplyTimeoutPredictor { get; }

        IEnumerable<iPortHolder> AllPorts { get; }

        IEnumerable<iVirtualDevice> AllDevices { get; }

        iVirtualDevice getDevice(NetPath virtualPath);
        iSocket getSocket(NetPath virtualPath);
        /// <summary>
        /// edgeQueueCapacity defaults to 15 when a caller leaves it out, for both device and socket
        /// binding.
        /// </summary>
        eVirtualNetResult bind(NetPath virtualPath, iVirtualDevice dev, int bind_direction, int edgeQueueCapacity = 15);
        eVirtualNetResult bind(NetPath virtualPath, iSocket sock, int edgeQueueCapacity = 15);
        eVirtualNetResult bind(NetPath virtualPath, iEdge edge);
        eVirtualNetResult bind(NetPath virtualPath, iPortHolder portHolder);
        /// <summary>
        /// Devices, edges and ports are unbound through three separate calls.
        /// </summary>
        eVirtualNetResult unbindDevice(NetPath virtualPath);
        eVirtualNetResult unbindEdge(NetPath virtualPath);
        eVirtualNetResult unbindPort(NetPath virtualPath);


        /// <summary>
        /// Because onTick is an event, outside code can only subscribe or unsubscribe, and only the
        /// implementing class raises it.
        /// </summary>
        event Action<int> onTick;
        PacketTracer Tracer { get; }
    }

    /// <summary>
    /// Ok is 0, so a default eVirtualNetResult reads as success.
    /// </summary>
    public enum eVirtualNetResult
    {
        Ok,
        UnknownPath,
        AlreadyLinkedSocket,
        EdgeBindingFailed,
        BadDirection
    }
}

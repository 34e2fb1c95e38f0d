/*
 * Two port explorers build UDP ports, one plain and one with RawMode set, and attach them to
 * holders. chargeHolder takes a holder with a PortID, creates a port, copies the id and opens it.
 * The port goes to the holder only if it opened, and is disposed otherwise. discovery does
 * nothing, so ports are made only on demand.
 */
using System;

namespace Tormeno.Net.Ports
{
    public class UDPPortExplorer : PortExplorer
    {
        private Log.iLogNode log;
        public const string TypeName = "UDP";

        public UDPPortExplorer(Log.iLogNode parentLog)
        {
            this.log = parentLog;
        }

        override public string Type { get { return TypeName; } }
        override public iPort createPort() { return new UdpPort(log); }
        override public void discovery() {}

        /// <summary>
        /// A holder without a PortID is refused before any port is created.
        /// </summary>
        override public bool chargeHolder(iPortHolder holder) {
            if (holder.PortID == null)
                return false;

            iPort port = null;
            
            port = createPort();
            port.PortID = holder.PortID;
            if (!port.open())
            {
                port.Dispose();
                return false;
            }
            
            holder.charge(port);
            return true;
        }
    }

    /// <summary>
    /// Follows the same flow as UDPPortExplorer; only createPort differs, setting RawMode on the
    /// new port.
    /// </summary>
    public class RawUDPPortExplorer : PortExplorer
    {
        private Log.iLogNode log;
        public const string TypeName = "RawUDP";

        public RawUDPPortExplorer(Log.iLogNode parentLog)
        {
            this.log = parentLog;
        }

        override public string Type { get { return TypeName; } }
        override public iPort createPort() { return new UdpPort(log) { RawMode = true }; }
        override public void discovery() { }

        override public bool chargeHolder(iPortHolder holder)
        {
            if (holder.PortID == null)
                return false;

            iPort port = null;

            port = createPort();
            port.PortID = holder.PortID;
            if (!port.open())
            {
                port.Dispose();
                return false;
            }

            holder.charge(port);
            return true;
        }
    }
}

/*
 * Adds extension methods to iVirtualNet. One group creates a port holder through the NetManager's
 * port manager and binds it at a virtual path. The other builds a remote client interface from the
 * net's device library and aims it at a given address.
 */
using Tormeno.Net.Log;

using Tormeno.Net.Desc;
using Tormeno.Net.Driver;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Graph;

using Tormeno.Net.Ports;
using Tormeno.Net.Service.Infra;
using Tormeno.UDDB;

namespace Tormeno.Net
{
    public static class VirtualNetStuff
    {
        /// <summary>
        /// Each bind helper asks the explorer for its port kind to make a holder with the given id
        /// and priority, then binds it through iVirtualNet.bind and passes that result back
        /// unchanged.
        /// </summary>
        public static eVirtualNetResult bindUSBPort(this iVirtualNet self, NetPath virtualPath, string portID = null, byte priority = 127)
        {
            var ph = NetManager.Instance.PortManager.getExplorer<FTDIPortExplorer>().createHolder(portID, priority);
            return self.bind(virtualPath, ph);
        }
        public static eVirtualNetResult bindSerialPort(this iVirtualNet self, NetPath virtualPath, string portID = null, byte priority = 127)
        {
            var ph = NetManager.Instance.PortManager.getExplorer<RS232PortExplorer>().createHolder(portID, priority);
            return self.bind(virtualPath, ph);
        }
        public static eVirtualNetResult bindUDPPort(this iVirtualNet self, NetPath virtualPath, string portID, byte priority = 127)
        {
            var ph = NetManager.Instance.PortManager.getExplorer<UDPPortExplorer>().createHolder(portID, priority);
            return self.bind(virtualPath, ph);
        }
        public static eVirtualNetResult bindRawUDPPort(this iVirtualNet self, NetPath virtualPath, string portID, byte priority = 127)
        {
            var ph = NetManager.Instance.PortManager.getExplorer<RawUDPPortExplorer>().createHolder(portID, priority);
            return self.bind(virtualPath, ph);
        }
        /// <summary>
        /// No explorer is chosen here; the port manager itself creates the holder with a null id.
        /// </summary>
        public static eVirtualNetResult bindAnyPort(this iVirtualNet self, NetPath virtualPath, byte priority = 127)
        {
            var ph = NetManager.Instance.PortManager.createHolder(null, priority);
            return self.bind(virtualPath, ph);
        }

        /// <summary>
        /// Looks the interface up under vid 0 and returns null if it is missing or not
        /// SpecificInterface. The new interface takes the master hub's Point, and a null user
        /// becomes a new SystemUser at Admin access level.
        /// </summary>
        public static iRemoteClientInterface makeCustomRemoteInterface(this iVirtualNet net, iNetAddress address, int interface_id, iUser user = null)
        {
            var d = net.Library.getInterface(0, interface_id);
            if (d == null)
                return null;
            if (!d.SpecificInterface)
                return null;

            var i = new ClientInterface(net.Library, d);
            i.Point = net.MasterHub.Point;
            var ri = new RemoteClientInterface(i);
            ri.Sender = user ?? new SystemUser(new AccessLevel(AccessLevel.eLevel.Admin));
            ri.VID = 0;
            ri.Address = address;
            return ri;
        }
        /// <summary>
        /// Same as makeCustomRemoteInterface but without the SpecificInterface test, so any
        /// interface found under vid 0 is built.
        /// </summary>
        public static iRemoteClientInterface makeCustomRemoteInterfaceForce(this iVirtualNet net, iNetAddress address, int interface_id, iUser user = null)
        {
            var d = net.Library.getInterface(0, interface_id);
            if (d == null)
                return null;

            var i = new ClientInterface(net.Library, d);
            i.Point = net.MasterHub.Point;
            var ri = new RemoteClientInterface(i);
            ri.Sender = user ?? new SystemUser(new AccessLevel(AccessLevel.eLevel.Admin));
            ri.VID = 0;
            ri.Address = address;
            return ri;
        }
        /// <summary>
        /// Looks the interface up under the given vid and stores that vid on the result; like the
        /// Force variant, it does not test SpecificInterface.
        /// </summary>
        public static iRemoteClientInterface makeCustomRemoteInterface(this iVirtualNet net, iNetAddress address, int interface_id, int vid, iUser user = null)
        {
            var d = net.Library.getInterface(vid, interface_id);
            if (d == null)
                return null;

            var i = new ClientInterface(net.Library, d);
            i.Point = net.MasterHub.Point;
            var ri = new RemoteClientInterface(i);
            ri.Sender = user ?? new SystemUser(new AccessLevel(AccessLevel.eLevel.Admin));
            ri.VID = vid;
            ri.Address = address;
            return ri;
        }
    }
}

/*
 * Converts between a pair of IPv4 endpoints and the text form local(address:port)
 * remote(address:port). Reading Handle renders the text; assigning it parses the text and throws
 * if either part fails. A new handle defaults both sides to loopback with port 0.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;

namespace Tormeno.Net.Ports
{
    // theoretical range of port numbers is from 0 to 65535
    public class UdpPortHandle
    {
        private const string LocalHeader="local(";
        private const string RemoteHeader="remote(";
        /// <summary>
        /// Renders and reparses one handle, then parses a sample string. It returns true whenever
        /// it completes; any failure surfaces as an exception.
        /// </summary>
        public static bool test() {
            var t1=new UdpPortHandle() { LocalPort=10500, RemotePort=10501, LocalAddress=IPAddress.Parse("192.168.1.1") };
            t1.Handle=t1.Handle;
            string str="local(127.0.0.1:10000) remote(COMPUTER-04:10001)";
            t1.Handle=str;
            return true;
        }
        public UdpPortHandle() {
            LocalAddress=new IPAddress(new byte[] { 127, 0, 0, 1 });
            RemoteAddress=new IPAddress(new byte[] { 127, 0, 0, 1 });

            RemotePort=0;
            LocalPort=0;

        }
        public UdpPortHandle(IPEndPoint local, IPEndPoint remote) {
            LocalAddress=local.Address;
            RemoteAddress=remote.Address;

            RemotePort=remote.Port;
            LocalPort=local.Port;
        }

        public string Handle {
            get { return render(); }
            set { parse(value); }
        }

        public IPAddress LocalAddress { get; set; }
        public IPAddress RemoteAddress { get; set; }
        public int RemotePort { get; set; }
        public int LocalPort { get; set; }

        /// <summary>
        /// The setters copy the address bytes into a new IPAddress instead of keeping the given
        /// instance.
        /// </summary>
        public IPEndPoint LocalPoint { get { return new IPEndPoint(LocalAddress, LocalPort); } set { LocalAddress=new IPAddress(value.Address.GetAddressBytes()); LocalPort=value.Port; } }
        public IPEndPoint RemotePoint { get { return new IPEndPoint(RemoteAddress, RemotePort); } set { RemoteAddress=new IPAddress(value.Address.GetAddressBytes()); RemotePort=value.Port; } }
        /// <summary>
        /// Format 0.0.0.0:port or host:address, IPv4 only
        /// In case of failure return null
        /// </summary>
        /// <exception cref="System.Exception">If IP or host resolve faulted</exception>
        /// <returns></returns>
        public static IPEndPoint parseAddress(String addr) {
            IPEndPoint point=null;
            var ar=addr.Split(':');
            if(ar.Length==1) {
                ushort port;
                // The port must parse as 0..65535; otherwise the result is null rather than an
                // exception.
                if(!ushort.TryParse(ar[0], out port)) return null;
                // Expand IP into local value
                try {
                    // getLocalIP returns null instead of throwing, and IPEndPoint then rejects the
                    // null address, which lands in this catch.
                    point=new IPEndPoint(UDP.getLocalIP(), port);
                } catch {
                    throw new Exception("UdpPortHandle: Host resolve failed. HostName:"+Dns.GetHostName());
                }
            } else if(ar.Length==2) {
                ushort port;
                if(!ushort.TryParse(ar[1], out port)) return null;

                IPAddress ip;
                if(IPAddress.TryParse(ar[0], out ip)) {
                    point=new IPEndPoint(ip, port);
                } else {
                    // host name
                    try {
                        // A host with no IPv4 address gives a null ip, which IPEndPoint rejects
                        // inside this try.
                        ip=UDP.selectIP4Address(Dns.GetHostEntry(ar[0]).AddressList);
                        point=new IPEndPoint(ip, port);
                    } catch {
                        throw new Exception("UdpPortHandle: Host resolve failed. HostName:"+ar[0]);
                    }
                }
            }

            return point;
        }

        void parse(string h) {
            // The local endpoint is assigned before the remote one is parsed, so a bad remote part
            // throws after LocalPoint has already changed.
            IPEndPoint point_local=parse_addr(h, LocalHeader);
            if(point_local==null)
                throw new Exception("UdpPortHandle: Local address deserialization failed:"+h);
            LocalPoint=point_local;

            IPEndPoint point_remote=parse_addr(h, RemoteHeader);
            if(point_remote==null)
                throw new Exception("UdpPortHandle: Remote address deserialization failed:"+h);
            RemotePoint=point_remote;
        }
        IPEndPoint parse_addr(String str, String header) {
            int fsquere=str.IndexOf(header); if(fsquere<0) return null;
            fsquere+=header.Length; // sqring arg

            int ssquere=str.IndexOf(')', fsquere); if(ssquere<0) return null;
            return parseAddress(str.Substring(fsquere, ssquere-fsquere));
        }

        string render() {
            StringBuilder b=new StringBuilder(256);
            b.Append(LocalHeader);
            b.Append(LocalAddress.ToString());
            b.Append(':');
            b.Append(LocalPort);
            b.Append(')');

            b.Append(RemoteHeader);
            b.Append(RemoteAddress.ToString());
            b.Append(':');
            b.Append(RemotePort);
            b.Append(')');

            return b.ToString();
        }

        public override string ToString() {
            return render();
        }
    }
}

/*
 * Tests remote property reads and method calls on a console device through its Urb interface, both
 * inside one in-memory net and between two nets joined by UDP ports on loopback. It also covers a
 * nested map refresh, a map holding only a root node, a malformed UDP endpoint and a request to an
 * empty path. Each net test creates a named net through the NetManager singleton and removes it in
 * finally, so a failed assertion doesn't leave the net registered. bindConsole and urbOf set up
 * the two ends, and readSerialAndCard runs the checks the call tests share.
 */
using Tormeno.Net.Driver.URB;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Gears;
using Xunit;

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// Remote property reads and method calls between devices: in memory (LocalEdge) and from one
    /// net to another over UDP on 127.0.0.1.
    /// </summary>
    [Collection("net")]
    public class RemoteCallTests
    {
        const int ConsoleVid = (int)WellKnownDevice.Console;

        /// <summary>
        /// Binds a console device with the given serial number at path and installs its URB driver,
        /// so remote Urb requests to that path get answers.
        /// </summary>
        static VirtualDevice bindConsole(iVirtualNet net, string path, uint sn)
        {
            var dev = new VirtualDevice(new DeviceCard(ConsoleVid) { SN = sn }, NetManager.Instance.DeviceLibrary.getDevice(ConsoleVid));
            Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath(path), dev, 0));
            dev.installURBDriver();
            return dev;
        }

        /// <summary>
        /// Builds a client for the Urb interface of the console at path. The client comes from the
        /// net's master hub and uses the system user.
        /// </summary>
        static iRemoteClientInterface urbOf(iVirtualNet net, string path)
        {
            return net.MasterHub.createRemoteInterface(new NetPath(path), (int)WellKnownInterface.Urb, ConsoleVid, SystemUser.Instance);
        }

        /// <summary>
        /// Reads the Serial property and calls getDevCard, waiting for each to complete. Both must
        /// succeed, and both must report the console's VID and the given serial.
        /// </summary>
        static void readSerialAndCard(iRemoteClientInterface urb, uint sn)
        {
            var get = urb.getAction("Serial");
            Assert.True(get.start());
            Assert.True(NetFixture.run(() => get.Complete));
            Assert.True(get.Result.Ok, get.Result.ToString());
            Assert.Equal(sn, (uint)get.Value.Value);

            var call = urb.callAction("getDevCard");
            Assert.True(call.start());
            Assert.True(NetFixture.run(() => call.Complete));
            Assert.True(call.Result.Ok, call.Result.ToString());
            var card = new DeviceCard();
            // The call's return value is decoded into the card before its fields are compared.
            Desc.InstanceStuff.get(call.RetValue, card);
            Assert.Equal(ConsoleVid, card.VID);
            Assert.Equal(sn, card.SN);
        }

        [Fact]
        public void Refresh_started_by_a_refresh_completer_completes_too()
        {
            var net = NetManager.Instance.createNet("topo");
            try
            {
                bindConsole(net, "4", 4004);
                int done = 0;
                // The completion callback starts a second refresh. done reaches 2 only if a
                // refresh started from inside a completer also completes.
                net.Map.refresh(map => { done++; map.refresh(_ => done++); });
                Assert.True(NetFixture.run(() => done == 2));
            }
            finally { NetManager.Instance.removeNet("topo"); }
        }

        /// <summary>
        /// A node with empty hooks, used only as the map's node type.
        /// </summary>
        class Spot : Map.Node
        {
            public override void onPlaced() { }
            public override void onLink(int direction_id) { }
            public override void onUnlink(int direction_id) { }
            public override void onDroped() { }
        }

        [Fact]
        public void Map_built_from_a_root_node_adds_no_node_without_one_given()
        {
            var map = new Map.Map<Spot>(new Spot());
            // No node is supplied for path 2, so addNode returns null and the map keeps only its
            // root.
            Assert.Null(map.addNode(new NetPath("2"), 1));
            Assert.Single(map.getAllNode());
        }

        [Fact]
        public void Property_and_method_of_a_device_in_the_same_net()
        {
            var net = NetManager.Instance.createNet("mem");
            try
            {
                bindConsole(net, "3", 3003);
                readSerialAndCard(urbOf(net, "3"), 3003);
            }
            finally { NetManager.Instance.removeNet("mem"); }
        }

        [Fact]
        public void Property_and_method_of_a_device_in_another_net_over_udp()
        {
            var a = NetManager.Instance.createNet("udpA");
            var b = NetManager.Instance.createNet("udpB");
            try
            {
                bindConsole(b, "1", 7007);
                // The two ports point at each other on direction 2: a sends from 15101 to 15102,
                // and b the reverse.
                Assert.Equal(eVirtualNetResult.Ok, a.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15101) remote(127.0.0.1:15102)"));
                Assert.Equal(eVirtualNetResult.Ok, b.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15102) remote(127.0.0.1:15101)"));
                // The ports open on the port manager's next refresh and the link comes up after.
                Assert.True(NetFixture.run(() => a.MasterHub.Hub.getDirectionState(2) == Pipeline.eState.Online
                                              && b.MasterHub.Hub.getDirectionState(2) == Pipeline.eState.Online));
                // Path 21 from net a goes out through direction 2 into net b and reaches the
                // console bound there at 1.
                readSerialAndCard(urbOf(a, "21"), 7007);
            }
            finally
            {
                NetManager.Instance.removeNet("udpA");
                NetManager.Instance.removeNet("udpB");
            }
        }

        [Fact]
        public void Udp_port_with_a_malformed_endpoint_fails_with_the_parse_error()
        {
            var net = NetManager.Instance.createNet("udpBad");
            try
            {
                // Binding still returns Ok with the unparsable remote port. The failure shows up
                // only later, when the port is opened.
                Assert.Equal(eVirtualNetResult.Ok, net.bindUDPPort(new NetPath("2"), "local(127.0.0.1:15111) remote(127.0.0.1:port)"));
                var holder = System.Linq.Enumerable.Single(net.AllPorts);
                // The error may be held by the holder or by its port, so both are polled.
                Assert.True(NetFixture.run(() => holder.LastPortException != null || holder.Port?.LastException != null));
                Assert.Contains("Remote address deserialization failed", (holder.LastPortException ?? holder.Port.LastException).ToString());
                Assert.NotEqual(Pipeline.eState.Online, net.MasterHub.Hub.getDirectionState(2));
            }
            finally { NetManager.Instance.removeNet("udpBad"); }
        }

        [Fact]
        public void Request_to_a_missing_device_fails_with_its_result_code()
        {
            var net = NetManager.Instance.createNet("miss");
            try
            {
                var get = urbOf(net, "5").getAction("Serial");
                Assert.True(get.start());
                Assert.True(NetFixture.run(() => get.Complete));
                Assert.False(get.Result.Ok);
                // Nothing is bound at 5, so the request must fail with exactly UnknownDirection.
                Assert.Equal(new ResultCode(eTransportResultCode.UnknownDirection), get.Result);
            }
            finally { NetManager.Instance.removeNet("miss"); }
        }
    }
}

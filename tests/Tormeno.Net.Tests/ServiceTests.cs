/*
 * Runs the net's services in memory against a test device of VID 900 taken from the device
 * library. It covers symbol lookup, the infrastructure tree, diagnostic sync from server to
 * client, trace publishing, push subscriptions and DM ratings, plus unit checks of a few
 * diagnostic helpers. Tests that need a net create it by name and remove it in finally, and most
 * dispose the services they started before that. bindTestDevice installs the URB, NODE and INFRA
 * drivers on each device, and every wait goes through NetFixture.run with a condition and,
 * sometimes, a timeout.
 */
using System.Linq;
using Tormeno.Net.Desc.DSL.Symbol;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.Diag.Server;
using Tormeno.Net.Service.Infra;
using System.Collections.Generic;
using Tormeno.Net.Driver.RCU;
using Tormeno.Net.Service.DM;
using Tormeno.Net.Service.Push.Client;
using Tormeno.Net.Service.Push.Server;
using Tormeno.Net.Service.Trace;
using Tormeno.Net.Service.Trace.Entities;
using Xunit;

namespace Tormeno.Net.Tests
{
    /// <summary>
    /// The services over a net in memory: infrastructure tree, diagnostics, symbols.
    /// </summary>
    [Collection("net")]
    public class ServiceTests
    {
        const int TestVid = 900;

        /// <summary>
        /// Binds a test device with the given serial at path and installs the URB, NODE and INFRA
        /// drivers. The DM test adds an RCU driver to the device this returns.
        /// </summary>
        static VirtualDevice bindTestDevice(iVirtualNet net, string path, uint sn)
        {
            var dev = new VirtualDevice(new DeviceCard(TestVid) { SN = sn }, NetManager.Instance.DeviceLibrary.getDevice(TestVid));
            Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath(path), dev, 1));
            dev.installURBDriver();
            dev.installNODEDriver();
            dev.installINFRADriver();
            return dev;
        }

        [Fact]
        public void Symbol_library_resolves_a_diagnostic_alias_by_the_device_card()
        {
            var lib = new SymbolLibrary(NetManager.Instance.DeviceLibrary);

            // The test VID must resolve to exactly one alias, diag_func, whose symbol TestPanel
            // has the children power and fan in that order. VID 13 must resolve to none.
            var found = lib.findAllDiagnosticsSymbol(new DeviceCard(TestVid));
            Assert.Equal(new[] { eWellKnownAliases.diag_func }, found.Select(f => f.Key));
            Assert.Equal("TestPanel", found[0].Value.Name);
            Assert.Equal(new[] { "power", "fan" }, found[0].Value.Childs.Select(c => c.Name));
            Assert.Empty(lib.findAllDiagnosticsSymbol(new DeviceCard(13)));
        }

        [Fact]
        public void Infra_tree_lists_a_device_bound_into_the_net()
        {
            var net = NetManager.Instance.createNet("infra");
            try
            {
                bindTestDevice(net, "2", 4242);
                var infra = new Infrastructure(net);
                bool done = false;
                infra.refresh(_ => done = true);
                // The condition ticks the tree on every poll, and holds only once the refresh
                // callback has run and an instance exists at path 2.
                Assert.True(NetFixture.run(() => { infra.tick(1); return done && infra.getInstance(new NetPath("2")) != null; }));
                var inst = infra.getInstance(new NetPath("2"));
                Assert.Equal(TestVid, inst.Card.VID);
                Assert.Equal(4242u, inst.Card.SN);
            }
            finally { NetManager.Instance.removeNet("infra"); }
        }

        [Fact]
        public void Diag_client_receives_a_cause_change_of_the_diag_server()
        {
            var net = NetManager.Instance.createNet("diag");
            try
            {
                var dev = bindTestDevice(net, "3", 77);
                var lib = new Library(NetManager.Instance.DeviceLibrary);
                var server = new DiagServer(dev, lib);
                // Alarm is set before the client subscribes, so the client's first copy of the map
                // must already carry it.
                var cause = server.Map.getCause("dcPower", "Fan");
                cause.change(eCauseState.Alarm, false);

                var svc = new DiagnosticService(net, lib);
                var client = svc.subscribe(new MailAddress(new NetPath("3")), TestVid);
                Assert.True(NetFixture.run(() => client.Map?.getCause("dcPower", "Fan")?.State == eCauseState.Alarm, 10000));

                // A later change back to Ok must also reach the subscribed client. The wait for
                // this is longer than the one for the first sync.
                cause.change(eCauseState.Ok, false);
                Assert.True(NetFixture.run(() => client.Map.getCause("dcPower", "Fan").State == eCauseState.Ok, 20000));
                svc.Dispose();
            }
            finally { NetManager.Instance.removeNet("diag"); }
        }

        /// <summary>
        /// A minimal iUnique holding only an ID, used for the binary search below.
        /// </summary>
        record Id(int ID) : Libs.iUnique;

        [Fact]
        public void Diag_cause_search_from_an_absent_id_finds_the_next_cause()
        {
            // The server resumes an enumeration at the first cause whose id is at least the asked one.
            var causes = new[] { new Id(10), new Id(20), new Id(30) };
            // Over ids 10, 20 and 30: asking for 5 gives index 0, 15 gives 1 (id 20), and 35,
            // which is above every id, gives -1.
            Assert.Equal(0, Libs.UniqueExtension.binarySearchGE(causes, 5));
            Assert.Equal(1, Libs.UniqueExtension.binarySearchGE(causes, 15));
            Assert.Equal(-1, Libs.UniqueExtension.binarySearchGE(causes, 35));
            // A single-element list still answers 0 for a smaller id.
            Assert.Equal(0, Libs.UniqueExtension.binarySearchGE(new[] { new Id(10) }, 5));
        }

        [Fact]
        public void Diag_client_filter_picks_an_alarm_by_its_own_state_bit_as_the_server_does()
        {
            // The server's Cause.Attr: Ok 1, Warning 2, Alarm 4, Unknown 8, disabled 16.
            var cause = Service.Diag.Map.make(new Library(NetManager.Instance.DeviceLibrary), TestVid).getCause("dcPower", "Fan");
            // The reason payload for update: a four-byte stream holding one pushed value, 0.
            var reason = new Libs.SerialStream(4);
            reason.push(0);
            cause.update(eCauseState.Alarm, false, reason, 1);
            // Going by the bit list above: a 0xFFFF mask with second argument 1 accepts the alarm,
            // Ok|Warning (3) rejects it, and the Alarm bit 4 alone accepts it.
            Assert.True(cause.filter(0xFFFF, 1));
            Assert.False(cause.filter(1 | 2, 0));
            Assert.True(cause.filter(4, 0));
        }

        [Fact]
        public void Diag_attribute_item_lists_each_link_of_its_description_once()
        {
            var desc = new Desc.BitfieldTypeItem { Name = "critical", BitSize = 1 };
            // A DIAG link attribute naming manual.pdf is attached to the bitfield item's
            // description.
            var link = new Tormeno.UDDB.Attribute("DIAG", "link");
            link.addArg(null, "manual.pdf");
            desc.Attributes.add(link);
            // The item's Links must list that file exactly once.
            Assert.Equal(new[] { "manual.pdf" }, new Attributes.Item(null, desc).Links);
        }
    
        [Fact]
        public void Trace_record_sent_by_a_device_reaches_the_collector()
        {
            var net = NetManager.Instance.createNet("trace");
            try
            {
                var dev = bindTestDevice(net, "4", 5);
                // The collector runs on the same net and keeps only the last message it received.
                var collector = new CollectorService(net);
                ReceivedMessage got = null;
                collector.OnMessage += (c, m) => got = m;

                // The publisher on the device at path 4 sends to the address at path 1.
                var publisher = new PublisherService(dev, new MailAddress(new NetPath("1")));
                publisher.trace(EmptyField<eSubjectOption>.Instance, new LocalUserField("operator"),
                    new StringNamespaceField("site"), EmptyField<eActionOption>.Instance, EmptyField<eObjectOption>.Instance);

                Assert.True(NetFixture.run(() => got != null));
                // The record must arrive with an empty exception log and with its user field still
                // holding the local login.
                Assert.Empty(got.ExceptionLog.Exceptions);
                Assert.Equal("operator", (got.Message.User as LocalUserField).Login);
                collector.Dispose();
                publisher.Dispose();
            }
            finally { NetManager.Instance.removeNet("trace"); }
        }
    
        /// <summary>
        /// Keeps the last payload delivered. Completion and exception calls are ignored.
        /// </summary>
        class Receiver : iSubscriptionReceiver
        {
            public byte[] Data;
            public void data(iClientSubscription s, int mid, byte[] msg) { Data = msg; }
            public void complete(iClientSubscription s, Service.Push.eSubscriptionCloseReason reason) { }
            public void exception(iClientSubscription s, SubscriptionException ex) { }
        }

        [Fact]
        public void Push_subscription_receives_a_published_message()
        {
            var net = NetManager.Instance.createNet("push");
            try
            {
                var server_dev = bindTestDevice(net, "5", 6);
                var client_dev = bindTestDevice(net, "6", 7);
                var publisher = new PushPublisherService(server_dev);
                // Feed 3 is the one the subscription below asks for.
                var feed = publisher.createFeed(3);
                var subscriptions = new PushSubscriptionService(client_dev);
                var rx = new Receiver();
                // From the client device (its direction 1 leads to the hub) to the server at hub direction 5,
                // then into its point (0): the form in which the net reports the server as the sender.
                var sub = subscriptions.subscribe(new MailAddress(new NetPath("150")), 0, 3, rx);

                // Publishing starts only once the subscription reports Listening.
                Assert.True(NetFixture.run(() => sub.State == eSubscriptionState.Listening));
                Assert.True(feed.tryPub(new byte[] { 1, 2, 3 }));
                Assert.True(NetFixture.run(() => rx.Data != null));
                Assert.Equal(new byte[] { 1, 2, 3 }, rx.Data);
                subscriptions.Dispose();
                publisher.Dispose();
            }
            finally { NetManager.Instance.removeNet("push"); }
        }
    
        [Fact]
        public void DM_group_sees_the_device_come_online_and_its_rating()
        {
            var net = NetManager.Instance.createNet("dm");
            try
            {
                var dev = bindTestDevice(net, "8", 8);
                // onGetStatus returns this same object, so changing its rating later changes what
                // the following polls see.
                var status = new ComplexStatus { rating = ComplexStatus.eRating.Warning, state = ComplexStatus.eComplexState.On };
                var rcu = dev.installRCUDriver();
                rcu.onGetStatus = _ => status;

                // The example configuration is cut down to its first group holding one device.
                // That device is moved to path 8 and the test VID, has no telemetry and refreshes
                // every 1000 ms. The group's state equation is just the device's name.
                var conf = DMConf.Example;
                var group = conf.GroupList[0];
                conf.GroupList = new List<DMConf.Group> { group };
                var dc = group.DeviceList[0];
                dc.NetPath = "8";
                dc.VID = TestVid;
                dc.TelemetryList = new List<DMConf.Telemetry>();
                dc.OverrideRefreshTimeMs = 1000;
                group.DeviceList = new List<DMConf.Device> { dc };
                group.StateEquation = dc.Name;
                // The edited configuration is validated before DMService is built from it.
                conf.validate();
                var dm = new DMService(net, conf);
                var device = dm.Devices.Single();
                // The service is activated only after its devices exist.
                dm.Active = true;

                // The RCU client's handshake runs after 5 s offline.
                var group_node = dm.Groups.Single();
                // The RCU client's handshake runs after 5 s offline; the status poll follows.
                Assert.True(NetFixture.run(() => device.Link.Value.Equals(LinkState.Online) && device.DMRating.Equals(DMRating.Warn), 15000));
                // The group's rating must follow the device's Warn through the state equation.
                Assert.True(NetFixture.run(() => group_node.DMRating.Equals(DMRating.Warn)));

                // Raising the shared status to Alarm must move both the device and the group to
                // Alarm within 5000 ms.
                status.rating = ComplexStatus.eRating.Alarm;
                Assert.True(NetFixture.run(() => device.DMRating.Equals(DMRating.Alarm) && group_node.DMRating.Equals(DMRating.Alarm), 5000));
                dm.Dispose();
            }
            finally { NetManager.Instance.removeNet("dm"); }
        }
    }
}

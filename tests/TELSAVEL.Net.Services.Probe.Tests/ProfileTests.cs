/*
 * Drives a DMTelemetryCollectorService against a scripted probe gateway reached through a
 * ProbeLink, and checks the profile lifecycle: the open sequence, message delivery, user close and
 * terminate, a close after the interface is gone, topic parsing, a fatal open result and recovery
 * after the link drops. Each test instance builds its own link and collector in the constructor
 * and tears both down in Dispose. The fixture's Ticker pumps the work until a condition holds or
 * its timeout runs out. Messages and exceptions raised by the collector collect in two lists that
 * the tests poll.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TELSAVEL.Net.Services.Probe.Driver;
using TELSAVEL.Net.Services.Probe.Model;
using Tormeno.Net;
using Xunit;

namespace TELSAVEL.Net.Services.Probe.Tests
{
    /// <summary>
    /// The DM telemetry collector subscribes to a probe gateway (the device stand-in) over UDP on
    /// 127.0.0.1 (ProbeLink).
    /// </summary>
    [Collection("probe")]
    public class ProfileTests : IDisposable
    {
        /// <summary>
        /// Shared by all instances. Each constructor takes the current value and then adds 2, so
        /// instances made one after another in a run get distinct base ports (16500, 16502, ...).
        /// </summary>
        static int next_port = 16500;

        readonly ProbeFixture f;
        readonly ProbeLink link;
        readonly DMTelemetryCollectorService collector;
        /// <summary>
        /// Filled by the collector's onMessage handler in arrival order. Tests index into it, so it
        /// must start empty for each test.
        /// </summary>
        readonly List<iMessage> messages = new List<iMessage>();
        /// <summary>
        /// Every ProfileRuntimeException the collector reports, in order. Tests poll its count or
        /// filter it by type.
        /// </summary>
        readonly List<ProfileRuntimeException> errors = new List<ProfileRuntimeException>();

        public ProfileTests(ProbeFixture f)
        {
            this.f = f;
            link = new ProbeLink(next_port);
            next_port += 2;
            link.link();
            // The 500 ms timeouts keep the search, recovery and ping cycles short, so the waits
            // below can see their effects.
            collector = new DMTelemetryCollectorService(link.Net, new Library(f.Library), new NetPath())
            {
                SearchTimeout = 500,
                RecoveryTimeout = 500,
                PingTimeout = 500
            };
            collector.onMessage += (p, m) => messages.Add(m);
            collector.onException += (p, e) => errors.Add(e);
        }

        public void Dispose()
        {
            collector.Dispose();
            link.Dispose();
        }

        /// <summary>
        /// Single throws unless the collector holds exactly one keeper, so a test using this must
        /// have added exactly one device.
        /// </summary>
        ProfileKeeper keeper => collector.Profiles.Single();

        bool online() => keeper.State == ProfileKeeper.eState.Online;

        [Fact]
        public void A_profile_opens_starts_receives_a_message_and_closes()
        {
            var calls = new List<string>();
            link.Gate.Called += (name, args) => calls.Add(name);
            Assert.True(collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));
            // Distinct keeps first appearances in order. The gateway must therefore see getCaps,
            // openProfile and start1Profile in that order, though repeats of any of them are
            // allowed.
            Assert.Equal(new[] { "getCaps", "openProfile", "start1Profile" }, calls.Distinct());
            Assert.True(keeper.Profile.Own);

            // Two readings sent in one call must arrive as two separate messages, in the order
            // sent.
            link.sendTemperatures(0, 1, 215, -3);
            Assert.True(f.Ticker.run(() => messages.Count == 2));
            Assert.Equal("Temperature 215", messages[0].DisplayText);
            Assert.Equal("Temperature -3", messages[1].DisplayText);
            Assert.Equal("Power", messages[0].Topics.Single().Name);

            Assert.True(collector.remove(ProbeLink.GatePath));
            // Removing the device must end with the gateway receiving a kill action.
            Assert.True(f.Ticker.run(() => link.Actions.Contains(eProfileAction.paKill)));
        }

        [Fact]
        public void A_profile_closed_by_its_user_says_goodbye_to_the_gateway_and_reports_the_reply()
        {
            Assert.True(collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));

            ProbeResultCode rc = null;
            ((Profile)keeper.Profile).close(r => rc = r);
            // The reply comes through the callback, so the test waits until rc has been set before
            // checking it and the recorded dispose action.
            Assert.True(f.Ticker.run(() => rc != null));
            Assert.True(rc.Ok);
            Assert.Contains(eProfileAction.paDispose, link.Actions);
        }

        [Fact]
        public void A_profile_terminated_by_its_user_reports_the_reply()
        {
            Assert.True(collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));

            ProbeResultCode rc = null;
            ((Profile)keeper.Profile).terminate(r => rc = r);
            Assert.True(f.Ticker.run(() => rc != null));
            Assert.True(rc.Ok);
            // Terminate is checked like close, but the gateway must have seen a kill action rather
            // than a dispose.
            Assert.Contains(eProfileAction.paKill, link.Actions);
        }

        [Fact]
        public void A_profile_closed_after_its_client_lost_the_interface_is_lost_once()
        {
            Assert.True(collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(online, 10000));

            // A failed init leaves the client without its requests, so control answers at once
            // with Abort.
            var profile = (Profile)keeper.Profile;
            // init(null) must report failure, which leaves the driver in the state the close below
            // runs against.
            Assert.False(profile.Device.InterfaceDriver.init(null));
            var events = new List<ProfileRuntimeException>();
            profile.onException += (p, e) =>
            {
                events.Add(e);
                // Stops a close that keeps re-entering before the stack runs out.
                if (events.Count > 10)
                    throw new InvalidOperationException("close re-entered");
            };

            ProbeResultCode rc = null;
            profile.close(r => rc = r);
            // No ticker run comes first: rc is read right after close, so the failing reply has to
            // be delivered during the call itself.
            Assert.False(rc.Ok);
            // Exactly one ConnectionLost must be reported, and the profile must end offline.
            Assert.Single(events.OfType<ConnectionLost>());
            Assert.False(profile.Online);
        }

        [Fact]
        public void A_device_is_added_with_its_topics_listed_with_a_comma_and_a_space()
        {
            Assert.True(collector.add(new DMProbeDeviceConf { Path = "21", VID = ProbeFixture.cGateVid, TopicsList = "Power, Modes" }));
            // The comma-and-space list must parse into the topic mask of the wizard's profile
            // configuration, compared here with a fixed value.
            Assert.Equal(0x5u, ((GeneralProfileWizard)keeper.ProfileWizard).ProfileConf.topics);
        }

        [Fact]
        public void A_wrong_profile_password_comes_back_as_its_result_code()
        {
            // Scripts the gateway to answer openProfile with the WrongPassword result code.
            link.Gate.set("openProfile", "{rc: " + (int)eProfileResultCode.WrongPassword + "}");

            Assert.True(collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid));
            Assert.True(f.Ticker.run(() => errors.Count > 0, 10000));

            // The first reported error must carry the open's result code. Because that code is
            // fatal, the keeper ends offline with no profile.
            var e = Assert.IsType<OpenMethodResultCodeException>(errors[0]);
            Assert.True(e.ResultCode.Equal(eProfileResultCode.WrongPassword));
            Assert.True(e.ResultCode.IsFatal);
            Assert.Equal(ProfileKeeper.eState.Offline, keeper.State);
            Assert.Null(keeper.Profile);
        }

        [Fact]
        public void The_keeper_recovers_the_profile_after_the_link_drops()
        {
            // The gateway answers each ping with a pong notice.
            link.Gate.Called += (name, args) =>
            {
                // Only control calls whose action is a ping get a Pong notice, sent to the
                // client's address.
                if (name == "control" && (int)args["action"].Value == (int)eProfileAction.paPing)
                    link.Gate.raise("notice", "(h: 0, note: " + (int)eProfileNotice.Pong + ", arg: 0)", ProbeLink.ClientAddress);
            };
            collector.add(ProbeLink.GatePath, ProbeFixture.cGateVid);
            Assert.True(f.Ticker.run(online, 10000));
            var first = keeper.Profile;
            // The pongs keep it online while the link is up.
            Assert.False(f.Ticker.run(() => !online(), 3000));

            // With the link down, pings go unanswered, so the first ConnectionLost must give
            // PingTimeout as its reason.
            link.unlink();
            Assert.True(f.Ticker.run(() => !online(), 10000));
            var lost = errors.OfType<ConnectionLost>().First();
            Assert.Equal(eProfileConnectionLostReason.PingTimeout, lost.Reason);

            link.link();
            // Recovery must produce a new Profile object rather than keep the old one.
            Assert.True(f.Ticker.run(() => online() && keeper.Profile != first, 20000));
            // No reading was sent before this, so the first one after recovery lands at index 0.
            link.sendTemperatures(0, 2, 7);
            Assert.True(f.Ticker.run(() => messages.Count == 1));
            Assert.Equal("Temperature 7", messages[0].DisplayText);
        }
    }
}

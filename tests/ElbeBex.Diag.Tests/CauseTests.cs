/*
 * Runs the diagnostics viewer's cause models against a live DIAG server. CreateNet compiles and
 * loads the shipped descriptions once per process, then gives each test its own net. BindServer
 * puts a device at a path and attaches a DiagServer to it. A DiagnosticService subscribes to that
 * device, and Run advances the net until the expected state appears. The tests check that a cause
 * change on the server reaches the cause list and the history, and how the cause filter matches
 * words.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Tormeno.Net;
using Tormeno.Net.Libs;
using Tormeno.Net.Service.Diag;
using Tormeno.Net.Service.Diag.Server;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.Diag.Tests
{
    /// <summary>
    /// The viewer's causes over 030's Diag service: a DIAG server on a device of a net in memory
    /// (uddb/TestDevice.dev, channel dcPower), the client service polling it, and the window's cause
    /// list and diagnostic history joined as DiagWindowViewModel.Open joins them (its lens model and
    /// the list's filter view are WPF, followed through the code).
    /// </summary>
    [Collection("net")]
    public class CauseTests : IDisposable
    {
        /// <summary>
        /// Device id used both to look up the description and to subscribe to the device.
        /// </summary>
        const int TestVid = 900;
        /// <summary>
        /// Init and _inited together make the compile, load and NetManager init happen only once,
        /// even when several test classes call CreateNet.
        /// </summary>
        static readonly object Init = new object();
        static bool _inited;
        readonly iVirtualNet _net;

        public CauseTests()
        {
            _net = CreateNet();
        }

        /// <summary>
        /// A new net in memory over the descriptions beside the tests (the shipped uddb/ and
        /// TestDevice.dev), compiled and loaded once per process.
        /// </summary>
        internal static iVirtualNet CreateNet()
        {
            lock (Init)
            {
                if (!_inited)
                {
                    // Makes code-page encodings available through Encoding, before any description
                    // is compiled or loaded.
                    Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
                    // The folder name includes the process id, so separate test processes never
                    // write into the same image.
                    var image = Path.Combine(Path.GetTempPath(), "elbebex-diag-tests-" + Environment.ProcessId);
                    Directory.CreateDirectory(image);
                    Assert.True(new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), image,
                        new List<string> { "ru" }, new List<string>(), new List<string>()));
                    var db = new Tormeno.UDDB.UDDB();
                    db.load(image, "ru");
                    // A ManualTicker is used, so the net only moves forward when syncTick is
                    // called, as Run does.
                    NetManager.Instance.init(db, new ManualTicker());
                    _inited = true;
                }
            }
            // The GUID gives each net a unique name, so tests never share one. Dispose removes the
            // net by that name.
            return NetManager.Instance.createNet("diag-" + Guid.NewGuid().ToString("N"));
        }

        public void Dispose() => NetManager.Instance.removeNet(_net.Name);

        /// <summary>
        /// Polls done, ticking the net before each check and sleeping 2 ms between checks, for up
        /// to ms milliseconds (10 s by default). It checks once more after the deadline, so a
        /// condition that became true on the last tick still counts.
        /// </summary>
        internal static bool Run(Func<bool> done, int ms = 10000)
        {
            var end = DateTime.Now.AddMilliseconds(ms);
            while (DateTime.Now < end)
            {
                NetManager.Instance.syncTick();
                if (done()) return true;
                Thread.Sleep(2);
            }
            return done();
        }

        DiagServer BindServer(string path)
        {
            // The device gets serial number 1 and is bound at direction 1 of the given path. The
            // URB, NODE and INFRA drivers are installed before the DiagServer is attached.
            var dev = new VirtualDevice(new DeviceCard(TestVid) { SN = 1 }, NetManager.Instance.DeviceLibrary.getDevice(TestVid));
            Assert.Equal(eVirtualNetResult.Ok, _net.bind(new NetPath(path), dev, 1));
            dev.installURBDriver();
            dev.installNODEDriver();
            dev.installINFRADriver();
            return new DiagServer(dev, new Library(NetManager.Instance.DeviceLibrary));
        }

        [Fact]
        public void A_cause_change_on_the_device_reaches_the_cause_list_and_the_diagnostic_history()
        {
            var server = BindServer("3");
            var fan = server.Map.getCause("dcPower", "Fan");
            var service = new DiagnosticService(_net, new Library(NetManager.Instance.DeviceLibrary)) { RefreshTimeout = 200 };
            var device = (DiagDevice)service.subscribe(new MailAddress(new NetPath("3")), TestVid);
            // The cause models are built from device.Map, so the test waits for the map to arrive
            // first.
            Assert.True(Run(() => device.Map != null));

            var window = new TileWindowViewModel();
            var causeList = new CauseListViewModel();
            var history = new DiagnosticHistoryViewModel();
            window.Items.Add(causeList);
            window.Items.Add(history);
            foreach (var cause in device.Map.Channels.SelectMany(ch => ch.Causes))
            {
                // Parent links each cause to the list inside the window. History generation is
                // switched on after the cause is added, so its state changes reach the history.
                var c = new DiagCauseViewModel(device, cause, false) { Parent = causeList };
                causeList.CauseItems.Add(c);
                c.IsGenerateHistory = true;
            }
            var fanVm = causeList.CauseItems.Single(c => c.Id.EndsWith(".Fan"));
            // Waiting until the Fan cause is online means the alarm below is seen as a change from
            // a known state.
            Assert.True(Run(() => device.Online && device.Map.getCause("dcPower", "Fan").Online));

            // The alarm is raised on the server side. It must travel through polling to reach
            // fanVm.
            fan.change(eCauseState.Alarm, false);
            Assert.True(Run(() => fanVm.State == StateEnum.Alarm));

            // The single alarm produces exactly one history entry, carrying the cause's id and its
            // name.
            var entry = Assert.Single(history.DiagnosticItems);
            Assert.Equal(StateEnum.Alarm, entry.State);
            Assert.Equal(fanVm.Id, entry.Id);
            Assert.Equal("Fan", entry.DisplayName);
            service.Dispose();
        }

        [Fact]
        public void The_cause_filter_keeps_only_causes_matching_every_word()
        {
            var server = BindServer("4");
            var service = new DiagnosticService(_net, new Library(NetManager.Instance.DeviceLibrary));
            var device = service.subscribe(new MailAddress(new NetPath("4")), TestVid);
            Assert.True(Run(() => device.Map != null));
            var causes = device.Map.Channels.SelectMany(ch => ch.Causes)
                .Select(c => new DiagCauseViewModel(device, c)).ToList();

            // Matching ignores case: "fan" matches the cause Fan.
            Assert.Equal(new[] { "Fan" }, causes.Where(c => c.Filter("fan")).Select(c => c.DisplayName));
            Assert.Equal(new[] { "Supply" }, causes.Where(c => c.Filter("SUP 4")).Select(c => c.DisplayName));
            // Every word must match. "nothing" matches no cause, so no cause passes.
            Assert.DoesNotContain(causes, c => c.Filter("fan nothing"));
            // A blank filter keeps both of the device's two causes.
            Assert.Equal(2, causes.Count(c => c.Filter(" ")));
            service.Dispose();
        }
    }
}

using System;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Devices;
using ElbeBex.UrbNet;
using Tests.Shared;
using Tormeno.Net;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Xunit;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace ElbeBex.TimeSync.Tests
{
    /// <summary>
    /// The localizer complex LOC (uddb/LOC.dev) put up by the device stand-in on a stepped net, its
    /// RTC answered from the description (the clock as set, the sync reply as scripted); the net
    /// work runs on one thread of its own, as in the program.
    /// </summary>
    public class ClockNet : IDisposable
    {
        public const string Path = "2";
        readonly string bin;
        readonly SingleThreadTaskScheduler scheduler = new SingleThreadTaskScheduler("net", 1000);

        public ClockNet()
        {
            bin = TestNet.start("timesync-tests", Ticker);
            Net = NetManager.Instance.createNet("NET");
            Rtc = StandIn.of(TestNet.standIn(Net, "LOC", Path)).getInterface("RTC");
            TestNet.refresh(Ticker, Net);
            Factory = new TaskFactory(scheduler);
        }

        public StepTicker Ticker { get; } = new StepTicker();
        public iVirtualNet Net { get; }
        public DescribedInterface Rtc { get; }
        public TaskFactory Factory { get; }

        /// <summary>Steps the net on its thread until the task ends; its result or its exception.</summary>
        public T Pump<T>(Task<T> task) => Ticker.pump(Factory, task);

        public void Pump(Task task) => Ticker.pump(Factory, task);

        public void Dispose()
        {
            scheduler.Dispose();
            try { Directory.Delete(bin, true); } catch { }
        }
    }

    /// <summary>
    /// The window's clock jobs through 027's RtcDriver on the complex. RtcDriver.Init takes its URB
    /// connection from UrbNetService, a WPF DispatcherObject that does not load here: the test gives
    /// the driver the connection (NetUrb) its Init opens, in the field Init sets.
    /// </summary>
    public class RtcTests : IClassFixture<ClockNet>
    {
        readonly ClockNet net;

        public RtcTests(ClockNet net)
        {
            this.net = net;
        }

        RtcDriver CreateDriver()
        {
            var urb = new NetUrb(net.Net, net.Net.MasterHub, net.Factory);
            net.Pump(urb.Init(ClockNet.Path, "RTC"));
            var driver = new RtcDriver();
            typeof(RtcDriver).GetField("_rtc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(driver, urb);
            return driver;
        }

        [Fact]
        public void Offered_for_the_complex_whose_clock_reads_into_a_date_and_a_malformed_one_raises_the_format_error()
        {
            Assert.True(DeviceLinks.offered<TimeSyncDeviceLink>(net.Net, ClockNet.Path, new OpenTimeSyncEditorPermission()));
            var driver = CreateDriver();
            var time = new DateTime(2024, 3, 5, 10, 20, 30);
            net.Rtc.set("clock", "{date: " + UrbClock.native2urbDate(time) + "}");
            Assert.Equal(time, net.Pump(driver.ReadDateTime()));

            net.Rtc.set("clock", "{date: " + UrbClock.urbDate(24, 14, 4, 10, 20, 30) + "}"); // month 15
            Assert.Throws<RtcDeviceTimeFormatException>(() => net.Pump(driver.ReadDateTime()));
        }

        [Fact]
        public void Sync_writes_the_PC_time_in_the_device_format_and_a_refusal_is_no_success()
        {
            Tuple syncArgs = null;
            net.Rtc.Called += (name, args) => syncArgs = name == "sync" ? (Tuple)args.clone() : syncArgs;
            net.Rtc.set("sync", "1");
            var vm = new SyncTimeWindowViewModel(null);
            typeof(SyncTimeWindowViewModel).GetField("_rtc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, CreateDriver());

            var before = DateTime.Now;
            vm.Sync();
            net.Pump(Task.Run(() => SpinWait.SpinUntil(() => vm.IsSuccess, 10000)));
            var after = DateTime.Now;

            Assert.True(vm.IsSuccess);
            var written = UrbClock.urbDate2Native((uint)syncArgs.getItem(1).Value);
            Assert.InRange(written, before.AddTicks(-(before.Ticks % TimeSpan.TicksPerSecond)), after);
            Assert.Equal(UrbClock.native2urbTime(written), (uint)syncArgs.getItem(0).Value);

            net.Rtc.set("sync", "0");
            Assert.Throws<RtcSyncException>(() => net.Pump(CreateDriver().WriteDateTime(DateTime.Now)));
        }
    }
}

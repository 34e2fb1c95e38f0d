using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ElbeBex.UrbNet;
using Tormeno.Net.Desc;
using Tormeno.Net.Gears;
using Instance = Tormeno.Net.Desc.Instance;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.TimeSync.Tests
{
    /// <summary>
    /// The window's clock jobs through 027's RtcDriver. The driver's own URB connection comes from
    /// UrbNetService, a WPF DispatcherObject, so here it is a device double answering from the
    /// compiled RTC interface (uddb/RTC.ifc); it is set into the driver's field as Init would.
    /// </summary>
    public class RtcTests : IDisposable
    {
        readonly string bin = Path.Combine(Path.GetTempPath(), "timesync-tests-" + Guid.NewGuid().ToString("N"));
        readonly iInterface rtcIfc;
        readonly Instance clock;
        Instance syncArgs;
        int syncResult = 1;

        public RtcTests()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            Directory.CreateDirectory(bin);
            Assert.True(new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin,
                new List<string> { "ru" }, new List<string>(), new List<string>()));
            var db = new UDDB();
            db.load(bin, "ru");
            rtcIfc = new DeviceLibrary(db).getDevice(0).getInterface("RTC");
            clock = rtcIfc.Properties.getItem("clock").Type.instantiate();
        }

        public void Dispose()
        {
            Directory.Delete(bin, true);
        }

        RtcDriver CreateDriver()
        {
            var urb = Double.Create<IUrbDriver>((name, args) =>
                name == "Property" ? Double.Create<IUrbProperty>((n, a) => Task.FromResult(clock))
                : name == "Method" ? Double.Create<IUrbMethod>((n, a) =>
                {
                    if (n == "CreateArgs") return new Tormeno.Net.Desc.Tuple(rtcIfc.Methods.getItem("sync").Args);
                    syncArgs = (Instance)a[0];
                    var ret = rtcIfc.Methods.getItem("sync").RetType.instantiate();
                    ret.Value = syncResult;
                    return Task.FromResult(ret);
                })
                : null);
            var driver = new RtcDriver();
            typeof(RtcDriver).GetField("_rtc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(driver, urb);
            return driver;
        }

        [Fact]
        public async Task Device_clock_reads_into_a_date_and_a_malformed_one_raises_the_format_error()
        {
            var driver = CreateDriver();
            var time = new DateTime(2024, 3, 5, 10, 20, 30);
            clock.Value.date = UrbClock.native2urbDate(time);
            Assert.Equal(time, await driver.ReadDateTime());

            clock.Value.date = UrbClock.urbDate(24, 14, 4, 10, 20, 30); // month 15
            await Assert.ThrowsAsync<RtcDeviceTimeFormatException>(() => driver.ReadDateTime());
        }

        [Fact]
        public void Sync_writes_the_PC_time_in_the_device_format_and_a_refusal_is_no_success()
        {
            var vm = new SyncTimeWindowViewModel(null);
            typeof(SyncTimeWindowViewModel).GetField("_rtc", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(vm, CreateDriver());

            var before = DateTime.Now;
            vm.Sync();
            var after = DateTime.Now;

            Assert.True(vm.IsSuccess);
            var written = UrbClock.urbDate2Native((uint)syncArgs.getItem(1).Value);
            Assert.InRange(written, before.AddTicks(-(before.Ticks % TimeSpan.TicksPerSecond)), after);
            Assert.Equal(UrbClock.native2urbTime(written), (uint)syncArgs.getItem(0).Value);

            syncResult = 0;
            vm.Sync();
            Assert.False(vm.IsSuccess);
        }
    }

    /// <summary>
    /// A test double of an interface: every call goes to one handler (method name, arguments).
    /// </summary>
    public class Double : DispatchProxy
    {
        Func<string, object[], object> handler;

        public static T Create<T>(Func<string, object[], object> handler)
        {
            var proxy = DispatchProxy.Create<T, Double>();
            ((Double)(object)proxy).handler = handler;
            return proxy;
        }

        protected override object Invoke(System.Reflection.MethodInfo targetMethod, object[] args)
        {
            return handler(targetMethod.Name, args);
        }
    }
}

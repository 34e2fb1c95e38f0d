/*
 * Covers two parts of saving in the INFRA window: the view model's name validation, read through
 * its indexer and CanSave, and a round trip of the "identity" property through a net built in
 * memory. The round trip compiles the uddb descriptions into a temp folder and loads them. It then
 * initialises the NetManager singleton, binds a console virtual device with URB and INFRA drivers,
 * and reaches the device through a remote interface. Each get or set action is started, then
 * driven by Run until it completes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Tormeno.Net;
using Tormeno.Net.FrontEnd;
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using Xunit;

namespace ElbeBex.Infra.Tests
{
    public class InfraTests
    {
        /// <summary>
        /// The editor refuses a name over 8 levels, one of 128 characters or more, and a level that
        /// is not a letter followed by letters, digits or '_'; Save follows the result.
        /// </summary>
        [Fact]
        public void Network_name_validation_accepts_a_dotted_path_and_refuses_bad_ones()
        {
            var vm = new InfraWindowViewModel(null);

            vm.DeviceName = "region.airport.dme_1";
            // A null from the indexer means the name has no error.
            Assert.Null(vm["DeviceName"]);
            Assert.True(vm.CanSave);

            // Refused in turn: nine levels, 129 characters, a '-' inside a level, and an empty
            // level between two dots.
            foreach (var bad in new[] { "a1.b2.c3.d4.e5.f6.g7.h8.i9", new string('a', 129), "region.air-port", "region..dme" })
            {
                vm.DeviceName = bad;
                Assert.NotNull(vm["DeviceName"]);
                Assert.False(vm.CanSave);
            }

            // Exactly eight levels pass, so the level limit is inclusive.
            vm.DeviceName = "a1.b2.c3.d4.e5.f6.g7.h8";
            Assert.Null(vm["DeviceName"]);
            Assert.True(vm.CanSave);
        }

        /// <summary>
        /// Save's round: the identity read from a device's INFRA "identity" property (030's INFRA
        /// server driver, in memory), renamed and written back, reads back with the new name.
        /// </summary>
        [Fact]
        public void Identity_written_to_the_INFRA_driver_reads_back()
        {
            // Code-page encodings are not built into .NET Core. The provider is registered before
            // the compile and load below.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            var bin = Path.Combine(Path.GetTempPath(), "infra-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            try
            {
                Assert.True(new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin,
                    new List<string> { "ru" }, new List<string>(), new List<string>()));
                var db = new UDDB();
                db.load(bin, "ru");
                // The net moves forward only when Run calls NetManager.syncTick.
                NetManager.Instance.init(db, new ManualTicker());
                var net = NetManager.Instance.createNet("infra");
                const int vid = (int)WellKnownDevice.Console;
                var dev = new VirtualDevice(new DeviceCard(vid) { SN = 5 }, NetManager.Instance.DeviceLibrary.getDevice(vid));
                Assert.Equal(eVirtualNetResult.Ok, net.bind(new NetPath("3"), dev, 0));
                dev.installURBDriver();
                dev.installINFRADriver();
                // The interface is opened at the device's path "3" with the Infra interface id,
                // acting as SystemUser.
                var infra = net.MasterHub.createRemoteInterface(new NetPath("3"),
                    WellKnownStuff.getInterfaceID(WellKnownInterface.Infra), vid, SystemUser.Instance);

                var identity = Read(infra);
                identity.Name = "region.airport.dme_1";
                var set = infra.setAction("identity");
                // The new identity is written into the action's Value before start, so the set
                // carries the renamed record.
                identity.SerializeTo(set.Value);
                Assert.True(set.start());
                Assert.True(Run(() => set.Complete));
                // Result.ToString serves as the failure message when the action does not succeed.
                Assert.True(set.Result.Ok, set.Result.ToString());

                var back = Read(infra);
                Assert.Equal("region.airport.dme_1", back.Name);
                Assert.False(back.UseStaticAPath);
            }
            finally
            {
                // The NetManager singleton outlives this test, so its net is removed before the
                // folder that holds the compiled descriptions is deleted.
                NetManager.Instance.removeNet("infra");
                Directory.Delete(bin, true);
            }
        }

        /// <summary>
        /// Runs a get of "identity" to completion, asserts that it succeeded, and decodes the
        /// returned value into an Identity.
        /// </summary>
        static Identity Read(iRemoteClientInterface infra)
        {
            var get = infra.getAction("identity");
            Assert.True(get.start());
            Assert.True(Run(() => get.Complete));
            Assert.True(get.Result.Ok, get.Result.ToString());
            var identity = new Identity();
            identity.DeserializeFrom(get.Value);
            return identity;
        }

        static bool Run(Func<bool> done)
        {
            // Run ticks, checks, then sleeps 2 ms, for up to five seconds. The final check catches
            // a condition met during the last sleep. On timeout it returns false, and the callers
            // assert on that result.
            var end = DateTime.Now.AddSeconds(5);
            while (DateTime.Now < end)
            {
                NetManager.Instance.syncTick();
                if (done()) return true;
                Thread.Sleep(2);
            }
            return done();
        }
    }
}

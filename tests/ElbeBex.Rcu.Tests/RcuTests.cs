/*
 * Checks 027's data wrappers and view models against instances of types from the shipped
 * descriptions. UddbFixture compiles the uddb folder into a fresh temporary directory once for the
 * test class, loads it in "ru", and deletes the directory on dispose. Create instantiates a
 * described type by full name. The tests fill such an instance, deserialize it into a wrapper, and
 * feed the wrapper to a view model or stream row to check the shown values and states.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using ElbeBex.View;
using Tormeno.Net.Desc;
using Tormeno.UDDB;
using Xunit;
using Instance = Tormeno.Net.Desc.Instance;
using RcuServerStatus = Tormeno.Net.Driver.RCU.ComplexStatus;

namespace ElbeBex.Rcu.Tests
{
    /// <summary>
    /// Compiles the shipped descriptions once, so the tests fill 027's data wrappers
    /// from instances of the described types.
    /// </summary>
    public class UddbFixture : IDisposable
    {
        readonly string bin;

        public UddbFixture()
        {
            // Registers the code-page encodings, which .NET Core does not provide by default,
            // before anything is compiled or loaded.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            // The "N" format gives 32 hex digits with no hyphens, so each fixture gets its own
            // output directory.
            bin = Path.Combine(Path.GetTempPath(), "rcu-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(bin);
            new Compiler().compile(Path.Combine(AppContext.BaseDirectory, "uddb"), bin, new List<string> { "ru" }, new List<string>(), new List<string>());
            var db = new UDDB();
            db.load(bin, "ru");
            Library = new DeviceLibrary(db);
        }

        public iDeviceLibrary Library { get; }

        public Instance Create(string fullName)
        {
            // An unknown type name fails here with the name in the message, rather than as a null
            // dereference in instantiate.
            var type = Library.getType(fullName) ?? throw new ArgumentException("No type " + fullName);
            return type.instantiate();
        }

        public void Dispose()
        {
            // Deletes recursively, including everything the compiler wrote.
            Directory.Delete(bin, true);
        }
    }

    public class RcuTests : IClassFixture<UddbFixture>
    {
        readonly UddbFixture db;

        public RcuTests(UddbFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void Complex_state_shows_a_kit_fault_as_its_rating()
        {
            // The complex as the server side reports it: a Warning rating, switched on, under
            // remote control.
            var server = new RcuServerStatus
            {
                rating = RcuServerStatus.eRating.Warning,
                state = RcuServerStatus.eComplexState.On,
                mode = RcuServerStatus.eMode.RemoteControl,
            };
            server.kit1.state = RcuServerStatus.eKitState.Active;
            server.kit1.rating = RcuServerStatus.eRating.Ok;
            server.kit2.state = RcuServerStatus.eKitState.Reserve;
            // Kit 2 is the reserve kit and in Alarm; kit 1 is active and Ok.
            server.kit2.rating = RcuServerStatus.eRating.Alarm;
            var inst = db.Create("RCU_C.ComplexStatus");
            // The server status is saved into a described instance and read back by the wrapper,
            // so both sides must agree on the RCU_C.ComplexStatus layout.
            server.save(inst);
            var status = new ComplexStatus();
            status.DeserializeFrom(inst);
            var vm = new ComplexStateViewModel();

            // Sends the connection state before the status, as the rows are checked in the
            // connected case.
            vm.OnNext(ConnectionStateEnum.Connected);
            vm.OnNext(status);

            // Kit 2's Alarm rating shows as an error row and kit 1's Ok as normal. The complex's
            // Warning rating shows as a warning.
            Assert.Equal(("Авария", ValueStateEnum.Error), (vm["Комплект 2"].Value, vm["Комплект 2"].State));
            Assert.Equal(("Норма", ValueStateEnum.Normal), (vm["Комплект 1"].Value, vm["Комплект 1"].State));
            Assert.Equal(("Ухудшение", ValueStateEnum.Warning), (vm["Оценка маяка"].Value, vm["Оценка маяка"].State));
            // The state row names the active kit, which here is kit 1.
            Assert.Equal(("Комплект 1", ValueStateEnum.Normal), (vm["Состояние"].Value, vm["Состояние"].State));
            Assert.Equal("ДУ", vm["Режим работы"].Value);

            // A lost link marks the beacon's rows unknown: they can no longer be trusted.
            vm.OnNext(ConnectionStateEnum.Disconnected);
            // On disconnect, the connection row itself turns to Error.
            Assert.Equal(ValueStateEnum.Error, vm["Связь"].State);
            Assert.Equal(ValueStateEnum.Unknown, vm["Комплект 2"].State);
        }

        /// <summary>
        /// Builds a monitor channel reading through a MonDevILS2.ChannelRtt instance, setting its
        /// narr and wide fields via dynamic access.
        /// </summary>
        MonDevChannelRtt Reading(double narrow, double wide)
        {
            var inst = db.Create("MonDevILS2.ChannelRtt");
            inst.Value.narr = narrow;
            inst.Value.wide = wide;
            var rtt = new MonDevChannelRtt();
            rtt.DeserializeFrom(inst);
            return rtt;
        }

        [Fact]
        public void Ils_channel_passes_an_in_limit_value_and_flags_an_out_of_limit_one()
        {
            var sdm = new SDMChannelStreamViewModel(0, null);
            // The first RttLimits argument bounds the low side and the third the high side. Narrow
            // SDM runs 30 to 50 and wide SDM 20 to 60.
            sdm.UpdateLimit(new ChannelLimitsData
            {
                SDMNarrow = new RttLimits(30, 40, 50),
                SDMWide = new RttLimits(20, 40, 60),
                DDMNarrow = new RttLimits(-1, 0, 1),
                IsControled = true,
            });

            // A reading of 40 is inside both ranges, so neither overflow is flagged, and
            // IsControled follows the limits.
            sdm.UpdateValue(Reading(40, 40));
            Assert.True(sdm.IsControled);
            Assert.Equal((OverflowState.Normal, OverflowState.Normal), (sdm.Narrow.MinOverflow, sdm.Narrow.MaxOverflow));

            // 55 is past the narrow SDM limits but inside the wide ones.
            sdm.UpdateValue(Reading(55, 55));
            Assert.Equal(OverflowState.Error, sdm.Narrow.MaxOverflow);
            Assert.Equal(OverflowState.Normal, sdm.Wide.MaxOverflow);

            // 25 is below narrow's 30 and 10 is below wide's 20, so both low-side overflows are
            // errors.
            sdm.UpdateValue(Reading(25, 10));
            Assert.Equal(OverflowState.Error, sdm.Narrow.MinOverflow);
            Assert.Equal(OverflowState.Error, sdm.Wide.MinOverflow);
        }

        [Fact]
        public void Vor_signal_leaves_no_data_when_the_modulator_sends_again()
        {
            var rtt = new VorRtt();

            // A null modulator reading marks the signal as having no data and clears PoutSB1.
            rtt.OnNext((VorModRtt)null);
            Assert.True(rtt.NoData);
            Assert.Null(rtt.PoutSB1);

            // The next real reading restores the value and clears NoData.
            rtt.OnNext(new VorModRtt { PoutSB1 = 12.5 });
            Assert.Equal(12.5, rtt.PoutSB1);
            Assert.False(rtt.NoData);
        }
    }
}

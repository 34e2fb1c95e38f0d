/*
 * Round-trips the DTO wrappers through fresh instances from UddbFixture.Create. Each test fills
 * either the device-side driver object or the wrapper, writes it into the instance and reads it
 * back with the wrapper or with the other side's reader. The tests cover RCU status, complex
 * composition, ILS channel limits, field monitor frequency, marker config and faults, DME kit
 * state bits, enum code checks and dynamic array access.
 */
using System.Collections.Generic;
using ElbeBex.Core.Common;
using Tormeno.Net.Desc;
using Xunit;
using RcuServerStatus = Tormeno.Net.Driver.RCU.ComplexStatus;

namespace ElbeBex.UrbNet.Tests
{
    /// <summary>
    /// The drivers' data wrappers over instances of the described types: what a device (030's
    /// server drivers) writes is what the wrapper reads, and what it writes reads back.
    /// </summary>
    [Collection("uddb")]
    public class DtoTests
    {
        /// <summary>
        /// Shared fixture from the uddb collection, so the descriptions are compiled once for all
        /// these tests.
        /// </summary>
        readonly UddbFixture db;

        public DtoTests(UddbFixture db)
        {
            this.db = db;
        }

        [Fact]
        public void Rcu_status_reads_what_the_RCU_server_driver_writes()
        {
            // The RCU server driver's own status type fills the instance, so the wrapper is
            // checked against what a device writes rather than against its own serializer.
            var server = new RcuServerStatus
            {
                rating = RcuServerStatus.eRating.Warning,
                state = RcuServerStatus.eComplexState.On,
                mode = RcuServerStatus.eMode.Service,
                RC = true,
                supply1 = RcuServerStatus.SupplyState.Valid | RcuServerStatus.SupplyState.BatteryLow,
            };
            server.kit1.state = RcuServerStatus.eKitState.Active;
            server.kit1.rating = RcuServerStatus.eRating.Ok;
            server.kit2.state = RcuServerStatus.eKitState.Reserve;
            server.kit2.rating = RcuServerStatus.eRating.Alarm;
            server.env.valid = true;
            server.env.temperature = -5;
            server.env.status = RcuServerStatus.EnviromentStatus.SmokeSensor;
            var inst = db.Create("RCU_C.ComplexStatus");
            // save writes the fields into the RCU_C.ComplexStatus instance; supply2 is left at its
            // default, which the wrapper must read as not valid.
            server.save(inst);

            var status = new ComplexStatus();
            status.DeserializeFrom(inst);

            Assert.True(status.IsValid);
            Assert.Equal(RatingEnum.Warning, status.Raiting.Value);
            Assert.Equal(ComplexStateEnum.On, status.State.Value);
            Assert.Equal(ModeEnum.Service, status.Mode.Value);
            Assert.True(status.Rc);
            Assert.Equal(KitStateEnum.Active, status.Kit1.State.Value);
            Assert.Equal(RatingEnum.Alarm, status.Kit2.Raiting.Value);
            Assert.True(status.Suply1.IsValid && status.Suply1.BatteryLow && !status.Suply1.AcFail);
            Assert.False(status.Suply2.IsValid);
            Assert.Equal(-5, status.Environment.Temperature);
            Assert.True(status.Environment.SmokeSensor && !status.Environment.AcFail1);
        }

        [Fact]
        public void Complex_round_trips_and_its_units_read_as_the_CPX_server_packs_them()
        {
            var info = new ComplexInfo { Cid = 352 };
            info.Params.PowerOnDelay = 30;
            info.Params.ReuseFailedKit = true;
            info.Params.Reserve.Value = ReservTypeEnum.Hot;
            // The items are added with Direction 2 first and then 1, and the assertions check that
            // this order is kept.
            info.Items.Add(new ComplexItem { Direction = 2, Vid = 354, Kit = new KitType { Value = KitTypeEnum.Kit1 } });
            info.Items.Add(new ComplexItem { Direction = 1, Vid = 354, Kit = new KitType { Value = KitTypeEnum.Common }, Optional = true });
            var inst = db.Create("CPX.Complex");

            info.SerializeTo(inst);
            var back = new ComplexInfo();
            back.DeserializeFrom(inst);
            // The CPX driver's Units reads the same items array, so item 1 (the optional common
            // unit) must come out with VID 354.
            var units = new Tormeno.Net.Driver.CPX.Units();
            units.load(inst.getItem("items"));

            Assert.Equal(352, back.Cid);
            Assert.Equal(30, back.Params.PowerOnDelay);
            Assert.True(back.Params.ReuseFailedKit);
            Assert.Equal(ReservTypeEnum.Hot, back.Params.Reserve.Value);
            Assert.Equal(new[] { 2, 1 }, new[] { back.Items[0].Direction, back.Items[1].Direction });
            Assert.Equal(KitTypeEnum.Common, back.Items[1].Kit.Value);
            Assert.True(back.Items[1].Optional && !back.Items[0].Optional);
            Assert.Equal(354, units.getItem(1).VID);
            Assert.Equal(Tormeno.Net.Driver.CPX.eKit.Common, units.getItem(1).Kit);
            Assert.True(units.getItem(1).Optional);
        }

        [Fact]
        public void Channel_limits_round_trip_with_their_control_flag()
        {
            var limits = new ChannelLimitsData { ChannelGain = -3, ChannelRealIndex = 7 };
            var all = new List<RttLimits>();
            // Twelve distinct triples (i, i+0.5, i+1) keep every limit field distinguishable; for
            // example, DDMWide gets all[3] = (3, 3.5, 4) and DiffPhazeWide0 gets all[11] = (11,
            // 11.5, 12).
            for (var i = 0; i < 12; i++)
                all.Add(new RttLimits(i, i + 0.5, i + 1));
            limits.SDMNarrow = all[0]; limits.SDMWide = all[1]; limits.DDMNarrow = all[2]; limits.DDMWide = all[3];
            limits.MAGNarrow = all[4]; limits.MAGWide = all[5]; limits.MAGNarrow90 = all[6]; limits.MAGWide90 = all[7];
            limits.MAGNarrow150 = all[8]; limits.MAGWide150 = all[9]; limits.DiffPhazeNarr0 = all[10]; limits.DiffPhazeWide0 = all[11];

            // Each pass writes into a fresh instance, so a flag stuck at one value or carried over
            // from the previous pass would fail.
            foreach (var controlled in new[] { true, false })
            {
                limits.IsControled = controlled;
                var inst = db.Create("MonDevILS2.ChannelLimits");
                limits.SerializeTo(inst);
                var back = new ChannelLimitsData();
                back.DeserializeFrom(inst);

                Assert.Equal(controlled, back.IsControled);
                Assert.Equal(-3, back.ChannelGain);
                Assert.Equal(7, back.ChannelRealIndex);
                Assert.Equal((3.0, 3.5, 4.0), (back.DDMWide.Min, back.DDMWide.Avg, back.DDMWide.Max));
                Assert.Equal((11.0, 11.5, 12.0), (back.DiffPhazeWide0.Min, back.DiffPhazeWide0.Avg, back.DiffPhazeWide0.Max));
            }
        }

        [Fact]
        public void Field_monitor_settings_round_trip()
        {
            var freq = new FFMSettingsFreq { AlarmEnabled = true };
            freq.CurrFreq.Freq = 108100;
            // Distinct signed values for Up, Mid and Dowm catch fields that are swapped or that
            // lose their sign.
            freq.CurrFreq.CarrCfg = new FFMBounds { Up = 1.5, Mid = 0.25, Dowm = -1.5 };
            freq.CurrFreq.FreqCorr = new FFMFreqCorr { ManualOffs = -12, EnAutoFreq = true };
            var inst = db.Create("FFM2.FreqPar");

            freq.SerializeTo(inst);
            var back = new FFMSettingsFreq();
            back.DeserializeFrom(inst);
            var channel = db.Create("FFM2.ChannelNumber");
            // The channel-number enum wrapper is checked separately, on its own described type.
            new FFMChannelNumber { Value = FFMChannelNumberEnum.Channel2 }.SerializeTo(channel);
            var readChannel = new FFMChannelNumber();
            readChannel.DeserializeFrom(channel);

            Assert.True(back.AlarmEnabled);
            Assert.Equal(108100, back.CurrFreq.Freq);
            Assert.Equal((1.5, 0.25, -1.5), (back.CurrFreq.CarrCfg.Up, back.CurrFreq.CarrCfg.Mid, back.CurrFreq.CarrCfg.Dowm));
            Assert.Equal(-12, back.CurrFreq.FreqCorr.ManualOffs);
            Assert.True(back.CurrFreq.FreqCorr.EnAutoFreq);
            Assert.Equal(FFMChannelNumberEnum.Channel2, readChannel.Value);
        }

        [Fact]
        public void Marker_config_round_trips_and_its_error_state_names_the_raised_faults()
        {
            var config = new MarkerConfigParam
            {
                AvgPower = 2.5,
                WorkMode = MarkerWorkModeEnum.UserType,
                Compatibility = MarkerCompatibilityEnum.Parsec,
                Modulation = true,
            };
            var inst = db.Create("MarkerVer3.ConfigParam");
            config.SerializeTo(inst);
            var back = new MarkerConfigParam();
            back.DeserializeFrom(inst);
            var causes = db.Create("MarkerVer3.AlarmCauses");
            // Raises only the vswr cause in the scauseAl_Two group; the assertions expect it to
            // show up on kit 2 as the single error "VSWR" and to leave kit 1 clean.
            causes.getItem("scauseAl_Two").getItem("vswr").Value = 1;
            var errors = new MarkerErrorState();
            errors.DeserializeFrom(causes);

            Assert.Equal(2.5, back.AvgPower);
            Assert.Equal(MarkerWorkModeEnum.UserType, back.WorkMode);
            Assert.Equal(MarkerCompatibilityEnum.Parsec, back.Compatibility);
            Assert.True(back.Modulation);
            // Manipulation was never set, so it must read back false.
            Assert.False(back.Manipulation);
            Assert.False(errors.Kit1.IsError);
            Assert.Equal(new[] { "VSWR" }, errors.Kit2.LastErrors);
        }

        [Fact]
        public void Dme_kit_state_takes_the_highest_raised_bit_of_each_half()
        {
            var inst = db.Create("CDME.KitState");
            // In 0b0011_0101 the low nibble 0101 has bit 2 as its highest set bit and the high
            // nibble 0011 has bit 1; each half is reduced to its highest bit, which gives the two
            // statuses asserted below.
            inst.Value = 0b0011_0101;
            var state = new DME2Status();
            state.DeserializeFrom(inst);

            Assert.Equal(DMEStatus.NotWork, state.Params);
            Assert.Equal(DMEStatus.Warning, state.Hardware);
        }

        [Fact]
        public void Enum_wrappers_reject_an_unknown_code()
        {
            var inst = db.Create("CFG.ResultCodeV2");
            // The code is set by its name, and a name the enum knows reads back as that enum
            // value.
            inst.Value = "UnknownFolder";
            var rc = new CfgResultCodeV2();
            rc.DeserializeFrom(inst);
            // An untouched RCU_C.Command instance holds a code the Mode wrapper does not know, so
            // reading it must throw ArgumentOutOfRangeException.
            var mode = db.Create("RCU_C.Command");

            Assert.Equal(ResultCodeV2Enum.UnknownFolder, rc.Value);
            Assert.Throws<System.ArgumentOutOfRangeException>(() => new Mode().DeserializeFrom(mode));
        }

        [Fact]
        public void A_script_reads_an_integer_array_element_as_a_number_like_a_member()
        {
            var card = db.Create("CFG.StoreCard");
            var list = (ArrayInstance)card.getItem("repo_list");
            // Growing the array to 2 makes index 1 its second and last element.
            list.Length = 2;
            list.getItem(1).Value = 15;
            dynamic script = new DynamicInstance(card);

            // Through DynamicInstance the array element converts to long, just as a member value
            // would.
            long repoId = script.repo_list[1];
            Assert.Equal(15, repoId);
        }
    }
}

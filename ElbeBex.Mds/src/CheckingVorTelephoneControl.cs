/*
 * Checks the VOR 'Telephone' analog output on oscilloscope channel 1 in two states. First, in
 * standby, the peak-to-peak value must stay below 0.3. Then, in self-test, the amplitude must be 7
 * to 10 and the frequency 1000 to 1040. Each check appends a verdict to ResultCollection and
 * writes a [value, verdict] pair to its key. The waveform of each state is published under
 * Test_Tel_OFF or Test_Tel_ON. The device is put back in standby before GetMinResult gives the
 * overall result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using Tormeno.Net.Desc;
using ElbeBex.Mds.Drivers;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Контроль наличия сигнала 'Tелефон' в режиме 'Контроль'.
    /// </summary>
    public class CheckingVorTelephoneControl : AnalogControlScriptBase
    {
        /// <summary>
        /// ResultKey holds the overall verdict. The three TLFt_ keys hold value/verdict pairs, and
        /// the Test_Tel keys name the published waveforms.
        /// </summary>
        private const string ResultKey = "TLFt_r";
        private const string TLFOffResultKey = "TLFt_off";
        private const string TLFAmpResultKey = "TLFt_on";
        private const string TLFFreqResultKey = "TLFt_frq";
        private const string TestTelOff = "Test_Tel_OFF";
        private const string TestTelOn = "Test_Tel_ON";

        public CheckingVorTelephoneControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. VOR. Аналоговый выход 'Телефон'";
            Description = "Проверка наличия сигнала 'Телефон' в режиме 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(34));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// The seeded array lengths match what ScriptBody writes later: two entries for each
        /// measured key and one for the others.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(TLFOffResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(TLFAmpResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(TLFFreqResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(TestTelOff, new[] { Dash });
            ScriptResultsKeyValue.Add(TestTelOn, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, CommonKit.ProgressCallback progress)
        {
            var channel = ChannelEnum.Ch1;
            // Auto trigger lets the scope capture even when no signal edge is present, which is
            // the expected state for the standby measurement.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac, TriggerMode.Auto, 0);
            // 500 * 0.000001 evaluates to 0.0005.
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 500 * 0.000001, 0, 0.1, 0);

            await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.EN_CONTROL, progress);
            // Standby is set and allowed 2 before the no-signal reading is taken.
            await SetStandbyMode(progress);

            await Wait(2, progress);

            var pkpkOff = await Oscilloscope.Driver.GetPkPk(channel, true);
            progress($@"Телефон. Амплитуда, КГ отключен.: {GetStringValue(pkpkOff)}");
            // Strict bound: 0.25 passes and 0.3 fails. ResultCollection.Last() is the verdict just
            // added, so each key receives the verdict of its own check.
            ResultCollection.Add(pkpkOff < 0.3 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFOffResultKey] = new[] { GetStringValue(pkpkOff), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            var d = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(d, TestTelOff);

            // Reconfigures for a live signal: vertical scale 2, horizontal position 40 * 0.001 =
            // 0.04, and a normal edge trigger on channel 1 at level 2. In normal mode the scope
            // only captures on a qualifying edge.
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 2);
            await Oscilloscope.Driver.SetHorizontalPosition(40 * 0.001);
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
            await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerLevel(2);

            // Switches to self-test and waits 0.5, then reads peak-to-peak and frequency in one
            // call so both come from the same acquisition request.
            await SetSelfTestMode(progress);
            await Wait(0.5, progress);
            var e = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);
            progress($@"Телефон. Амплитуда: {GetStringValue(e[MeasType.PK2PK])}");
            progress($@"Телефон. Частота: {GetStringValue(e[MeasType.FREQUENCY])}");

            // Inclusive range: 7 and 10 pass, while 10.01 fails.
            ResultCollection.Add(e[MeasType.PK2PK] <= 10 && e[MeasType.PK2PK] >= 7 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFAmpResultKey] = new[] { GetStringValue(e[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // Inclusive range: 1000 and 1040 Hz pass, while 999 fails.
            ResultCollection.Add(e[MeasType.FREQUENCY] <= 1040 && e[MeasType.FREQUENCY] >= 1000
                ? ScriptResult.Passed
                : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFFreqResultKey] = new[] { GetStringValue(e[MeasType.FREQUENCY]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            var wf = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wf, TestTelOn);


            // Returns the device to standby. GetMinResult is called twice over the same
            // ResultCollection, so the table and the return value agree.
            await SetStandbyMode(progress);
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            return GetMinResult();
        }
    }
}

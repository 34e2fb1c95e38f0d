/*
 * Checks the ILS telephone analog output with an oscilloscope on channel 1, which MdsHelper routes
 * to the ILS. The scope is configured, then the equipment goes through standby into self-test, and
 * the peak-to-peak level must stay below 3.5. The script then re-enters self-test up to three
 * times until a frequency between 1000 and 1040 is seen, and finally takes one amplitude and
 * frequency measurement judged against 8 to 15 and 1000 to 1040. Each check appends to
 * ResultCollection and stores a value-and-verdict pair under its key, two waveforms are published,
 * and GetMinResult gives the overall verdict.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;
using Tormeno.Net.Desc;
using System.Threading;

namespace ElbeBex.Mds
{
    public class CheckingIlsTelephoneControl : AnalogControlScriptBase
    {
        #region resultKeys
        private const string ResultKey = "TLFt_r";
        private const string TLFOffResultKey = "TLFt_off";
        private const string TLFAmpResultKey = "TLFt_on";
        private const string TLFFreqResultKey = "TLFt_frq";
        private const string TestTelOff = "Test_Tel_OFF";
        private const string TestTelOn = "Test_Tel_ON";
        #endregion
        
        public CheckingIlsTelephoneControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. ILS. Аналоговый выход 'Телефон'";
            Description = "Проверка наличия сигнала 'Телефон' в режиме 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(30));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new List<string>() { Dash });
            // The value-and-verdict keys start with two dashes, matching the two-entry lists
            // ScriptBody stores later. The waveform keys keep their single dash, because
            // ScriptBody passes those names only to PublishWaveData.
            ScriptResultsKeyValue.Add(TLFOffResultKey, new List<string>() { Dash, Dash });
            ScriptResultsKeyValue.Add(TLFAmpResultKey, new List<string>() { Dash, Dash });
            ScriptResultsKeyValue.Add(TLFFreqResultKey, new List<string>() { Dash, Dash });
            ScriptResultsKeyValue.Add(TestTelOff, new List<string>() { Dash });
            ScriptResultsKeyValue.Add(TestTelOn, new List<string>() { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            const ChannelEnum channel = ChannelEnum.Ch1;

            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac,
                TriggerMode.Auto, 0);

            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.001D, 0,
                2, 0);

            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, EIlsCommutationEnum.КПрд, progress);

            //echo "Режим Standby"
            await SetStandbyMode(progress);

            //pause 2. время переключения в другой режим
            await Wait(2, progress);

            //TestSets "SELFTEST"
            await SetSelfTestMode(progress);

            //pause 15
            await Wait(15, progress);

            double value = await Oscilloscope.Driver.GetPkPk(channel, true);

            progress($"Телефон. Амплитуда, КГ отключен.: {GetStringValue(value, 2)}");
            // For example, a reading of 2.1 gives Passed and 3.5 or more gives Failed; Last() then
            // picks up this just-added verdict for the stored pair.
            ResultCollection.Add(value < 3.5 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFOffResultKey] = new List<string>()
            { GetStringValue(value, 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            var waveForm = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(waveForm, TestTelOff);

            // The vertical scale changes to 2 only after the off-level reading, so all later
            // measurements use the new scale.
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 2);

            // isEx is set once and never cleared, so after a hit both the inner poll and the outer
            // retry loop stop.
            var isEx = false;
            
            // Up to three attempts, each re-entering self-test from standby. If no attempt sees
            // the frequency, execution still continues and the final checks decide the verdict.
            for (int i = 0; i < 3; i++)
            {
                //echo "Режим Standby"
                await SetStandbyMode(progress);
                //pause 2. время переключения в другой режим
                await Wait(2, progress);
                //TestSets "SELFTEST"
                await SetSelfTestMode(progress);

                // Each attempt polls for about 6.5 seconds. The deadline is checked only between
                // reads, so a slow GetFrequency call can run past it.
                DateTime stopTime = DateTime.Now + TimeSpan.FromSeconds(6.5);
                //циклически измеряем
                while (!isEx && stopTime >= DateTime.Now)
                {
                    var freq = await Oscilloscope.Driver.GetFrequency(channel, true);
                    // The bounds are inclusive and form the same 1000 to 1040 window used for the
                    // final frequency verdict.
                    if (freq >= 1000 && freq <= 1040) isEx = true;
                }

                if (isEx) break;
            }

            // The final amplitude and frequency come from this single measurement, not from the
            // values polled above.
            var measOn = await Oscilloscope.Driver.GetMeasurment(channel,
                new MeasType[] { MeasType.PK2PK, MeasType.FREQUENCY }, false);
            
            //echo "Режим Standby"
            await SetStandbyMode(progress);

            var result = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(result, TestTelOn);
            
            progress($"Телефон. Амплитуда: {GetStringValue(measOn[MeasType.PK2PK], 2)}");
            progress($"Телефон. Частота: {GetStringValue(measOn[MeasType.FREQUENCY], 2)}");

            // Inclusive range: 8 and 15 both pass, while 16 or 7.9 gives Failed.
            ResultCollection.Add((measOn[MeasType.PK2PK] <= 15 && measOn[MeasType.PK2PK] >= 8) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFAmpResultKey] = new List<string>() { GetStringValue(measOn[MeasType.PK2PK], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            ResultCollection.Add((measOn[MeasType.FREQUENCY] <= 1040 && measOn[MeasType.FREQUENCY] >= 1000) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFFreqResultKey] = new List<string>() { GetStringValue(measOn[MeasType.FREQUENCY], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // GetMinResult reduces ResultCollection, which holds at least the three verdicts added
            // above, to one value; it is called again for the return value.
            ScriptResultsKeyValue[ResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            return GetMinResult();
        }
    }
}

/*
 * Checks the GP low-frequency analog output in two states: in standby the output must be near
 * silent, and in self-test it must carry a signal of set amplitude and frequency. ScriptBody
 * switches mode through the base-class helpers, configures channel 1 of the oscilloscope, waits,
 * reads a peak-to-peak value and a waveform, smooths the waveform and measures its span. Each
 * check appends a verdict to ResultCollection and right after writes a value/verdict pair into
 * ScriptResultsKeyValue by reading ResultCollection.Last(), so each Add must come immediately
 * before its key is written. Raw and averaged waveforms are published under the Test_GP_* names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using CommonKit;
using System.Globalization;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
	public class CheckingLFGPSignalGPControl : AnalogControlScriptBase
    {
		#region Member variables
		/// <summary>
		/// Keys of ScriptResultsKeyValue; the LFGt_* measurement entries hold a formatted value and
		/// a verdict display name, while the Test_GP_* entries are the names passed to
		/// PublishWaveData.
		/// </summary>
		private const string ResultKey = "LFGt_r";
		private const string LFLNResultKey = "LFGt_n";
		private const string LFLNMResultKey = "LFGt_nm";
		private const string LFLSResultKey = "LFGt_s";
		private const string LFLSMResultKey = "LFGt_sm";
		private const string LFLFMResultKey = "LFGt_fm";
        private const string TestGPOff = "Test_GP_OFF";
        private const string TestGPOffAvg = "Test_GP_OFF_AVG";
        private const string TestGPOn = "Test_GP_ON";
        private const string TestGPOnAvg = "Test_GP_ON_AVG";
        #endregion

        #region Constructors

        public CheckingLFGPSignalGPControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. GP. Аналоговый выход 'НЧ Глиссадный'";
            Description = "Проверка наличия сигнала 'НЧ Глиссадный' в режиме 'Контроль'";
			// The waits in ScriptBody alone add up to 25 seconds, or 28 when the standby reading
			// is repeated.
			EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(55));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }
        #endregion

        /// <summary>
        /// Seeds every key with Dash: one element for the overall result and waveform names, two
        /// (value, verdict) for measurements, so a check skipped by an early return still shows a
        /// placeholder.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(TestGPOff, new[] { Dash });
            ScriptResultsKeyValue.Add(TestGPOffAvg, new[] { Dash });
            ScriptResultsKeyValue.Add(TestGPOn, new[] { Dash });
            ScriptResultsKeyValue.Add(TestGPOnAvg, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // If the switch to standby fails, the overall result becomes Error and the script
            // stops before touching the oscilloscope; all other keys keep their Dash defaults.
            if (!await SetStandbyMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.GP))
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            // AC coupling removes the DC level so the peak-to-peak reading covers only the varying
            // signal.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Ac, TriggerMode.Auto);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 0.2);            
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, Net.Services.ASCD.EIlsCommutationEnum.nchGp, progress);
            await Wait(1, progress);
            var pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            var wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestGPOff);

            // The unaveraged waveform is published before smoothing; the averaging call's return
            // is not used, so pkpkAver is taken as max minus min of the same array afterwards.
            await Wait(3, null);
            MathHelper.Averaging(wave.WaveFormData, 5, 10);
            var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            // An averaged span above 1 in standby gets one retry after 3 more seconds with fresh
            // readings; the retried raw waveform is not published, only its averaged form under
            // TestGPOffAvg.
            if (pkpkAver > 1)
            {
                await Wait(3, progress);
                pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
                wave = await Oscilloscope.Driver.GetWaveFormData();
                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }

            PublishWaveData(wave, TestGPOffAvg);
            await Wait(3, null);
            // Standby passes when the averaged span is at most 1: 0.4 passes, 1.2 fails.
            if (pkpkAver <= 1)
            {
                progress("'НЧ Глиссадный': сигнал не обнаружен");
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Глиссадный': обнаружен сигнал. ");
                ResultCollection.Add(ScriptResult.Failed);
            }
            progress($"'НЧ Глиссадный': амплитуда {Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Глиссадный': амплитуда (усреднение) {Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)} В");

            // Last() is the standby verdict just added, so this pair records the averaged span
            // with its own verdict.
            ScriptResultsKeyValue[LFLNMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            // The raw peak-to-peak has a looser standby limit, below 1.5: a raw reading of 1.2
            // passes here, although an averaged span of 1.2 fails above.
            ResultCollection.Add(pkpk < (1 + 0.5)? ScriptResult.Passed: ScriptResult.Failed);
            ScriptResultsKeyValue[LFLNResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // A failure here returns Error after the standby values were already written, and the
            // final switch back to standby is not made.
            if (!await SetSelfTestMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.GP))
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }
            await Wait(15, progress);
            pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestGPOn);

            await Wait(3, null);
            // Self-test averaging passes 7 instead of 5, and the published TestGPOnAvg waveform is
            // the same array the span and frequency are measured on.
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            PublishWaveData(wave, TestGPOnAvg);
            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            // Frequency comes from the averaged waveform, so it describes the modulating signal
            // reported below.
            double t = MathHelper.GetFrequence(wave);
            // The averaged span must lie in 0.25..1 inclusive: 0.6 passes, 0.2 or 1.1 fail.
            if (pkpkAver >= 0.25 && pkpkAver <= 1)
            {
                ResultCollection.Add(ScriptResult.Passed);

                progress("'НЧ Глиссадный': обнаружен сигнал.");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);

                progress("'НЧ Глиссадный': низкая амплитуда сигнала или сигнал отсутствует.");
            }
            ScriptResultsKeyValue[LFLSMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            progress($"'НЧ Глиссадный': амплитуда {Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Глиссадный': амплитуда модулирующего сигнала {Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Глиссадный': частота модулирующего сигнала: {Math.Round(t, 2).ToString("F2", CultureInfo.InvariantCulture)} Гц");

            // The raw peak-to-peak uses the same 0.25..1 window as the averaged span.
            ResultCollection.Add(pkpk >= 0.25 && pkpk <= 1 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFLSResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            // Frequency passes within 85..95 Hz inclusive: 90.3 passes, 96 fails.
            ResultCollection.Add(t <= 95 && t >= 85 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFLFMResultKey] = new[] { Math.Round(t, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // The overall result is written from GetMinResult before the device returns to
            // standby; the outcome of that final switch is ignored and does not change the
            // returned result.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            await SetStandbyMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.GP);
            return GetMinResult();
        }
    }
}

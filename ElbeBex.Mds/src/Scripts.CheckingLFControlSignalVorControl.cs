/*
 * Measures, through oscilloscope channel 1, the signal selected by the ControlAndMark commutation
 * in two device states: in standby mode the signal must be absent, and in self-test mode it must
 * be present with set amplitude and frequency. ScriptBody runs the whole sequence: mode change,
 * scope setup, a raw peak-to-peak reading, then a waveform capture that is smoothed before it is
 * measured. Each check appends a pass/fail verdict to ResultCollection, and the matching results
 * entry is written right after, because it reads that verdict back with ResultCollection.Last().
 * The overall verdict is GetMinResult() over all checks, and the device is put back into standby
 * at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using NLog;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public class CheckingLFControlSignalVorControl : AnalogControlScriptBase
    {
        /// <summary>
        /// ResultKey holds the single overall verdict. The other five keys each hold a pair: the
        /// formatted value and its verdict.
        /// </summary>
        const string ResultKey = "LFCt_r";
        const string LFCNResultKey = "LFCt_n";
        const string LFCNMResultKey = "LFCt_nm";
        const string LFCSResultKey = "LFCt_s";
        const string LFCSMResultKey = "LFCt_sm";
        const string LFCFMResultKey = "LFCt_fm";

        /// <summary>
        /// Labels under which captured waveforms are published. Each label also gets a Dash
        /// placeholder entry in the results.
        /// </summary>
        const string ControlOff = "Control_OFF";
        const string ControlOffAvg = "Control_OFF_AVG";
        const string ControlOn = "Control_ON";
        const string ControlOnAvg = "Control_ON_AVG";

        public CheckingLFControlSignalVorControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. Аналоговый выход 'НЧ Контрольный'";
            Description = "Проверка наличия сигнала 'НЧ Контрольный' в режиме 'Контроль'";

            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(45));
        }
        /// <summary>
        /// Does nothing with the passed parameters.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }
        /// <summary>
        /// Fills every key with Dash placeholders. Entries a run never reaches, for example after
        /// an early Error return, still show a value.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(LFCNResultKey, new string[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFCNMResultKey, new string[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFCSResultKey, new string[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFCSMResultKey, new string[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFCFMResultKey, new string[] { Dash, Dash });

            ScriptResultsKeyValue.Add(ControlOff, new string[] { Dash });
            ScriptResultsKeyValue.Add(ControlOffAvg, new string[] { Dash });
            ScriptResultsKeyValue.Add(ControlOn, new string[] { Dash });
            ScriptResultsKeyValue.Add(ControlOnAvg, new string[] { Dash });
        }
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Standby is entered first. If that fails, only ResultKey is set to Error, and every
            // other entry keeps its Dash placeholder.
            var setStandbyMode = await SetStandbyMode(progress);
            if (!setStandbyMode)
            {
                ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            // AC coupling on channel 1 removes the DC component, so the peak-to-peak value
            // reflects only the alternating part of the signal.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Ac, TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ChannelEnum.Ch1, 0.010, 0, 0.5, 0);
            await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.ControlAndMark, progress);
            await Wait(1, progress);
            var pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            var wave = await Oscilloscope.Driver.GetWaveFormData();
            // The raw capture is published before any averaging is applied.
            PublishWaveData(wave, ControlOff);

            await Wait(3);
            // Max and min are taken from wave.WaveFormData after the Averaging call, so the
            // smoothed amplitude depends on that call acting on the same array.
            MathHelper.Averaging(wave.WaveFormData, 5, 10);
            var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            // A smoothed amplitude above 0.25 V gets one retry with a fresh reading and capture.
            // The retry's values are final, and its raw capture is not published under ControlOff.
            if (pkpkAver > 0.25)
            {
                await Wait(3, progress);
                pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
                wave = await Oscilloscope.Driver.GetWaveFormData();
                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }
            PublishWaveData(wave, ControlOffAvg);
            await Wait(3);
            // In standby no signal is expected, so a smoothed amplitude of at most 0.25 V passes.
            // For example, 0.20 passes and 0.31 fails.
            if (pkpkAver <= 0.25)
            {
                progress("'НЧ Контрольный': сигнал не обнаружен");
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Контрольный': обнаружен сигнал. ");
                ResultCollection.Add(ScriptResult.Failed);
            }

            // Values are rounded to two decimals and formatted with the invariant culture, so the
            // separator is always a dot; for example, 0.256 becomes "0.26".
            progress(string.Format("'НЧ Контрольный': амплитуда {0} В", Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)));
            progress(string.Format("'НЧ Контрольный': амплитуда (усреднение) {0} В", Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)));

            // The verdict shown is ResultCollection.Last(), which is the standby verdict just
            // added. Adding another verdict before this line would change what is shown.
            ScriptResultsKeyValue[LFCNMResultKey] = new string[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // The raw reading has its own, looser limit: below 0.5 V passes. So a raw 0.42 passes
            // even when the smoothed check above failed.
            ResultCollection.Add(pkpk < 0.5 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFCNResultKey] = new string[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };


            // A failure here returns Error after the standby entries are already filled, so those
            // entries keep their measured values.
            var setSelfTestMode = await SetSelfTestMode(progress);
            if (!setSelfTestMode)
            {
                ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }
            await Wait(5, progress);
            pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, ControlOn);
            await Wait(3);
            // Averaging is called with 7 instead of 5 as its first argument here. The frequency
            // below is computed from this smoothed waveform.
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            PublishWaveData(wave, ControlOnAvg);
            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            var freq = MathHelper.GetFrequence(wave);
            // The smoothed amplitude must lie in 0.5–0.85 V inclusive; for example, 0.49 fails and
            // 0.85 passes.
            if (pkpkAver >= 0.5 && pkpkAver <= 0.85)
            {
                ResultCollection.Add(ScriptResult.Passed);
                progress("'НЧ Контрольный': обнаружен сигнал.");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                progress("'НЧ Контрольный': низкая амплитуда сигнала или сигнал отсутствует.");
            }

            ScriptResultsKeyValue[LFCSMResultKey] = new string[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(string.Format("'НЧ Контрольный': амплитуда {0} В", Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)));
            progress(string.Format("'НЧ Контрольный': амплитуда модулирующего сигнала {0} В", Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)));
            progress(string.Format("'НЧ Контрольный': частота модулирующего сигнала: {0} Гц", Math.Round(freq, 2).ToString("F2", CultureInfo.InvariantCulture)));

            // The raw peak-to-peak value must lie in 1.75–2.05 V inclusive; for example, 2.06
            // fails.
            ResultCollection.Add(pkpk >= 1.75 && pkpk <= 2.05 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFCSResultKey] = new string[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // The frequency window is 28.5–31.5 Hz inclusive; for example, 28.5 passes and 28.4
            // fails.
            ResultCollection.Add((freq <= 31.5 && freq >= 28.5) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFCFMResultKey] = new string[] { Math.Round(freq, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };


            // The overall verdict comes from GetMinResult over every verdict collected above.
            ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            // Returns the device to standby. The outcome of this call is ignored and does not
            // affect the result.
            await SetStandbyMode(progress);

            return GetMinResult();
        }
    }
}

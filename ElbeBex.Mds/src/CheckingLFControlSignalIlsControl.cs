/*
 * Checks one analog output on an oscilloscope in two device states. It first reads the signal in
 * standby, where little or no swing must be present, and then in self test, where a swing and a
 * frequency within set ranges must appear. Each check adds one entry to ResultCollection and
 * writes a formatted value plus that entry's display name under its key. Raw and smoothed
 * waveforms are published for both states. The overall result is taken from the collected entries,
 * and the device is put back into standby at the end.
 */
namespace ElbeBex.Mds
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommonKit;
    using Drivers;
    using Net.Services.ASCD;
    using Net.Services.Gspn1.Cuba;

    /// <summary>
    /// Сценарий 'Режим Контроль. Аналоговый выход НЧ Контрольный'.
    /// </summary>
    public class CheckingLFControlSignalIlsControl : AnalogControlScriptBase
    {
        /// <summary>
        /// The two-element entries below hold a formatted number and a display name. ResultKey and
        /// the waveform names hold a single string.
        /// </summary>
        private const string ResultKey = "LFCt_r";

        private const string LFCNResultKey = "LFCt_n";

        private const string LFCNMResultKey = "LFCt_nm";

        private const string LFCSResultKey = "LFCt_s";

        private const string LFCSMResultKey = "LFCt_sm";

        private const string LFCFMResultKey = "LFCt_fm";

        /// <summary>
        /// These names are used both to publish captured waveforms and as result keys seeded with a
        /// dash.
        /// </summary>
        private const string ControlOff = "Control_OFF";

        private const string ControlOffAvg = "Control_OFF_AVG";

        private const string ControlOn = "Control_ON";

        private const string ControlOnAvg = "Control_ON_AVG";

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CheckingLFControlSignalIlsControl"/>.
        /// </summary>
        /// <param name="service">Сервис ASCD.</param>
        /// <param name="lib">Библиотека исполняемых устройств.</param>
        /// <param name="sequenceNumber">Порядковый номер скрипта.</param>
        /// <param name="myDependencies">Список зависимостей.</param>
        public CheckingLFControlSignalIlsControl(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            this.Name = "Режим 'Контроль'. Аналоговый выход 'НЧ Контрольный'";
            this.Description = "Проверка наличия сигнала 'НЧ Контрольный' в режиме 'Контроль'";
            this.EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(15));
        }

        /// <summary>
        /// Сохраняет изменения.
        /// </summary>
        /// <param name="value">Параметры.</param>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Every key is seeded here because ScriptBody writes through the indexer. A run that
        /// returns Error early therefore leaves dashes under every key it did not reach.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            this.ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            this.ScriptResultsKeyValue.Add(LFCNResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFCNMResultKey, new[] { Dash, Dash });

            this.ScriptResultsKeyValue.Add(LFCSResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFCSMResultKey, new[] { Dash, Dash });

            this.ScriptResultsKeyValue.Add(LFCFMResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(ControlOff, new[] { Dash });
            this.ScriptResultsKeyValue.Add(ControlOffAvg, new[] { Dash });
            this.ScriptResultsKeyValue.Add(ControlOn, new[] { Dash });
            this.ScriptResultsKeyValue.Add(ControlOnAvg, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // If standby cannot be set, only ResultKey is marked Error. No measurement is taken.
            if (!await this.SetStandbyMode(progress))
            {
                this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            // Channel 1 is set to AC coupling with an auto trigger, and the ASCD commutation is
            // switched to ON_4 before anything is read.
            await TektronixDriverHelper.SetCommonParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Ac, TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 0.5, 0);
            await MdsHelper.SetOscilloscopeIls(this.Ascd.Driver, EIlsCommutationEnum.ON_4, progress);

            await this.Wait(1, progress);
            // pkpk is the oscilloscope's own peak-to-peak measurement. The captured wave is
            // handled separately and gives the smoothed figure.
            var pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            var wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, ControlOff);

            await this.Wait(3);

            // The raw capture was published above, before smoothing. The smoothed swing is max
            // minus min of the samples. For example, samples ranging from -0.10 to 0.12 give 0.22.
            MathHelper.Averaging(wave.WaveFormData, 5, 10);
            double pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            // There is only one retry. If the smoothed swing is above 0.25, both pkpk and the wave
            // are read again after 3 s and the swing is recomputed. The second reading is kept
            // even if it is still above the limit.
            if (pkpkAver > 0.25)
            {
                await this.Wait(3, progress);
                pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
                wave = await this.Oscilloscope.Driver.GetWaveFormData();
                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }

            this.PublishWaveData(wave, ControlOffAvg);

            await this.Wait(3);

            // In standby, a smoothed swing of at most 0.25 passes. 0.25 itself passes, and 0.26
            // fails.
            if (pkpkAver <= 0.25)
            {
                progress.Invoke("'НЧ Контрольный': сигнал не обнаружен");
                this.ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress.Invoke("'НЧ Контрольный': обнаружен сигнал. ");
                this.ResultCollection.Add(ScriptResult.Failed);
            }

            progress.Invoke(string.Format("'НЧ Контрольный': амплитуда {0} В", Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)));
            progress.Invoke(string.Format("'НЧ Контрольный': амплитуда (усреднение) {0} В", Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)));

            // This reads ResultCollection.Last(), so the Add just above must come first. Every
            // two-element entry below follows the same order.
            this.ScriptResultsKeyValue[LFCNMResultKey] = new[]
            {
                Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture),
                ScriptResultHalper.GetDisplayName(this.ResultCollection.Last())
            };

            // The raw pkpk is judged on its own limit: below 0.5 passes, and 0.5 fails. This does
            // not depend on the smoothed check.
            this.ResultCollection.Add(pkpk < 0.5 ? ScriptResult.Passed : ScriptResult.Failed);
            this.ScriptResultsKeyValue[LFCNResultKey] = new[]
            {
                Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture),
                ScriptResultHalper.GetDisplayName(this.ResultCollection.Last())
            };

            // If self test cannot be set, the standby entries already written stay. ResultKey
            // becomes Error.
            if (!await this.SetSelfTestMode(progress))
            {
                this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            await this.Wait(10, progress);
            pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, ControlOn);

            await this.Wait(3);

            // Smoothing here uses 7 instead of 5. ControlOn holds the raw capture and ControlOnAvg
            // the smoothed one. The frequency is also taken from the smoothed wave.
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            this.PublishWaveData(wave, ControlOnAvg);
            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            var hz = MathHelper.GetFrequence(wave);
            // Inclusive range: 1.5 passes, while 0.99 or 2.01 fails.
            if (pkpkAver >= 1 && pkpkAver <= 2)
            {
                this.ResultCollection.Add(ScriptResult.Passed);
                progress.Invoke("'НЧ Контрольный': обнаружен сигнал.");
            }
            else
            {
                this.ResultCollection.Add(ScriptResult.Failed);
                progress.Invoke("'НЧ Контрольный': низкая амплитуда сигнала или сигнал отсутствует.");
            }

            this.ScriptResultsKeyValue[LFCSMResultKey] = new[]
            {
                Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture),
                ScriptResultHalper.GetDisplayName(this.ResultCollection.Last())
            };

            progress.Invoke(string.Format("'НЧ Контрольный': амплитуда {0} В", Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)));

            progress.Invoke(string.Format("'НЧ Контрольный': амплитуда модулирующего сигнала {0} В", Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)));
            progress.Invoke(string.Format("'НЧ Контрольный': частота модулирующего сигнала: {0} Гц", Math.Round(hz, 2).ToString("F2", CultureInfo.InvariantCulture)));

            // The raw pkpk must lie in 1.2 to 2.05 inclusive. For example, 2.05 passes and 2.06
            // fails.
            this.ResultCollection.Add(pkpk >= 1.2 && pkpk <= 2.05 ? ScriptResult.Passed : ScriptResult.Failed);
            this.ScriptResultsKeyValue[LFCSResultKey] = new[]
            {
                Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture),
                ScriptResultHalper.GetDisplayName(this.ResultCollection.Last())
            };

            // The frequency must lie in 85 to 95 inclusive. For example, 90.30 passes and 84.99
            // fails.
            this.ResultCollection.Add(hz <= 95 && hz >= 85 ? ScriptResult.Passed : ScriptResult.Failed);
            this.ScriptResultsKeyValue[LFCFMResultKey] = new[]
            {
                Math.Round(hz, 2).ToString("F2", CultureInfo.InvariantCulture),
                ScriptResultHalper.GetDisplayName(this.ResultCollection.Last())
            };

            // GetMinResult works over ResultCollection, into which a full run of this body adds
            // five entries. The same call gives the returned value below.
            this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(this.GetMinResult()) };

            // The result of this switch back to standby does not change what is returned.
            await this.SetStandbyMode(progress);

            return this.GetMinResult();
        }
    }
}

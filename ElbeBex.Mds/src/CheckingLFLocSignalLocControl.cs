/*
 * Checks one analog output of the device under test by measuring oscilloscope channel 1 in two
 * device modes and grading each reading against fixed limits. ScriptBody first puts the device in
 * standby, configures the oscilloscope and switching, and expects no signal. It then switches to
 * self-test and expects a signal of bounded amplitude and frequency. Each check appends a verdict
 * to ResultCollection and writes a value/verdict pair into ScriptResultsKeyValue, whose keys
 * MakeDefautlScriptResult pre-fills with dashes. The overall verdict comes from GetMinResult, and
 * on the path that reaches the end the device is put back into standby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public class CheckingLFLocSignalLocControl : AnalogControlScriptBase
    {
        #region Ключ словаря с результатом

        /// <summary>
        /// Holds a one-element array with the overall verdict, while the LFLt_* keys below hold two
        /// elements: the formatted measured value and its verdict.
        /// </summary>
        private const string ResultKey = "LFLt_r";
        private const string LFLNResultKey = "LFLt_n";
        private const string LFLNMResultKey = "LFLt_nm";

        private const string LFLSResultKey = "LFLt_s";
        private const string LFLSMResultKey = "LFLt_sm";

        private const string LFLFMResultKey = "LFLt_fm";
        /// <summary>
        /// The Test_Loc_* keys get dash defaults and also serve as labels for PublishWaveData when
        /// raw and averaged waveforms are published.
        /// </summary>
        private const string TestLocOff  = "Test_Loc_OFF";
        private const string TestLocOffAvg = "Test_Loc_OFF_AVG";
        private const string TestLocOn = "Test_Loc_ON";
        private const string TestLocOnAvg = "Test_Loc_ON_AVG";

        #endregion

        
        #region Конструктор

        /// <summary>
        /// Конструктор класса <see cref="CheckingLFLocSignalLocControl"/>
        /// </summary>
        /// <param name="service">Драйвер АСПО</param>
        /// <param name="lib">Описание загружаемого модуля</param>
        /// <param name="sequenceNumber">Очредность выполнения теста</param>
        /// <param name="myDependencies">Тесты, от которых зависит выполнения данного теста</param>
        public CheckingLFLocSignalLocControl(
            IAscdComplexService service, 
            iDeviceLibrary lib,
            int sequenceNumber,
            IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber,  myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. Loc. Аналоговый выход 'НЧ Курсовой'";
            Description = "Проверка наличия сигнала 'НЧ Курсовой' в режиме 'Контроль'";
            // That is 67 seconds.
            EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(7));
        }

        #endregion

        /// <summary>
        /// Записать результат выполнения теста на средство контроля (если требуется) или в файл
        /// </summary>
        /// <param name="value">Параметры на выходе тестируемого оборудования</param>
        public override void WriteChanges(OutputParameters value)
        {
        }

        #region Overrides of ScriptBase

        /// <summary>
        /// Заполнение результатов теста значениями по умолчанию
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            // Array lengths match what ScriptBody writes later, so a key left untouched by an
            // early return still shows dashes in every slot.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(TestLocOff, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocOffAvg, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocOn, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocOnAvg, new[] { Dash });
        }

        /// <summary>
        /// Основное тело теста
        /// </summary>
        /// <param name="cancel">Токен отмены</param>
        /// <param name="progress">Callback прогресса</param>
        /// <returns><see cref="ScriptResult"/></returns>
        protected override async Task<ScriptResult> ScriptBody(
            CancellationToken cancel,
            ProgressCallback progress)
        {
            // If standby cannot be set, only ResultKey is overwritten with Error and the script
            // stops before any measurement, leaving every other key at its dash default.
            var setStandBy = await SetStandbyMode(progress, CurrDevTypeEnum.Ascd);
            
            if (!setStandBy)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }
            
            // 2
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver,
                ChannelEnum.Ch1,
                CouplingEnum.Ac,
                TriggerMode.Auto,
                0);
            
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver,
                ChannelEnum.Ch1,
                0.01,
                0,
                0.2,
                0);
            // 3
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, EIlsCommutationEnum.Ils2_GPRMK, progress);

            // 4
            await Wait(1, progress);
            
            // The raw peak-to-peak is read before the waveform is captured and is graded
            // separately from the averaged span.
            var pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);

            var wave = await Oscilloscope.Driver.GetWaveFormData();
            // The waveform is published before averaging, so TestLocOff shows the unsmoothed
            // trace.
            PublishWaveData(wave, TestLocOff);

            await Wait(3, null);

            // Averaging is called without using a return value, so the smoothing works on
            // wave.WaveFormData in place, and the span on the next line is taken from the smoothed
            // samples.
            MathHelper.Averaging(wave.WaveFormData, 5, 10);

            // Amplitude is the max-minus-min span, e.g. samples from -0.4 to 0.6 give 1.0.
            var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            // A span above 2 triggers exactly one re-measurement after 3 more seconds, and both
            // pkpk and pkpkAver are replaced by the new readings. There is no further retry.
            if (pkpkAver > 2)
            {
                await Wait(3, progress);

                pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);

                wave = await Oscilloscope.Driver.GetWaveFormData();

                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }

            // After a retry this publishes the second averaged waveform; the first averaged one is
            // never published.
            PublishWaveData(wave, TestLocOffAvg);
            
            await Wait(3, null);

            #region Для режима выключенной передачи

            // 6 + 7 + 8 + 9
            if (pkpkAver <= 2)
            {
                progress("'НЧ Курсовой': сигнал не обнаружен", null);
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Курсовой': обнаружен сигнал. ", null);
                ResultCollection.Add(ScriptResult.Failed);
            }

            progress($"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В", null);
            progress($"'НЧ Курсовой': амплитуда (усреднение) {Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В", null);

            // ResultCollection.Last() is the verdict added just above, so this line must stay
            // right after that branch.
            ScriptResultsKeyValue[LFLNMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};

            // The limit is strict: a raw peak-to-peak of exactly 3.7 fails.
            ResultCollection.Add(pkpk < 3.7 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LFLNResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};

            #endregion

            #region Для режима включенной передачи

            // 11 + 12
            var setSelfTest = await SetSelfTestMode(progress, CurrDevTypeEnum.Ascd);
            
            // Returning here skips the final switch back to standby, and the standby-mode verdicts
            // and keys already written stay as they are.
            if (!setSelfTest)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }
            
            // Gives the device 15 seconds in self-test before measuring.
            await Wait(15, progress);

            pkpk = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);

            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestLocOn);

            await Wait(3, null);

            // This mode averages with 7 instead of 5 as the first parameter, and TestLocOnAvg
            // shows the smoothed trace.
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            PublishWaveData(wave, TestLocOnAvg);

            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            // The frequency is computed from the already averaged waveform.
            var frequence = MathHelper.GetFrequence(wave);

            // 13 + 14 + 15 + 16
            if (pkpkAver >= 0.25 && pkpkAver <= 1)
            {
                ResultCollection.Add(ScriptResult.Passed);
                progress("'НЧ Курсовой': обнаружен сигнал.", null);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                progress("'НЧ Курсовой': низкая амплитуда сигнала или сигнал отсутствует.", null);
            }

            ScriptResultsKeyValue[LFLSMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};

            progress($"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В", null);
            progress($"'НЧ Курсовой': амплитуда модулирующего сигнала {Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В", null);
            progress($"'НЧ Курсовой': частота модулирующего сигнала: {Math.Round(frequence, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} Гц", null);

            // Raw peak-to-peak must lie in the inclusive range 0.5 to 1.5.
            ResultCollection.Add(pkpk >= 0.5 && pkpk <= 1.5 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LFLSResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};

            // Frequency must lie in the inclusive range 85 to 95, e.g. 90.3 passes and 95.1 fails.
            ResultCollection.Add(frequence <= 95 && frequence >= 85 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LFLFMResultKey] = new[] { Math.Round(frequence, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};

            #endregion

            // The overall verdict covers all five verdicts collected in both modes, and the same
            // GetMinResult value is returned below.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult())};

            // The result of returning to standby is ignored, so a failure here does not change the
            // returned verdict.
            await SetStandbyMode(progress, CurrDevTypeEnum.Ascd);
            return GetMinResult();
        }
        #endregion
    }
};

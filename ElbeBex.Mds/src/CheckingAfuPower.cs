/*
 * Checks the AFU supply on oscilloscope channel 1 in two stages, first its voltage and then its
 * ripple. MakeDefautlScriptResult fills the two commutation/key pairs and seeds every report key
 * with Dash placeholders, so ScriptBody needs it to have run first. ScriptBody sets DC coupling
 * and runs VoltageTest, then sets AC coupling and runs PulseLevelTest. Each test switches the ASCD
 * commutation to lf_afu, takes its measurement, publishes the waveform, adds a grade to
 * ResultCollection and writes its value and grade under its key. ScriptBody then switches the
 * commutation back to feeder and stores the lowest collected grade as the overall result.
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
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка питания АФУ
    /// </summary>
    public class CheckingAfuPower : ScriptBase
    {
        #region Константы

        /// <summary>
        /// Ключ в ScriptResultsKeyValue с общим результатом выполнения проверки
        /// </summary>
        private const string ResultKey = "ant_power_nom_r";

        /// <summary>
        /// Команда коммутации и ключи для ScriptResultsKeyValue для проверки напряжения
        /// </summary>
        private KeyValuePair<EVorCommutationEnum, string[]> _voltTestCom;

        /// <summary>
        /// Команда коммутации и ключи для ScriptResultsKeyValue проверки пульсаций
        /// </summary>
        private KeyValuePair<EVorCommutationEnum, string[]> _pulseTestCom;

        /// <summary>
        /// Ключ столбца с пиковым значение напряжения
        /// </summary>
        private const string ValueAfu = "ValueAFU";

        /// <summary>
        /// Ключ столбца с амплитудным значением пульсаций
        /// </summary>
        private const string PulseAfu = "PulseAFU";

        #endregion

        /// <summary>
        /// Passes no dependencies (null) to ScriptBase, together with the flags false and true,
        /// whose meaning ScriptBase defines.
        /// </summary>
        public CheckingAfuPower(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber, null, false, true)
        {
            Name = "Проверка питания АФУ";
            Description = "Проверка выходного напряжения источника питания АФУ и значение иго пульсации";
            // Zero minutes plus 21 seconds gives an estimated run time of 21 s.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(21));
        }

        protected override void MakeDefautlScriptResult()
        {
            // Both tests use the same commutation, lf_afu. Value[0] is the key for the measured
            // number and its grade, and Value[1] is the key the waveform is published under. These
            // fields are set only here, and a default KeyValuePair has a null Value, so ScriptBody
            // would throw if this method had not run first.
            _voltTestCom = new KeyValuePair<EVorCommutationEnum, string[]>(EVorCommutationEnum.lf_afu,
                new[] {"uafu", ValueAfu});
            _pulseTestCom =
                new KeyValuePair<EVorCommutationEnum, string[]>(EVorCommutationEnum.lf_afu, new[] {"pafu", PulseAfu});

            // Every key starts as Dash, so the report has entries even if the run stops early.
            // Value keys get two slots (number and grade), and the overall and waveform keys get
            // one.
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});

            ScriptResultsKeyValue.Add(_voltTestCom.Value[0], new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(_voltTestCom.Value[1], new[] {Dash});

            ScriptResultsKeyValue.Add(_pulseTestCom.Value[0], new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(_pulseTestCom.Value[1], new[] {Dash});
        }

        /// <summary>
        /// Empty, so nothing from this check is applied on Update.
        /// </summary>
        public override void Update(OutputParameters value)
        {
        }

        /// <summary>
        /// Empty, so this check writes nothing into OutputParameters.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            try
            {
                #region Проверка напряжения

                // Both measurements use the same channel, which is reconfigured between them.
                var ch = ChannelEnum.Ch1;
                await Oscilloscope.Driver.SetCurrentChannel(ch);

                progress.Invoke(
                    $"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:DC, ChannelUnit:Volts, ProbeAttenFactor:1X'",
                    0);

                // DC coupling keeps the constant level in the signal, so the mean read in
                // VoltageTest is the supply voltage itself.
                await Oscilloscope.Driver.SetCommonParameters(ch, CouplingEnum.Dc, TriggerMode.Auto);

                // Cancellation records an Unknown result in place of the measurement.
                if (cancel.IsCancellationRequested)
                    ResultCollection.Add(ScriptResult.Unknown);
                else
                    await VoltageTest(ch, _voltTestCom, progress);

                #endregion

                #region Проверка пульсаций

                progress.Invoke(
                    $"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:AC, ChannelUnit:Volts, ProbeAttenFactor:1X'",
                    0);

                // AC coupling removes the constant level, leaving only the ripple, which the small
                // vertical scales in PulseLevelTest can then resolve.
                await Oscilloscope.Driver.SetCommonParameters(ch, CouplingEnum.Ac, TriggerMode.Auto);

                // Cancellation is checked only before each test, so the coupling change above
                // still runs after a cancel request.
                if (cancel.IsCancellationRequested)
                    ResultCollection.Add(ScriptResult.Unknown);
                else
                    await PulseLevelTest(ch, _pulseTestCom, progress);

                #endregion

                // Restores feeder commutation after both tests. Because this is inside the try, an
                // exception skips it and the commutation stays on lf_afu.
                await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.feeder);
            }
            catch (Exception ex)
            {
                // Reports the exception message with progress value 1 and rethrows, so ResultKey
                // keeps its Dash.
                progress.Invoke(ex.Message, 1);
                throw;
            }

            // The overall result is computed from ResultCollection, which holds one entry per test,
            // or an Unknown in its place on cancellation.
            var result = GetMinResult();

            // Replaces the Dash placeholder with the display name of the overall grade.
            ScriptResultsKeyValue[ResultKey] = new[] {result.GetDisplayName()};
            return result;
        }

        /// <summary>
        /// Коммутирует источник питания и проверяет его напряжение
        /// </summary>
        /// <param name="ch">Запрошенный канал</param>
        /// <param name="commutation">Источник питания</param>
        /// <param name="progress">Делегат прогрессбара</param>
        private async Task VoltageTest(ChannelEnum ch,
            KeyValuePair<EVorCommutationEnum, string[]> commutation, ProgressCallback progress)
        {
            progress.Invoke(
                $"Коммутируем источник питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}");
            await Ascd.Driver.SetVorCommutation(commutation.Key);
            // The fourth argument is the vertical scale, the same position where PulseLevelTest
            // passes scaleValue, so the voltage is read at 5 V.
            await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, 5, 0);
            var mean = await Oscilloscope.Driver.GetMean(ch, true);
            var waveFormData = await Oscilloscope.Driver.GetWaveFormData();

            // The waveform goes under Value[1] (ValueAfu), separate from the numeric key.
            PublishWaveData(waveFormData, commutation.Value[1]);

            // Appends the grade; the two Last() calls below read back exactly this entry.
            ResultCollection.Add(IsVoltageWithinAcceptableLimits(mean, commutation.Key));

            // Rounds to three decimals and formats with the invariant culture, so a mean of
            // 14.23456 is shown as "14.235" with a dot separator.
            progress.Invoke(
                $"Напряжение источника питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}:" +
                $" {Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture)} В" +
                $" ({ResultCollection.Last().GetDisplayName()})");

            // Replaces both Dash slots with the formatted value and the grade.
            ScriptResultsKeyValue[commutation.Value[0]] = new[]
            {
                Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture),
                ResultCollection.Last().GetDisplayName()
            };
        }

        /// <summary>
        /// Коммутирует источник питания и проверяет уровень пульсаций его напряжения
        /// </summary>
        /// <param name="ch">Запрошенный канал</param>
        /// <param name="commutation">Источник питания</param>
        /// <param name="progress">Делегат прогрессбара</param>
        private async Task PulseLevelTest(ChannelEnum ch,
            KeyValuePair<EVorCommutationEnum, string[]> commutation, ProgressCallback progress)
        {
            progress.Invoke($"Коммутируем источник питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}");
            await Ascd.Driver.SetVorCommutation(commutation.Key);
            // Scales are tried from the most sensitive to the least sensitive.
            double[] verticalScale =
            {
                0.05, 0.1, 0.2, 0.5,
                1, 2, 5
            };
            var pkpk = 0.0;
            foreach (var scaleValue in verticalScale)
            {
                progress.Invoke($"Устанавливаем вертикальный масштаб осциллографа: {scaleValue} В");
                await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, scaleValue, 0);
                pkpk = await Oscilloscope.Driver.GetPkPk(ch, true);
                // Stops at the first scale where the reading is below eight times the scale. A 1.0
                // V reading fails at 0.05 (limit 0.4) and 0.1 (limit 0.8), then stops at 0.2
                // (limit 1.6). If no scale qualifies, the reading taken at 5 is kept.
                if (pkpk < 8 * scaleValue) break;
            }

            // The waveform is captured at whichever scale the loop stopped on.
            var waveFormData = await Oscilloscope.Driver.GetWaveFormData();

            PublishWaveData(waveFormData, commutation.Value[1]);

            ResultCollection.Add(IsPulseLevelWithinAcceptableLimits(pkpk, commutation.Key));

            // The reading is in volts and is shown in millivolts: 0.0734 V becomes "73.4".
            progress.Invoke(
                $"Уровень пульсаций напряжения {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}:" +
                $" {Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture)} мВ" +
                $" ({ResultCollection.Last().GetDisplayName()})");

            ScriptResultsKeyValue[commutation.Value[0]] = new[]
            {
                Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture),
                ResultCollection.Last().GetDisplayName()
            };
        }

        private ScriptResult IsPulseLevelWithinAcceptableLimits(double pkpk, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.lf_afu:
                    // Both bounds are inclusive. For example, 0.05 is Passed, 0.3 is Degradation
                    // and 0.8 is Failed.
                    return pkpk <= 0.075
                        ? ScriptResult.Passed
                        : pkpk <= 0.75
                            ? ScriptResult.Degradation
                            : ScriptResult.Failed;
                default:
                    // Only lf_afu has limits. Any other commutation throws, and ScriptBody's catch
                    // reports and rethrows it.
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }

        private ScriptResult IsVoltageWithinAcceptableLimits(double mean, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.lf_afu:
                    // The Passed band of 13–15 sits inside the Degradation band of 12.5–15.5, and
                    // all bounds are inclusive. For example, 14.2 is Passed, 12.8 is Degradation
                    // and 15.6 is Failed.
                    return mean >= +13 && mean <= +15
                        ? ScriptResult.Passed
                        : mean >= +12.5 && mean <= +15.5
                            ? ScriptResult.Degradation
                            : ScriptResult.Failed;
                default:
                    // Thrown for any commutation other than lf_afu, for the same reason as the
                    // pulse check.
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }
    }
}

/*
 * Runs a scripted check of four secondary supply outputs while the main supply is set to 124 V,
 * measuring each output's DC level and then its ripple on oscilloscope channel 1.
 * MakeDefautlScriptResult fills four maps that link each commutation to a result key and an image
 * tag, and seeds every result key with dashes. ScriptBody then walks those maps in two passes: DC
 * coupling with VoltageTest, then AC coupling with PulseLevelTest. Each test appends a grade to
 * ResultCollection and writes its value and grade under its key. The operator is asked to
 * reconfigure the supply before the passes and again afterwards.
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
using Caliburn.Micro;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Shares ResultCollection and ScriptResultsKeyValue with ScriptBase. ScriptBody depends on the
    /// maps that MakeDefautlScriptResult fills; if they are empty, neither measurement loop runs.
    /// </summary>
    public class CheckingSpmHigh : ScriptBase
    {
        #region Finals

        /// <summary>
        /// Summary result key, seeded with one dash and overwritten at the end of ScriptBody with
        /// the display name of GetMinResult.
        /// </summary>
        private const string ResultKey = "sps_high_r";

        /// <summary>
        /// These serve as waveform image tags for the voltage pass and also as result keys seeded
        /// with a single dash.
        /// </summary>
        private const string Value20V = "Value20V_124V";
        private const string Value15V = "Value15V_124V";
        private const string Value5V = "Value5V_124V";
        private const string ValueM15V = "Value-15V_124V";

        /// <summary>
        /// Image tags and single-dash result keys for the ripple pass.
        /// </summary>
        private const string Pulse20V = "Pulse20V_124V";
        private const string Pulse15V = "Pulse15V_124V";
        private const string Pulse5V = "Pulse5V_124V";
        private const string PulseM15V = "Pulse-15V_124V";

        #endregion

        /// <summary>
        /// Maps each commutation to the result key that receives the measured mean voltage and its
        /// grade.
        /// </summary>
        private readonly Dictionary<EVorCommutationEnum, string> _voltTestCom =
            new Dictionary<EVorCommutationEnum, string>();

        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestCom =
            new Dictionary<EVorCommutationEnum, string>();

        /// <summary>
        /// Maps each commutation to the image tag under which its voltage waveform is published; it
        /// must hold the same keys as _voltTestCom because ScriptBody indexes it directly.
        /// </summary>
        private readonly Dictionary<EVorCommutationEnum, string> _voltTestImg =
            new Dictionary<EVorCommutationEnum, string>();

        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestImg =
            new Dictionary<EVorCommutationEnum, string>();

        #region Constructors

        public CheckingSpmHigh(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber, null, false, true)
        {
            // The estimate of 1 min plus 40 s gives 100 seconds in total.
            Name = "Проверка МВЭП (124 В)";
            Description = "Проверка выходных напряжений вторичных источников питания и значений их пульсаций";
            IsDefaults = false;
            EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(40));
        }

        #endregion

        #region Methods

        /// <summary>
        /// This override does nothing for this script.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Because of the ContainsKey guards, refilling the four maps on a repeated call adds no
        /// duplicate entries.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.Vor20VOkh)) { _voltTestCom.Add(EVorCommutationEnum.Vor20VOkh, "u20vh"); }
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.Vor15VOkh)) { _voltTestCom.Add(EVorCommutationEnum.Vor15VOkh, "u15vh"); }
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.Vor5VOkh)) { _voltTestCom.Add(EVorCommutationEnum.Vor5VOkh, "u5vh"); }
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.VorMinus15VOkh)) { _voltTestCom.Add(EVorCommutationEnum.VorMinus15VOkh, "u-15vh"); }

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.Vor20VOkh)) { _voltTestImg.Add(EVorCommutationEnum.Vor20VOkh, Value20V); }
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.Vor15VOkh)) { _voltTestImg.Add(EVorCommutationEnum.Vor15VOkh, Value15V); }
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.Vor5VOkh)) { _voltTestImg.Add(EVorCommutationEnum.Vor5VOkh, Value5V); }
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.VorMinus15VOkh)) { _voltTestImg.Add(EVorCommutationEnum.VorMinus15VOkh, ValueM15V); }

            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.Vor20VOkh)) { _pulseTestCom.Add(EVorCommutationEnum.Vor20VOkh, "p20vh"); }
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.Vor15VOkh)) { _pulseTestCom.Add(EVorCommutationEnum.Vor15VOkh, "p15vh"); }
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.Vor5VOkh)) { _pulseTestCom.Add(EVorCommutationEnum.Vor5VOkh, "p5vh"); }
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.VorMinus15VOkh)) { _pulseTestCom.Add(EVorCommutationEnum.VorMinus15VOkh, "p-15vh"); }

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.Vor20VOkh)) { _pulseTestImg.Add(EVorCommutationEnum.Vor20VOkh, Pulse20V); }
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.Vor15VOkh)) { _pulseTestImg.Add(EVorCommutationEnum.Vor15VOkh, Pulse15V); }
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.Vor5VOkh)) { _pulseTestImg.Add(EVorCommutationEnum.Vor5VOkh, Pulse5V); }
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.VorMinus15VOkh)) { _pulseTestImg.Add(EVorCommutationEnum.VorMinus15VOkh, PulseM15V); }

            // Image-tag keys get a single dash, while the per-output keys added below get two,
            // matching the value and grade pair that the tests write.
            ScriptResultsKeyValue.Add(Value20V, new[] {Dash});
            ScriptResultsKeyValue.Add(Value15V, new[] {Dash});
            ScriptResultsKeyValue.Add(Value5V, new[] {Dash});
            ScriptResultsKeyValue.Add(ValueM15V, new[] {Dash});

            ScriptResultsKeyValue.Add(Pulse20V, new[] {Dash});
            ScriptResultsKeyValue.Add(Pulse15V, new[] {Dash});
            ScriptResultsKeyValue.Add(Pulse5V, new[] {Dash});
            ScriptResultsKeyValue.Add(PulseM15V, new[] {Dash});

            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});

            // Projects each result key in the map to a two-dash placeholder entry.
            foreach (var keyValuePair in _voltTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] {Dash, Dash})))
            {
                ScriptResultsKeyValue.Add(keyValuePair.Key, keyValuePair.Value);
            }

            foreach (var keyValuePair in _pulseTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] {Dash, Dash})))
            {
                ScriptResultsKeyValue.Add(keyValuePair.Key, keyValuePair.Value);
            }
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            var wm = IoC.Get<IWindowManager>();
            // The supply is turned off before the operator is asked to set 124 V.
            await MdsHelper.PowerOff(Ascd.Driver, progress);
            // Refusing either dialog returns Unknown before the try block is entered, so the
            // supply stays off and the 115 V restore prompts are not shown.
            if (!wm.AskUserOkCancel("Предупреждение", "Настройте параметры источника питания БРП\nЧастота: 400 Гц\nНапряжение: 124 В", MessageBoxIconType.Warning))
            {
                return ScriptResult.Unknown;
            }

            if (!wm.AskUserYesNo("Предупреждение", "Частота: 400 Гц\nНапряжение: 124 В\nНачать выполнение теста?", MessageBoxIconType.Warning))
            {
                return ScriptResult.Unknown;
            }

            try
            {
                // Power-on happens inside try so that the finally block always powers off and
                // prompts for 115 V, even when a measurement throws.
                await MdsHelper.PowerOn(Ascd.Driver, progress);

                var ch = ChannelEnum.Ch1;
                await Oscilloscope.Driver.SetCurrentChannel(ch);
                progress($"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:DC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                // DC coupling keeps the steady level in the signal, which the mean measurement
                // needs.
                await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ch, CouplingEnum.Dc, TriggerMode.Auto, 0);
                foreach (var keyValuePair in _voltTestCom)
                {
                    // Cancellation adds an Unknown result and stops the loop, so the remaining
                    // outputs are not switched in or graded.
                    if (cancel.IsCancellationRequested) { ResultCollection.Add(ScriptResult.Unknown); break; }
                    await VoltageTest(ch, keyValuePair, _voltTestImg[keyValuePair.Key], progress);
                }

                progress($"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:AC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                // AC coupling removes the DC level, so the peak-to-peak reading reflects ripple
                // only.
                await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ch, CouplingEnum.Ac, TriggerMode.Auto, 0);
                foreach (var keyValuePair in _pulseTestCom)
                {
                    if (cancel.IsCancellationRequested) { ResultCollection.Add(ScriptResult.Unknown); break; }
                    await PulseLevelTest(ch, keyValuePair, _pulseTestImg[keyValuePair.Key], progress);
                }

                // Disconnects the outputs after both passes; an exception skips this step.
                await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.Off);
            }
            catch (Exception ex)
            {
                // The message is reported at progress 1 and then rethrown; the finally block still
                // runs first.
                progress(ex.Message, 1);
                throw;
            }
            finally
            {
                // The answers to the two dialogs below are ignored, so the supply is powered on
                // again whichever button the operator picks.
                await MdsHelper.PowerOff(Ascd.Driver, progress);
                wm.AskUserOkCancel("Предупреждение", "Настройте параметры источника питания БРП\nЧастота: 400 Гц\nНапряжение: 115 В", MessageBoxIconType.Warning);
                wm.AskUserYesNo("Предупреждение", "Частота: 400 Гц\nНапряжение: 115 В\nПродолжить выполнение тестов?", MessageBoxIconType.Warning);
                await MdsHelper.PowerOn(Ascd.Driver, progress);
            }

            // Runs only when no exception escaped, so an aborted run never writes the summary key.
            ScriptResultsKeyValue[ResultKey] = new[] {GetMinResult().GetDisplayName()};
            return GetMinResult();
        }

        /// <summary>
        /// Connects one output, sets a vertical scale chosen for that output, reads the mean,
        /// publishes the waveform under imgTag, grades the mean and records both the value and the
        /// grade.
        /// </summary>
        private async Task VoltageTest(ChannelEnum ch, KeyValuePair<EVorCommutationEnum, string> commutation, string imgTag, ProgressCallback progress)
        {
            progress($"Коммутируем источник питания {commutation.Key.GetDisplayName()}");
            await Ascd.Driver.SetVorCommutation(commutation.Key);
            switch (commutation.Key)
            {
                case EVorCommutationEnum.Vor20VOkh:
                    {
                        await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ch, 10.0 / 1000, 0, 5, -5);
                        break;
                    }
                case EVorCommutationEnum.VorMinus15VOkh:
                case EVorCommutationEnum.Vor15VOkh:
                    {
                        await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ch, 10.0 / 1000, 0, 5, 0);
                        break;
                    }
                case EVorCommutationEnum.Vor5VOkh:
                    {
                        await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ch, 10.0 / 1000, 0, 2, 0);
                        break;
                    }

                default:
                    // A defined enum value with no case here falls through with the previous scale
                    // still set, but IsVoltageWithinAcceptableLimits then throws for it.
                    if (!Enum.IsDefined(typeof(EVorCommutationEnum), commutation.Key))
                    {
                        throw new ArgumentOutOfRangeException();
                    }

                    break;
            }

            var mean = await Oscilloscope.Driver.GetMean(ch, true);
            var data = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(data, imgTag);
            // The grade is appended first and then read back with Last() for the progress text and
            // the result entry.
            ResultCollection.Add(IsVoltageWithinAcceptableLimits(mean, commutation.Key));
            progress($"Напряжение источника питания {commutation.Key.GetDisplayName()}: {Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture)} В ({ResultCollection.Last().GetDisplayName()})");
            // The value is rounded to three decimals with an invariant decimal point, for example
            // 15.1234 becomes "15.123".
            ScriptResultsKeyValue[commutation.Value] = new[] {Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture), ResultCollection.Last().GetDisplayName()};
        }

        /// <summary>
        /// Connects one output and auto-ranges the vertical scale before grading its peak-to-peak
        /// ripple.
        /// </summary>
        private async Task PulseLevelTest(ChannelEnum ch, KeyValuePair<EVorCommutationEnum, string> commutation, string imgTag, ProgressCallback progress)
        {
            progress($"Коммутируем источник питания {commutation.Key.GetDisplayName()}");
            await Ascd.Driver.SetVorCommutation(commutation.Key);
            // Scales in volts per division, in ascending order from 50 mV to 5 V.
            var voltsPerDivisions = new[] {50.0 / 1000, 100.0 / 1000, 200.0 / 1000, 500.0 / 1000, 1.0, 2.0, 5.0};
            var pkpk = 0D;
            foreach (var scaleValue in voltsPerDivisions)
            {
                progress($"Устанавливаем вертикальный масштаб осциллографа: {scaleValue} В");
                await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ch, 10.0 / 1000, 0, scaleValue, 0);
                pkpk = await Oscilloscope.Driver.GetPkPk(ch, true);
                // Stops at the first scale where the reading stays below eight divisions. For
                // example, 0.45 V is not below 0.4 at 50 mV, but it is below 0.8 at 100 mV. If no
                // scale qualifies, the reading taken at 5 V is kept.
                if (pkpk < 8 * scaleValue) { break; }
            }

            // The waveform is captured at whichever scale the loop ended on.
            var data = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(data, imgTag);
            ResultCollection.Add(IsPulseLevelWithinAcceptableLimits(pkpk, commutation.Key));
            progress($"Уровень пульсаций напряжения {commutation.Key.GetDisplayName()}: {Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture)} мВ ({ResultCollection.Last().GetDisplayName()})");
            // Converts volts to millivolts with one decimal, for example 0.4567 V becomes "456.7".
            ScriptResultsKeyValue[commutation.Value] = new[] {Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture), ResultCollection.Last().GetDisplayName()};
        }

        /// <summary>
        /// Limits are in volts of peak-to-peak ripple and all bounds are inclusive. For example, on
        /// the 20 V output 0.3 passes, 0.8 degrades and 1.2 fails. Both 15 V outputs share the same
        /// limits, and any other commutation throws.
        /// </summary>
        private ScriptResult IsPulseLevelWithinAcceptableLimits(double pkpk, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.Vor20VOkh:
                    if (pkpk <= 0.4) { return ScriptResult.Passed; }
                    if (pkpk <= 1.0) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                case EVorCommutationEnum.Vor15VOkh:
                case EVorCommutationEnum.VorMinus15VOkh:
                    if (pkpk <= 0.7) { return ScriptResult.Passed; }
                    if (pkpk <= 0.75) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                case EVorCommutationEnum.Vor5VOkh:
                    if (pkpk <= 0.4) { return ScriptResult.Passed; }
                    if (pkpk <= 0.5) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                default:
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }

        /// <summary>
        /// Each output has an inner band for Passed and a wider band for Degradation, and both are
        /// inclusive. For example, 14.0 on the 15 V output misses 14.25–15.75 but falls within
        /// 13.5–16.5, so it grades as Degradation. The −15 V bands mirror the +15 V ones.
        /// </summary>
        private ScriptResult IsVoltageWithinAcceptableLimits(double mean, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.Vor20VOkh:
                    if (mean >= 19.0 && mean <= 21.0) { return ScriptResult.Passed; }
                    if (mean >= 18.0 && mean <= 22.0) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                case EVorCommutationEnum.Vor15VOkh:
                    if (mean >= 14.25 && mean <= 15.75) { return ScriptResult.Passed; }
                    if (mean >= 13.5 && mean <= 16.5) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                case EVorCommutationEnum.Vor5VOkh:
                    if (mean >= 4.9 && mean <= 5.3) { return ScriptResult.Passed; }
                    if (mean >= 4.8 && mean <= 5.6) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                case EVorCommutationEnum.VorMinus15VOkh:
                    if (mean >= -15.75 && mean <= -14.25) { return ScriptResult.Passed; }
                    if (mean >= -16.5 && mean <= -13.5) { return ScriptResult.Degradation; }
                    return ScriptResult.Failed;

                default:
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }

        #endregion
    }
}

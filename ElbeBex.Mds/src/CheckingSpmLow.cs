/*
 * Checks the four secondary supply rails of the unit at 102 V input: the operator is asked to set
 * the source, the unit is powered on, and each rail is switched in turn to oscilloscope channel 1.
 * The first pass measures the mean DC voltage, and a second pass in AC coupling measures
 * peak-to-peak ripple with an auto-ranging vertical scale. Every measurement is graded Passed,
 * Degradation or Failed, appended to ResultCollection, written under the rail's key and published
 * as a waveform under its image tag. MakeDefautlScriptResult must run before ScriptBody, because
 * it fills the four maps that ScriptBody iterates; if it has not run, both loops do nothing. The
 * overall verdict is GetMinResult over everything collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;
using Net.Services.ASCD;
using ElbeBex.DeviceBrowser;

namespace ElbeBex.Mds
{
    class CheckingSpmLow: ScriptBase
    {
        /// <summary>
        /// Key under which ScriptBody stores the display name of the overall verdict.
        /// </summary>
        private const string ResultKey = "sps_low_r";

        /// <summary>
        /// Image tags that PublishWaveData receives for each rail's voltage and ripple waveform;
        /// each also gets a dash placeholder in the results.
        /// </summary>
        private const string Value20V = "Value20V_102V";
        private const string Value15V = "Value15V_102V";
        private const string Value5V  = "Value5V_102V";
        private const string ValueM15V = "Value-15V_102V";
        private const string Pulse20V = "Pulse20V_102V";
        private const string Pulse15V = "Pulse15V_102V";
        private const string Pulse5V  = "Pulse5V_102V";
        private const string PulseM15V = "Pulse-15V_102V";

        /// <summary>
        /// Maps each rail's commutation value to its result key: "u…" keys for voltage, "p…" keys
        /// for ripple; the Img maps use the same four commutation values as keys.
        /// </summary>
        private readonly Dictionary<EVorCommutationEnum, string> _voltTestCom = new Dictionary<EVorCommutationEnum, string>();
        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestCom = new Dictionary<EVorCommutationEnum, string>();

        private readonly Dictionary<EVorCommutationEnum, string> _voltTestImg = new Dictionary<EVorCommutationEnum, string>();
        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestImg = new Dictionary<EVorCommutationEnum, string>();
 
       
        public CheckingSpmLow(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber, null, false, true)
        {
            Name = "Проверка МВЭП (102 В)"; 
            Description = "Проверка выходных напряжений вторичных источников питания и значений их " +
                          "пульсаций";
            IsDefaults = false;

            // 1 min + 40 s gives an estimate of 100 seconds.
            EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(40));
        }

        /// <summary>
        /// Left empty, so this script passes nothing on to later scripts.
        /// </summary>
        public override void WriteChanges(OutputParameters value) { }

        /// <summary>
        /// The ContainsKey guards let the four maps be filled more than once without a
        /// duplicate-key exception on Dictionary.Add.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.u20vl)) _voltTestCom.Add(EVorCommutationEnum.u20vl, "u20vl");
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.u15vl)) _voltTestCom.Add(EVorCommutationEnum.u15vl, "u15vl");
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.u5vl)) _voltTestCom.Add(EVorCommutationEnum.u5vl, "u5vl");
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.u_15vl)) _voltTestCom.Add(EVorCommutationEnum.u_15vl, "u-15vl");

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.u20vl)) _voltTestImg.Add(EVorCommutationEnum.u20vl, Value20V);
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.u15vl)) _voltTestImg.Add(EVorCommutationEnum.u15vl, Value15V);
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.u5vl)) _voltTestImg.Add(EVorCommutationEnum.u5vl, Value5V);
            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.u_15vl)) _voltTestImg.Add(EVorCommutationEnum.u_15vl, ValueM15V);

            
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.u20vl)) _pulseTestCom.Add(EVorCommutationEnum.u20vl, "p20vl");
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.u15vl)) _pulseTestCom.Add(EVorCommutationEnum.u15vl, "p15vl");
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.u5vl)) _pulseTestCom.Add(EVorCommutationEnum.u5vl, "p5vl");
            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.u_15vl)) _pulseTestCom.Add(EVorCommutationEnum.u_15vl, "p-15vl");

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.u20vl)) _pulseTestImg.Add(EVorCommutationEnum.u20vl, Pulse20V);
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.u15vl)) _pulseTestImg.Add(EVorCommutationEnum.u15vl, Pulse15V);
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.u5vl)) _pulseTestImg.Add(EVorCommutationEnum.u5vl, Pulse5V);
            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.u_15vl)) _pulseTestImg.Add(EVorCommutationEnum.u_15vl, PulseM15V);
       
            
            // Every key starts with a single dash, so a report shows a dash for anything that was
            // never measured or for a run that stopped early.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(Value20V, new[] { Dash });
            ScriptResultsKeyValue.Add(Value15V, new[] { Dash });
            ScriptResultsKeyValue.Add(Value5V, new[] { Dash });
            ScriptResultsKeyValue.Add(ValueM15V, new[] { Dash });
            ScriptResultsKeyValue.Add(Pulse20V, new[] { Dash });
            ScriptResultsKeyValue.Add(Pulse15V, new[] { Dash });
            ScriptResultsKeyValue.Add(Pulse5V, new[] { Dash });
            ScriptResultsKeyValue.Add(PulseM15V, new[] { Dash });

            // Per-rail keys get two dashes because VoltageTest and PulseLevelTest later write
            // two-element arrays there: the formatted value and its verdict.
            foreach (var tmp in _voltTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] { Dash, Dash })))
            {
                ScriptResultsKeyValue.Add(tmp.Key, tmp.Value);
            }

            foreach (var tmp in _pulseTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] { Dash, Dash })))
            {
                ScriptResultsKeyValue.Add(tmp.Key, tmp.Value);
            }
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel,
                ProgressCallback progress)
        {
            try
            {
                var manager = IoC.Get<IWindowManager>();
                // Power is removed before the operator reconfigures the source; if either dialog
                // is declined the script returns Unknown with power still off.
                await MdsHelper.PowerOff(Ascd.Driver, progress);

                if (!manager.AskUserOkCancel(
                    "Предупреждение",
                    "Настройте параметры источника питания БРП\n" +
                    "Частота: 400 Гц\nНапряжение: 102 В",
                    MessageBoxIconType.Warning)) return ScriptResult.Unknown;

                if (!manager.AskUserYesNo(
                    "Предупреждение",
                    "Частота: 400 Гц\n" +
                    "Напряжение: 102 В\n" +
                    "Начать выполнение теста?",
                    MessageBoxIconType.Warning)) return ScriptResult.Unknown;

                await MdsHelper.PowerOn(Ascd.Driver, progress);
                
                // Выбираем канал осциллографа для снятия показаний
                var channel = ChannelEnum.Ch1;
                // DC coupling is used for the voltage pass so that the oscilloscope mean reflects
                // the rail's actual DC level.
                await Oscilloscope.Driver.SetCurrentChannel(channel);
                progress($"Настройки осциллографа, {channel.GetDisplayName()}: " +
                         $"'Coupling:DC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                await TektronixDriverHelper.SetCommonParameters(
                    Oscilloscope.Driver, channel, CouplingEnum.Dc, TriggerMode.Auto, 0);

                // Проверка выходных напряжений вторичных источников питания
                foreach (var tmp in _voltTestCom)
                {
                    // Cancellation records Unknown and stops the loop; the Unknown then pulls
                    // GetMinResult down.
                    if (cancel.IsCancellationRequested) { ResultCollection.Add(ScriptResult.Unknown); break; }
                    
                    // The indexer cannot miss, because _voltTestImg was filled with exactly the
                    // same four keys as _voltTestCom.
                    await VoltageTest(channel, tmp, _voltTestImg[tmp.Key], progress);
                }

                // Проверка значений их пульсаций
                progress($"Настройки осциллографа, {channel.GetDisplayName()}: " +
                         $"'Coupling:AC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                // Switching to AC coupling removes the DC level, so GetPkPk in PulseLevelTest
                // measures only the ripple.
                await TektronixDriverHelper.SetCommonParameters(
                    Oscilloscope.Driver, channel, CouplingEnum.Ac, TriggerMode.Auto, 0);


                foreach (var tmp in _pulseTestCom)
                {
                    if (cancel.IsCancellationRequested) { ResultCollection.Add(ScriptResult.Unknown); break; }

                    await PulseLevelTest(channel, tmp, _pulseTestImg[tmp.Key], progress);
                }
                // Reached after both loops, including after a cancellation break; an exception
                // skips it.
                await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.Select);
            }
            catch (Exception ex)
            {
                // The exception message is reported with progress value 1 and then rethrown, so
                // ResultKey keeps its dash.
                progress(ex.Message, 1);
                throw;
            }

            // The overall verdict text is stored first, then the same minimum is returned.
            ScriptResultsKeyValue[ResultKey] = new[] { (GetMinResult()).GetDisplayName() };
            return GetMinResult();
        }

        /// <summary>
        /// Проверка выходных напряжений вторичных источников питания
        /// </summary>
        private async Task VoltageTest(ChannelEnum channel, KeyValuePair<EVorCommutationEnum, string> commutation,
                string imgTag, ProgressCallback progress)
        {
            // Коммутируем входные напряжения источника питания БРП
            progress($"Коммутируем источник питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}", null);
            await Ascd.Driver.SetVorCommutation(commutation.Key);

            DeviceWaveFormDataArgs tmpDeviceWaveFormDataArgs;
            // Each rail only sets its own vertical parameters and then jumps to the shared Select
            // case that measures. The rails differ only in the last two arguments: 5 and -5 for 20
            // V, 5 and 0 for ±15 V, and 2 and 0 for 5 V.
            switch (commutation.Key)
            {
                case EVorCommutationEnum.u20vl: // [ 20 В]
                    await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.01, 0, 5, -5);
                    goto case EVorCommutationEnum.Select;

                case EVorCommutationEnum.u15vl: // [ 15 В]
                case EVorCommutationEnum.u_15vl: // [-15 В]
                    await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.01, 0, 5, 0);
                    goto case EVorCommutationEnum.Select;

                case EVorCommutationEnum.u5vl: // [ 5 В]
                    await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.01, 0, 2, 0);
                    goto case EVorCommutationEnum.Select;

                // Shared measurement step; it is also entered directly when the key itself is
                // Select, with no scale change.
                case EVorCommutationEnum.Select:

                    var mean = await Oscilloscope.Driver.GetMean(channel);

                    tmpDeviceWaveFormDataArgs = await Oscilloscope.Driver.GetWaveFormData();
                    PublishWaveData(tmpDeviceWaveFormDataArgs, imgTag);

                    // The verdict is appended here, and the following lines read it back with
                    // ResultCollection.Last(), so nothing else may be added in between.
                    ResultCollection.Add(IsVoltageWithinAcceptableLimits(mean, commutation.Key));
                    progress($"Напряжение источника питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}: " +
                             $"{Math.Round(mean, 3).ToString("F3", System.Globalization.CultureInfo.InvariantCulture)} " +
                             $"В ({ResultCollection.Last().GetDisplayName()})", null);

                    // The mean is rounded and formatted to three decimals with invariant culture,
                    // e.g. 15.1237 becomes "15.124".
                    ScriptResultsKeyValue[commutation.Value] =
                        new[] { Math.Round(mean, 3).ToString("F3", System.Globalization.CultureInfo.InvariantCulture), ResultCollection.Last().GetDisplayName() };
                    break;

                // Undefined enum values throw here. Defined values not listed above are measured
                // without scaling, but IsVoltageWithinAcceptableLimits then throws for them.
                default:
                    if (!Enum.IsDefined(typeof(EVorCommutationEnum), commutation.Key))
                        throw new ArgumentOutOfRangeException();
                    goto case EVorCommutationEnum.Select;
            }
        }
        
        private async Task PulseLevelTest(ChannelEnum channel, KeyValuePair<EVorCommutationEnum, string> commutation,
                string imgTag, ProgressCallback progress)
        {
            // Коммутируем входные напряжения источника питания БРП
            progress($"Коммутируем источник питания {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}", null);
            await Ascd.Driver.SetVorCommutation(commutation.Key);
            
     
            // Auto-ranging: scales are tried from 0.05 to 5.0 in ascending order, stopping at the
            // first where the reading is below eight times the scale. If none qualifies, the
            // reading taken at 5.0 is used.
            var listScale = new[] { 0.05, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0 };

            // The initial 0 is always overwritten, because listScale is never empty.
            double pkpk = 0;
            foreach (var scaleValue in listScale)
            {
                progress($"Устанавливаем вертикальный масштаб осциллографа: {scaleValue} В", null);
                await TektronixDriverHelper.SetPositionParameters(
                    Oscilloscope.Driver, channel, 0.01, 0, scaleValue, 0);
                pkpk = await Oscilloscope.Driver.GetPkPk(channel);
                // Example: a reading of 0.3 V at 0.05 gives 0.3 < 0.4, so the loop stops; 0.5 V
                // would move on to 0.1, where the limit is 0.8.
                if (pkpk < 8*scaleValue) break;
            }

            var tmpDeviceWaveFormDataArgs = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(tmpDeviceWaveFormDataArgs, imgTag);
            ResultCollection.Add(IsPulseLevelWithinAcceptableLimits(pkpk, commutation.Key));
            // Ripple is measured in volts and shown in millivolts with one decimal, e.g. 0.0234 V
            // gives "23.4".
            progress($"Уровень пульсаций напряжения {Net.Services.Mds.MdsHelper.GetDisplayName(commutation.Key)}: " +
                     $"{Math.Round(pkpk*1000, 1).ToString("F1", System.Globalization.CultureInfo.InvariantCulture)}" +
                     $" мВ ({ResultCollection.Last().GetDisplayName()})", null);

            ScriptResultsKeyValue[commutation.Value] =
                new[] { Math.Round(pkpk*1000, 1).ToString("F1", System.Globalization.CultureInfo.InvariantCulture),
                        ResultCollection.Last().GetDisplayName() };
        }

        /// <summary>
        /// Диапазоны принадлежности проверяемых параметров требованиям ТУ (пределы пороговых значений пульсаций)
        /// </summary>
        /// <returns>Result of check</returns>
        private ScriptResult IsPulseLevelWithinAcceptableLimits(double pkpk, EVorCommutationEnum commutation)
        {
            // Ripple is in volts: up to the first limit is Passed, up to the second is
            // Degradation, and above that is Failed. For 20 V, 0.3 passes, 0.6 degrades and 1.2
            // fails.
            switch (commutation)
            {
                case EVorCommutationEnum.u20vl:
                    if (pkpk <= 0.4) return ScriptResult.Passed;
                    return pkpk <= 1 ? ScriptResult.Degradation : ScriptResult.Failed;

                case EVorCommutationEnum.u15vl:
                case EVorCommutationEnum.u_15vl:
                    if (pkpk <= 0.7) return ScriptResult.Passed;
                    return pkpk <= 0.75 ? ScriptResult.Degradation : ScriptResult.Failed;

                case EVorCommutationEnum.u5vl:
                    if (pkpk <= 0.4) return ScriptResult.Passed;
                    return pkpk <= 0.5 ? ScriptResult.Degradation : ScriptResult.Failed;

                default:
                    // Select, and any rail not listed above, throws.
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }

        /// <summary>
        /// Диапазоны принадлежности проверяемых параметров требованиям ТУ (пределы пороговых значений
        /// выходных напряжений вторичных источников питания)
        /// </summary>
        /// <returns>Result of check</returns>
        private ScriptResult IsVoltageWithinAcceptableLimits(double mean, EVorCommutationEnum commutation)
        {
            // Each rail has an inner window for Passed and a wider outer window for Degradation,
            // with bounds inclusive. For 15 V, 15.9 is outside 14.25–15.75 but inside 13.5–16.5,
            // so it is Degradation. The −15 V rail uses mirrored negative bounds.
            switch (commutation)
            {
                case EVorCommutationEnum.u20vl:
                    if ((mean >= 19) && (mean <= 21)) return ScriptResult.Passed;
                    return ((mean >= 18) && (mean <= 22)) ? ScriptResult.Degradation : ScriptResult.Failed;

                case EVorCommutationEnum.u15vl:
                    if ((mean >= 14.25) && (mean <= 15.75)) return ScriptResult.Passed;
                    return ((mean >= 13.5) && (mean <= 16.5)) ? ScriptResult.Degradation : ScriptResult.Failed;

                case EVorCommutationEnum.u5vl:
                    if ((mean >= 4.9) && (mean <= 5.3)) return ScriptResult.Passed;
                    return ((mean >= 4.8) && (mean <= 5.6)) ? ScriptResult.Degradation : ScriptResult.Failed;

                case EVorCommutationEnum.u_15vl:
                    if ((mean >= -15.75) && (mean <= -14.25)) return ScriptResult.Passed;
                    return ((mean >= -16.5) && (mean <= -13.5)) ? ScriptResult.Degradation : ScriptResult.Failed;
            }
            // Only reached when no case returned, e.g. for Select.
            throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
        }
    }
}

/*
 * Runs a 115 V check of four secondary supply rails (+20, +15, +5 and −15 V) and records their
 * output voltage and ripple. It powers the unit off, gets two operator confirmations of the supply
 * settings, and powers back on. Then it makes two passes over the rails on oscilloscope channel 1:
 * a DC-coupled pass that reads each rail's mean voltage, and an AC-coupled pass that reads its
 * peak-to-peak ripple. MakeDefautlScriptResult fills the four rail dictionaries and seeds every
 * result key with dashes; ScriptBody's loops enumerate those dictionaries, so no rail is tested
 * unless that fill has happened. Each measurement adds a verdict to ResultCollection and
 * overwrites its result entry, and GetMinResult over that collection gives the step's result.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using MahApps.Metro.Controls.Dialogs;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.View;
using Tormeno.Net.Desc;

namespace ElbeBex.Mds
{
    public class CheckingSpm : ScriptBase
    {
        /// <summary>
        /// Receives the display name of the overall verdict at the end of ScriptBody.
        /// </summary>
        private const string ResultKey = "sps_nom_r";
        /// <summary>
        /// The Value/Pulse keys serve both as waveform image tags passed to PublishWaveData and as
        /// result keys seeded with a single dash.
        /// </summary>
        private const string Value20V = "Value20V_115V";
        private const string Value15V = "Value15V_115V";
        private const string Value5V = "Value5V_115V";
        private const string ValueM15V = "Value-15V_115V";
        private const string Pulse20V = "Pulse20V_115V";
        private const string Pulse15V = "Pulse15V_115V";
        private const string Pulse5V = "Pulse5V_115V";
        private const string PulseM15V = "Pulse-15V_115V";

        public CheckingSpm(Drivers.IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber)
        {
            Name = "Проверка МВЭП (115 В)";
            Description = "Проверка выходных напряжений вторичных источников питания и значений их пульсаций";
            EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(40));
        }

        /// <summary>
        /// Map each rail's commutation to the result key that later holds its two-element [measured
        /// value, verdict] entry, one map per pass; the ScriptBody loops enumerate these maps, so
        /// their contents decide which rails get switched and measured.
        /// </summary>
        private readonly Dictionary<EVorCommutationEnum, string> _voltTestCom = new Dictionary<EVorCommutationEnum, string>();
        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestCom = new Dictionary<EVorCommutationEnum, string>();

        /// <summary>
        /// Map each rail's commutation to the image tag under which its captured waveform is
        /// published in the matching pass.
        /// </summary>
        private readonly Dictionary<EVorCommutationEnum, string> _voltTestImg = new Dictionary<EVorCommutationEnum, string>();
        private readonly Dictionary<EVorCommutationEnum, string> _pulseTestImg = new Dictionary<EVorCommutationEnum, string>();

        /// <summary>
        /// The ContainsKey guards keep repeated calls from adding duplicate keys to the four rail
        /// maps; every map ends up with the same four commutation keys, which the ScriptBody
        /// lookups rely on.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.CheckU20v))
            {
                _voltTestCom.Add(EVorCommutationEnum.CheckU20v, "u20v");
            }

            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.CheckU15v))
            {
                _voltTestCom.Add(EVorCommutationEnum.CheckU15v, "u15v");
            }

            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.CheckU5v))
            {
                _voltTestCom.Add(EVorCommutationEnum.CheckU5v, "u5v");
            }

            if (!_voltTestCom.ContainsKey(EVorCommutationEnum.CheckUM15v))
            {
                _voltTestCom.Add(EVorCommutationEnum.CheckUM15v, "u-15v");
            }

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.CheckU20v))
            {
                _voltTestImg.Add(EVorCommutationEnum.CheckU20v, Value20V);
            }

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.CheckU15v))
            {
                _voltTestImg.Add(EVorCommutationEnum.CheckU15v, Value15V);
            }

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.CheckU5v))
            {
                _voltTestImg.Add(EVorCommutationEnum.CheckU5v, Value5V);
            }

            if (!_voltTestImg.ContainsKey(EVorCommutationEnum.CheckUM15v))
            {
                _voltTestImg.Add(EVorCommutationEnum.CheckUM15v, ValueM15V);
            }

            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.CheckU20v))
            {
                _pulseTestCom.Add(EVorCommutationEnum.CheckU20v, "p20v");
            }

            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.CheckU15v))
            {
                _pulseTestCom.Add(EVorCommutationEnum.CheckU15v, "p15v");
            }

            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.CheckU5v))
            {
                _pulseTestCom.Add(EVorCommutationEnum.CheckU5v, "p5v");
            }

            if (!_pulseTestCom.ContainsKey(EVorCommutationEnum.CheckUM15v))
            {
                _pulseTestCom.Add(EVorCommutationEnum.CheckUM15v, "p-15v");
            }

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.CheckU20v))
            {
                _pulseTestImg.Add(EVorCommutationEnum.CheckU20v, Pulse20V);
            }

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.CheckU15v))
            {
                _pulseTestImg.Add(EVorCommutationEnum.CheckU15v, Pulse15V);
            }

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.CheckU5v))
            {
                _pulseTestImg.Add(EVorCommutationEnum.CheckU5v, Pulse5V);
            }

            if (!_pulseTestImg.ContainsKey(EVorCommutationEnum.CheckUM15v))
            {
                _pulseTestImg.Add(EVorCommutationEnum.CheckUM15v, PulseM15V);
            }

            // Image-tag keys and the overall ResultKey start as one-element dash placeholders.
            ScriptResultsKeyValue.Add(Value20V, new[] { Dash });
            ScriptResultsKeyValue.Add(Value15V, new[] { Dash });
            ScriptResultsKeyValue.Add(Value5V, new[] { Dash });
            ScriptResultsKeyValue.Add(ValueM15V, new[] { Dash });

            ScriptResultsKeyValue.Add(Pulse20V, new[] { Dash });
            ScriptResultsKeyValue.Add(Pulse15V, new[] { Dash });
            ScriptResultsKeyValue.Add(Pulse5V, new[] { Dash });
            ScriptResultsKeyValue.Add(PulseM15V, new[] { Dash });

            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            // Each measurement key gets a two-dash placeholder, matching the [value, verdict]
            // pairs that VoltageTest and PulseLevelTest later write over it.
            foreach (var pair in _voltTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] { Dash, Dash })))
            {
                ScriptResultsKeyValue.Add(pair.Key, pair.Value);
            }

            foreach (var pair in _pulseTestCom.Select(a => new KeyValuePair<string, IEnumerable<string>>(a.Value, new[] { Dash, Dash })))
            {
                ScriptResultsKeyValue.Add(pair.Key, pair.Value);
            }
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Returns Unknown without measuring anything if the operator declines either dialog. Any
        /// exception is passed to progress with level 1 and rethrown, which skips the commutation
        /// reset and the overall verdict.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            try
            {
                var wm = IoC.Get<IWindowManager>();

                // Power is removed before the operator is asked to change the supply settings, and
                // it comes back on only after both confirmations.
                await Drivers.MdsHelper.PowerOff(Ascd.Driver, progress);

                if (!wm.AskUserOkCancel("Предупреждение", "Настройте параметры источника питания БРП\nЧастота: 400 Гц\nНапряжение: 115 В"))
                {
                    return ScriptResult.Unknown;
                }

                if (!wm.AskUserYesNo("Предупреждение", "Частота: 400 Гц\nНапряжение: 115 В\nНачать выполнение теста?"))
                {
                    return ScriptResult.Unknown;
                }


                await Drivers.MdsHelper.PowerOn(Ascd.Driver, progress);
                // DC coupling is used first so that GetMean sees each rail's full DC level.
                const ChannelEnum ch = ChannelEnum.Ch1;
                await Oscilloscope.Driver.SetCurrentChannel(ch);
                progress($"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:DC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                await Oscilloscope.Driver.SetCommonParameters(ch, CouplingEnum.Dc, TriggerMode.Auto);

                foreach (var commutation in _voltTestCom)
                {
                    // Cancellation records an Unknown result here and leaves the loop, so the
                    // remaining rails are not switched or measured.
                    if (cancel.IsCancellationRequested)
                    {
                        ResultCollection.Add(ScriptResult.Unknown);
                        break;
                    }

                    await VoltageTest(ch, commutation, _voltTestImg[commutation.Key], progress);
                }

                // AC coupling strips the DC level so that GetPkPk measures only the ripple riding
                // on it.
                progress($"Настройки осциллографа, {ch.GetDisplayName()}: 'Coupling:AC, ChannelUnit:Volts, ProbeAttenFactor:1X'", 0);
                await Oscilloscope.Driver.SetCommonParameters(ch, CouplingEnum.Ac, TriggerMode.Auto);

                foreach (var commutation in _pulseTestCom)
                {
                    if (cancel.IsCancellationRequested)
                    {
                        ResultCollection.Add(ScriptResult.Unknown);
                        break;
                    }

                    await PulseLevelTest(ch, commutation, _pulseTestImg[commutation.Key], progress);
                }

                // Clears the commutation after both passes, including when a cancellation broke
                // out of a loop.
                await Ascd.Driver.SetVorCommutation(EVorCommutationEnum.None);
            }
            catch (Exception ex)
            {
                progress(ex.Message, 1);
                throw;
            }

            // The same GetMinResult value is stored as display text under ResultKey and returned.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            return GetMinResult();
        }

        /// <summary>
        /// Switches to one rail, sets that rail's vertical setup, reads the mean, publishes the
        /// waveform, and records and reports the verdict.
        /// </summary>
        private async Task VoltageTest(ChannelEnum ch, KeyValuePair<EVorCommutationEnum, string> commutation, string imgTag, ProgressCallback progress)
        {
            progress($"Коммутируем источник питания {commutation.Key.GetDisplayName()}", null);
            await Ascd.Driver.SetVorCommutation(commutation.Key);

            // The −15 V rail shares the +15 V setup. A defined member not listed here keeps the
            // previous scope setup and then throws in IsVoltageWithinAcceptableLimits; an
            // undefined value throws here.
            switch (commutation.Key)
            {
                case EVorCommutationEnum.CheckU20v:
                    await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, 5, -5);
                    break;
                case EVorCommutationEnum.CheckU15v:
                case EVorCommutationEnum.CheckUM15v:
                    await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, 5, 0);
                    break;
                case EVorCommutationEnum.CheckU5v:
                    await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, 2, 0);
                    break;
                default:
                    if (!Enum.IsDefined(typeof(EVorCommutationEnum), commutation.Key))
                    {
                        throw new ArgumentOutOfRangeException();
                    }
                    break;
            }

            var mean = await Oscilloscope.Driver.GetMean(ch, true);

            var dwd = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(dwd, imgTag);

            // ResultCollection.Last() below reads back the verdict added here.
            ResultCollection.Add(IsVoltageWithinAcceptableLimits(mean, commutation.Key));

            progress($"Напряжение источника питания {commutation.Key.GetDisplayName()}: {Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture)} В ({ResultCollection.Last().GetDisplayName()})", null);

            // The value is rounded to three decimals in invariant culture, e.g. a mean of 15.12349
            // is stored as "15.123".
            ScriptResultsKeyValue[commutation.Value] = new[] { Math.Round(mean, 3).ToString("F3", CultureInfo.InvariantCulture), ResultCollection.Last().GetDisplayName() };
        }

        /// <summary>
        /// Auto-ranges the vertical scale before measuring ripple, so that small ripple is read on
        /// a fine scale.
        /// </summary>
        private async Task PulseLevelTest(ChannelEnum ch, KeyValuePair<EVorCommutationEnum, string> commutation, string imgTag, ProgressCallback progress)
        {
            progress($"Коммутируем источник питания {commutation.Key.GetDisplayName()}", null);
            await Ascd.Driver.SetVorCommutation(commutation.Key);

            var scaleValues = new[] { 0.05, 0.1, 0.2, 0.5, 1.0, 2.0, 5.0 };

            var pkpk = 0.0;

            // Steps from the finest scale upward and stops at the first scale where pkpk < 8 ×
            // scale. For example, 0.52 V read at 0.05 is not below 0.4, but 0.52 V read at 0.1 is
            // below 0.8, so it stops there. If no scale qualifies, pkpk keeps the reading taken at
            // 5.0.
            foreach (var scaleValue in scaleValues)
            {
                progress($"Устанавливаем вертикальный масштаб осциллографа: {scaleValue} В", null);
                await Oscilloscope.Driver.SetPositionParameters(ch, 0.01, 0, scaleValue, 0);

                pkpk = await Oscilloscope.Driver.GetPkPk(ch, true);

                if (pkpk < 8 * scaleValue)
                {
                    break;
                }
            }

            // The waveform is captured at whatever scale the loop stopped on.
            var dwd = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(dwd, imgTag);

            ResultCollection.Add(IsPulseLevelWithinAcceptableLimits(pkpk, commutation.Key));

            // Ripple is reported in millivolts to one decimal, e.g. a pkpk of 0.05234 V becomes
            // "52.3".
            progress($"Уровень пульсаций напряжения {commutation.Key.GetDisplayName()}: {Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture)} мВ ({ResultCollection.Last().GetDisplayName()})", null);

            ScriptResultsKeyValue[commutation.Value] = new[] { Math.Round(pkpk * 1000, 1).ToString("F1", CultureInfo.InvariantCulture), ResultCollection.Last().GetDisplayName() };
        }

        /// <summary>
        /// Ripple limits are in volts with inclusive bounds. For example, on a 15 V rail 0.72 is
        /// above 0.7 but within 0.75, which gives Degradation. The +15 and −15 V rails share
        /// limits.
        /// </summary>
        private ScriptResult IsPulseLevelWithinAcceptableLimits(double pkpk, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.CheckU20v:
                    return pkpk <= 0.4 ? ScriptResult.Passed : (pkpk <= 1 ? ScriptResult.Degradation : ScriptResult.Failed);
                case EVorCommutationEnum.CheckU15v:
                case EVorCommutationEnum.CheckUM15v:
                    return pkpk <= 0.7 ? ScriptResult.Passed : (pkpk <= 0.75 ? ScriptResult.Degradation : ScriptResult.Failed);
                case EVorCommutationEnum.CheckU5v:
                    return pkpk <= 0.4 ? ScriptResult.Passed : (pkpk <= 0.5 ? ScriptResult.Degradation : ScriptResult.Failed);
                default:
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }

        /// <summary>
        /// Bands are inclusive; the inner band gives Passed and the outer band gives Degradation.
        /// For example, 5.4 on the 5 V rail is outside 4.9–5.3 but inside 4.8–5.6, which gives
        /// Degradation. The −15 V bands are the +15 V bands negated. A NaN mean fails every
        /// comparison and gives Failed.
        /// </summary>
        private ScriptResult IsVoltageWithinAcceptableLimits(double mean, EVorCommutationEnum commutation)
        {
            switch (commutation)
            {
                case EVorCommutationEnum.CheckU20v:
                    return mean >= 19 && mean <= 21 ? ScriptResult.Passed : (mean >= 18 && mean <= 22 ? ScriptResult.Degradation : ScriptResult.Failed);
                case EVorCommutationEnum.CheckU15v:
                    return mean >= 14.25 && mean <= 15.75 ? ScriptResult.Passed : (mean >= 13.5 && mean <= 16.5 ? ScriptResult.Degradation : ScriptResult.Failed);
                case EVorCommutationEnum.CheckU5v:
                    return mean >= 4.9 && mean <= 5.3 ? ScriptResult.Passed : (mean >= 4.8 && mean <= 5.6 ? ScriptResult.Degradation : ScriptResult.Failed);
                case EVorCommutationEnum.CheckUM15v:
                    return mean >= -15.75 && mean <= -14.25 ? ScriptResult.Passed : (mean >= -16.5 && mean <= -13.5 ? ScriptResult.Degradation : ScriptResult.Failed);
                default:
                    throw new ArgumentOutOfRangeException(nameof(commutation), commutation, null);
            }
        }
    }
}

/*
 * Checks an analog output with the channel-1 oscilloscope and records a value and a verdict for
 * each measurement. The output is measured in standby mode (peak-to-peak with AC coupling, then
 * mean with DC coupling). The device is then put into self-test and a full waveform is captured.
 * Three tones (3000, 1300 and 400 Hz) are then measured using a negative pulse-width trigger, each
 * with up to three self-test/standby attempts. Each verdict is appended to ResultCollection and
 * read back at once with Last(), so the value/verdict pair in ScriptResultsKeyValue and the
 * progress text always describe the step just added, and the method returns GetMinResult.
 */
namespace ElbeBex.Mds
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;
    using CommonKit;
    using Net.Services.ASCD;
    using Net.Services.Gspn1.Cuba;
    using ElbeBex.Mds.Drivers;

    public class CheckingLFMarkerControlSignalControl : AnalogControlScriptBase
    {
        /// <summary>
        /// Result keys written by ScriptBody; every key except ResultKey holds a two-element array
        /// of the formatted measured value followed by the verdict's display name, while ResultKey
        /// holds only the overall verdict.
        /// </summary>
        private const string ResultKey = "LFMCt_r";
        private const string AOffResultKey = "LFMCt_aoff";
        private const string LOffResultKey = "LFMCt_loff";

        private const string A30ResultKey = "LFMCt_a3.0";
        private const string F30ResultKey = "LFMCt_f3.0";

        private const string A13ResultKey = "LFMCt_a1.3";
        private const string F13ResultKey = "LFMCt_f1.3";

        private const string A04ResultKey = "LFMCt_a0.4";
        private const string F04ResultKey = "LFMCt_f0.4";

        /// <summary>
        /// Names under which captured waveforms are published; they are also seeded as single-Dash
        /// entries in the result table.
        /// </summary>
        private const string MarkerControlOff = "Marker_Control_OFF";
        private const string MarkerControlFull = "Marker_Control_Full";
        private const string MarkerControl400 = "Marker_Control_400";
        private const string MarkerControl1300 = "Marker_Control_1300";
        private const string MarkerControl3000 = "Marker_Control_3000";

        /// <summary>
        /// Upper bound on measurement passes per tone, compared against the int counter attempt;
        /// with 3, passes 0, 1 and 2 run before the loop gives up.
        /// </summary>
        private const double MaxAttemptCount = 3;

        /// <summary>
        /// Sets the display name, the description and an estimated duration; all constructor
        /// arguments go straight to the base class.
        /// </summary>
        public CheckingLFMarkerControlSignalControl(
           Drivers.IAscdComplexService service,
           global::Tormeno.Net.Desc.iDeviceLibrary lib,
           int sequenceNumber,
           IEnumerable<IScript> myDependencies)
           : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name =
               "Режим 'Контроль'. VOR. Аналоговый выход 'НЧ маркерный Контрольный'";

            Description = "Проверка наличия сигнала 'НЧ маркерный Контрольный' в режиме 'Контроль'";
            // 1 minute plus 46 seconds gives an estimate of 106 seconds.
            EstimatedTime = TimeSpan.FromMinutes(1.0)
                                    .Add(TimeSpan.FromSeconds(46));
        }

        /// <summary>
        /// Empty override: this script writes no output parameters.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every key with Dash placeholders, using the array length ScriptBody later writes
        /// (one or two entries), so each key is present with the right shape even when the run
        /// stops before reaching that measurement.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(
               AOffResultKey,
               new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(
               LOffResultKey,
               new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(
               A30ResultKey,
               new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(
               F30ResultKey,
               new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(
               A13ResultKey,
               new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(
               F13ResultKey,
               new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(
               A04ResultKey,
               new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(
               F04ResultKey,
               new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(
               MarkerControlOff,
               new[] { Dash });
            ScriptResultsKeyValue.Add(
               MarkerControlFull,
               new[] { Dash });

            ScriptResultsKeyValue.Add(
               MarkerControl400,
               new[] { Dash });

            ScriptResultsKeyValue.Add(
               MarkerControl1300,
               new[] { Dash });

            ScriptResultsKeyValue.Add(
               MarkerControl3000,
               new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(
           CancellationToken cancel,
           ProgressCallback progress)
        {
            // Every reading and waveform in this script comes from channel 1.
            var channel = ChannelEnum.Ch1;

            // Starts with AC coupling and an auto trigger, so the scope acquires without needing
            // an edge; the standby output may show no edges.
            await TektronixDriverHelper.SetCommonParameters(
               Oscilloscope.Driver,
               channel,
               CouplingEnum.Ac,
               TriggerMode.Auto,
               0);

            await TektronixDriverHelper.SetPositionParameters(
               Oscilloscope.Driver,
               channel,
               1.0 / 1000.0,
               0,
               0.10,
               0);

            // Routes the VOR signal to the oscilloscope before any reading is taken.
            await MdsHelper.SetOscilloscopeVor(
               Ascd.Driver,
               EVorCommutationEnum.VorContainer,
               progress);

            // In standby the output is expected to be quiet: a peak-to-peak below 1 V passes, so
            // 0.3 V gives Passed and 1.2 V gives Failed.
            await SetStandbyMode(progress);

            var offValue = await Oscilloscope.Driver
                                             .GetPkPk(channel, true);

            // Last() is read right after each Add, so the pair stored under each key depends on
            // this add-then-read order.
            ResultCollection.Add(
                offValue < 1 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[AOffResultKey] =
                new[] { GetStringValue(offValue), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(
                $"'НЧ Маркерный Контрольный'. Амплитуда, КГ отключен: {GetStringValue(offValue)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            var offFormData = await Oscilloscope.Driver
                                                .GetWaveFormData();

            PublishWaveData(offFormData, MarkerControlOff);



            // DC coupling is needed so GetMean reports the actual DC level, which AC coupling
            // would remove; a mean below 0.25 V passes.
            await Oscilloscope.Driver.SetCoupling(channel, CouplingEnum.Dc);


            var offMean = await Oscilloscope.Driver
                                            .GetMean(channel, true);

            ResultCollection.Add(
                offMean < 0.25 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LOffResultKey] =
                new[] { GetStringValue(offMean), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(
                $"'НЧ Маркерный Контрольный'. Уровень, КГ отключен: {GetStringValue(offMean)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            var offFormData2 = await Oscilloscope.Driver
                                                 .GetWaveFormData();

            // This second standby capture is published without a waveform name, unlike the other
            // captures.
            PublishWaveData(offFormData2);



            // Switches to a normal edge trigger at 0.52 V with noise rejection and a 0.5 s/div
            // timebase. This lets the self-test signal captured next trigger the acquisition
            // instead of free-running.
            await Oscilloscope.Driver.SetVerticalScale(channel, 1);
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
            await Oscilloscope.Driver.SetTriggerLevel(0.52);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerEdgeCoupling(
                TriggerCoupling.NOISErej);
            await Oscilloscope.Driver.SetHorizontalScale(0.5);
            await Oscilloscope.Driver.SetHorizontalPosition(2.0);

            await Wait(1.0, progress);



            // Self-test is switched on and given 0.5 s before the waveform is read. This capture
            // is published only and is not judged.
            await SetSelfTestMode(progress);

            await Wait(0.5, progress);



            await Oscilloscope.Driver.GetPkPk(channel, true);

            var onFormData = await Oscilloscope.Driver
                                               .GetWaveFormData();

            PublishWaveData(onFormData, MarkerControlFull);



            // The device goes back to standby before the pulse trigger is configured; each tone
            // loop below switches self-test on and off again for every attempt.
            await SetStandbyMode(progress);

            // Triggers on a negative pulse of equal width. Each tone section sets the width to
            // half that tone's period: 1/3000 s ≈ 0.333 ms, half ≈ 0.166 ms here; 1/1300 s ≈ 0.769
            // ms, half ≈ 0.384 ms; 1/400 s = 2.5 ms, half = 1.25 ms.
            await Oscilloscope.Driver.SetTriggerType(TriggerType.PULse);
            await Oscilloscope.Driver
                              .SetTriggerSource(channel, TriggerType.PULse);
            await Oscilloscope.Driver
                              .SetTriggerPulseWhen(TriggerWhen.EQual);
            await Oscilloscope.Driver
                              .SetTriggerPulsePolarity(
                                  TriggerPolarity.NEGAtive);

            await Oscilloscope.Driver
                              .SetTriggerPulseWidth(0.000166);

            await Oscilloscope.Driver
                              .SetHorizontalScale(0.25 / 1000);
            await Oscilloscope.Driver
                              .SetHorizontalPosition(
                                  15 / 1000.0);

            await Wait(1);

            // measOn starts null but is assigned on the first pass, because MaxAttemptCount is
            // above zero, so the reads after each loop see a dictionary.
            IDictionary<MeasType, double> measOn = null;

            var attempt = 0;

            // Breaks on the first pass whose amplitude is within 1.0–3.5 V and whose frequency is
            // within 2850–3150 Hz. Otherwise it ends after three passes, and measOn keeps the last
            // pass's readings. Example: pass 0 reads 2700 Hz and retries; pass 1 reads 3010 Hz at
            // 2.1 V and breaks.
            while (attempt < MaxAttemptCount)
            {
                await SetSelfTestMode(progress);

                await Wait(0.5);

                var meass = await Oscilloscope.Driver
                                              .GetMeasurment(
                                                  channel,
                                                  new[] { MeasType.PK2PK, MeasType.FREQUENCY },
                                                  true);

                measOn = meass;

                // Standby is restored before the readings are checked, so the device leaves
                // self-test whether the pass succeeded or not.
                await SetStandbyMode(progress);

                if (measOn[MeasType.PK2PK] <= 3.5
                    && measOn[MeasType.PK2PK] >= 1.0
                    && measOn[MeasType.FREQUENCY] >= 2.85 * 1000
                    && measOn[MeasType.FREQUENCY] <= 3.15 * 1000)
                {
                    break;
                }

                attempt++;
            }

            // Amplitude and frequency get separate verdicts from the final readings, so a failing
            // frequency does not hide a correct amplitude.
            ResultCollection.Add(
                measOn[MeasType.PK2PK] <= 3.5
                && measOn[MeasType.PK2PK] >= 1.0
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[A30ResultKey] =
                new[] { GetStringValue(measOn[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(
                $"'НЧ Маркерный Контрольный'. Амплитуда 3000 Гц: {GetStringValue(measOn[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            ResultCollection.Add(
                measOn[MeasType.FREQUENCY] >= 2.85 * 1000
                && measOn[MeasType.FREQUENCY] <= 3.15 * 1000
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[F30ResultKey] =
                new[]
                {
                    GetStringValue(measOn[MeasType.FREQUENCY]),
                    ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };

            progress(
                $"'НЧ Маркерный Контрольный'. Частота 3000 Гц: {GetStringValue(measOn[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            var f3000FormData = await Oscilloscope.Driver
                                                  .GetWaveFormData();

            PublishWaveData(f3000FormData, MarkerControl3000);



            // 1300 Hz section: a 0.384 ms pulse width and 0.5 ms/div, then the same retry pattern
            // with a 1250–1350 Hz retry window.
            await Oscilloscope.Driver
                              .SetTriggerPulseWidth(0.000384);

            await Oscilloscope.Driver
                              .SetHorizontalScale(0.5 / 1000);
            await Oscilloscope.Driver
                              .SetHorizontalPosition(
                                  15 / 1000.0);

            await Wait(1);

            attempt = 0;

            while (attempt < MaxAttemptCount)
            {
                await SetSelfTestMode(progress);

                await Wait(0.5);

                var meass = await Oscilloscope.Driver
                                              .GetMeasurment(
                                                  channel,
                                                  new[] { MeasType.PK2PK, MeasType.FREQUENCY },
                                                  true);

                measOn = meass;

                await SetStandbyMode(progress);

                if (measOn[MeasType.PK2PK] <= 3.5
                    && measOn[MeasType.PK2PK] >= 1.0
                    && measOn[MeasType.FREQUENCY] >= 1.25 * 1000
                    && measOn[MeasType.FREQUENCY] <= 1.35 * 1000)
                {
                    break;
                }

                attempt++;
            }

            ResultCollection.Add(
                measOn[MeasType.PK2PK] <= 3.5
                && measOn[MeasType.PK2PK] >= 1.0
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[A13ResultKey] =
                new[] { GetStringValue(measOn[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(
                $"'НЧ Маркерный Контрольный'. Амплитуда 1300 Гц: {GetStringValue(measOn[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            // The frequency pass band here (1200–1400 Hz) is wider than the retry window
            // (1250–1350 Hz). A reading of 1220 Hz forces all three passes, but if the last pass
            // still reads 1220 Hz it is recorded as Passed.
            ResultCollection.Add(
                measOn[MeasType.FREQUENCY] >= 1.20 * 1000
                && measOn[MeasType.FREQUENCY] <= 1.40 * 1000
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[F13ResultKey] =
                new[]
                {
                    GetStringValue(measOn[MeasType.FREQUENCY]),
                    ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };

            progress(
                $"'НЧ Маркерный Контрольный'. Частота 1300 Гц: {GetStringValue(measOn[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            var f1300FormData = await Oscilloscope.Driver
                                                  .GetWaveFormData();

            PublishWaveData(f1300FormData, MarkerControl1300);



            // 400 Hz section: a 1.25 ms pulse width, 1 ms/div and a 100 ms horizontal position,
            // with a 375–425 Hz retry window.
            await Oscilloscope.Driver
                              .SetTriggerPulseWidth(0.00125);

            await Oscilloscope.Driver
                              .SetHorizontalScale(1.0 / 1000);
            await Oscilloscope.Driver
                              .SetHorizontalPosition(
                                  100 / 1000.0);

            await Wait(1);

            attempt = 0;

            while (attempt < MaxAttemptCount)
            {
                await SetSelfTestMode(progress);

                await Wait(0.5);

                var meass = await Oscilloscope.Driver
                                              .GetMeasurment(
                                                  channel,
                                                  new[] { MeasType.PK2PK, MeasType.FREQUENCY },
                                                  true);

                measOn = meass;

                await SetStandbyMode(progress);

                if (measOn[MeasType.PK2PK] <= 3.5
                    && measOn[MeasType.PK2PK] >= 1.0
                    && measOn[MeasType.FREQUENCY] >= 375
                    && measOn[MeasType.FREQUENCY] <= 425)
                {
                    break;
                }

                attempt++;
            }

            ResultCollection.Add(
                measOn[MeasType.PK2PK] <= 3.5
                && measOn[MeasType.PK2PK] >= 1.0
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[A04ResultKey] =
                new[] { GetStringValue(measOn[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            progress(
                $"'НЧ Маркерный Контрольный'. Амплитуда 400 Гц: {GetStringValue(measOn[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            // As in the 1300 Hz section, the pass band of 350–450 Hz is wider than the 375–425 Hz
            // retry window, so for example 360 Hz on the last pass still passes.
            ResultCollection.Add(
                measOn[MeasType.FREQUENCY] >= 350
                && measOn[MeasType.FREQUENCY] <= 450
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

            ScriptResultsKeyValue[F04ResultKey] =
                new[]
                {
                    GetStringValue(measOn[MeasType.FREQUENCY]),
                    ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };

            progress(
                $"'НЧ Маркерный Контрольный'. Частота 400 Гц: {GetStringValue(measOn[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            var f400FormData = await Oscilloscope.Driver
                                                 .GetWaveFormData();

            PublishWaveData(f400FormData, MarkerControl400);



            // GetMinResult is called twice: once for the overall verdict shown under ResultKey and
            // once for the value returned to the caller.
            ScriptResultsKeyValue[ResultKey] =
                new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            return GetMinResult();
        }
    }
}

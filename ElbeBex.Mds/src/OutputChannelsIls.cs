/*
 * Grades two ARINC-429 output channels from statistics on word 173 collected over a fixed window,
 * and picks which channel to store in Param.RruOutputChannel. ScriptBody resets the statistics and
 * waits AccumulatePeriod. It then reads word counts, arrival-interval extremes and per-channel
 * totals and errors, and writes values and grades under the OutChResultKey names seeded by
 * MakeDefautlScriptResult. Channel 1 is graded first and sets the result. Channel 2's grade is
 * then combined with it, which can change both the result and the selected channel. WriteChanges
 * copies the selected channel into OutputParameters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Комнтроллер для включения выходных каналов
    /// </summary>
    public class OutputChannelsIls : ScriptBase
    {
        #region Константы

        /// <summary>
        /// Общий результата выходных каналов
        /// </summary>
        private const string ResultKey = "out_r";
        /// <summary>
        /// Период накопления статистики
        /// </summary>
        private const int AccumulatePeriod = 10000;
        /// <summary>
        /// Максимально допустимое значение интервала поступления слов
        /// </summary>
        private const double MaxNormInterval = 66.6;
        /// <summary>
        /// Минимально допустимое значение интервала поступления слов
        /// </summary>
        private const double MinNormInterval = 33.3;
        /// <summary>
        /// Максимально допустимое значение интервала поступления слов при ухудшении
        /// </summary>
        private const double MaxDegrInterval = 83.3;
        /// <summary>
        /// Минимально допустимое значение интервала поступления слов при ухудшении
        /// </summary>
        private const double MinDegrInterval = 16.6;

        #endregion

        /// <summary>
        /// sequenceNumber defaults to int.MinValue and dependencies default to null; both are
        /// passed on to ScriptBase unchanged.
        /// </summary>
        public OutputChannelsIls(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber = int.MinValue,
            System.Collections.Generic.IEnumerable<IScript> myDependencies = null)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "ARINC-429. Выходы";
            Description = "Проверка выходных каналов последовательного интерфейса ARINC-429";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(12));
        }

        public override void WriteChanges(OutputParameters value)
        {
            // Copies the channel chosen by the last ScriptBody run. If channel 1 failed,
            // ScriptBody may not have assigned Param.RruOutputChannel, and then it still holds its
            // earlier value.
            value.RruOutputChannel = Param.RruOutputChannel;
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            // Adds one key per OutChResultKey member, each with two Dash slots. ScriptBody later
            // replaces some of them with single-element arrays.
            foreach (var justKey in Enum.GetValues(typeof(OutChResultKey)).Cast<OutChResultKey>())
            {
                ScriptResultsKeyValue.Add(OutChResultKeyHelper.GetStingName(justKey), new[] { Dash, Dash });
            }
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            var intervalStat = await Ascd.Driver.ArincWordIntervalStatisticsIls();

            // Resetting here makes the counts read afterwards cover only the waiting window.
            progress.Invoke("Сброс статистики");
            await Ascd.Driver.ResetStatistics();

            progress.Invoke($"Накопление статистики, {10} сек.");
            // AccumulatePeriod (10000 ms) is both the wait and the time base for the expected word
            // counts below.
            await Task.Delay(TimeSpan.FromMilliseconds(AccumulatePeriod));

            // The transfer counts, interval statistics and channel totals are all read after the
            // window, so they describe the same period.
            var transStat = await Ascd.Driver.ArincTransferStatistic();
            intervalStat = await Ascd.Driver.ArincWordIntervalStatisticsIls();

            var channels = await Ascd.Driver.ArincTechStatsChannels();

            #region Логгирование

            // A PercentError of 255 is shown as "???" instead of a number.
            progress.Invoke($"Выход 1. Слово 173. Принято (шт.): {transStat.Loc.Channel1.Word173.NumberInput}");
            progress.Invoke($"Выход 1. Слово 173. Интервал поступления, мин/макс (мс): " +
                            $"{intervalStat.Channel1.Word173.MinValue}/{intervalStat.Channel1.Word173.MaxValue}");
            progress.Invoke($"Выход 1. Итого принятых слов (шт.): {channels.Channel1.Received}");
            progress.Invoke($"Выход 1. Итого ошибок. Количество/процент (шт./%): " +
                            $"{channels.Channel1.Errors}/{(channels.Channel1.PercentError == 255 ? "???" : channels.Channel1.PercentError.ToString())}");

            // The expected count is the window divided by the allowed interval, in floating point.
            // Normal is 10000/66.6 ≈ 150.15 to 10000/33.3 ≈ 300.3, so 151–300 words. Degradation
            // is ≈120.05 to ≈602.4, so 121–602 words.
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Qt)] = new[]
            {
                transStat.Loc.Channel1.Word173.NumberInput.ToString(),
                transStat.Loc.Channel1.Word173.NumberInput >= AccumulatePeriod / MaxNormInterval && transStat.Loc.Channel1.Word173.NumberInput <= AccumulatePeriod / MinNormInterval
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : transStat.Loc.Channel1.Word173.NumberInput >= AccumulatePeriod / MaxDegrInterval && transStat.Loc.Channel1.Word173.NumberInput <= AccumulatePeriod / MinDegrInterval
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1Min)] = new[]
            {
                intervalStat.Channel1.Word173.MinValue.ToString()
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1Max)] = new[]
            {
                intervalStat.Channel1.Word173.MaxValue.ToString()
            };
            // Both extremes must hold: the minimum interval at or above the lower bound and the
            // maximum at or below the upper bound. With min 30 and max 60 the minimum misses 33.3
            // but meets 16.6, giving Degradation.
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1R)] = new[]
            {
                intervalStat.Channel1.Word173.MinValue >= MinNormInterval &&
                intervalStat.Channel1.Word173.MaxValue <= MaxNormInterval
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : intervalStat.Channel1.Word173.MinValue >= MinDegrInterval &&
                      intervalStat.Channel1.Word173.MaxValue <= MaxDegrInterval
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Err)] = new[]
            {
                channels.Channel1.Errors.ToString()
            };
            // 0% is Passed, up to 25% is Degradation, and anything higher is Failed, including
            // 255, which is displayed as "???".
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1ErrP)] = new[]
            {
                channels.Channel1.PercentError == 255 ? "???"
                    : channels.Channel1.PercentError.ToString(),
                channels.Channel1.PercentError == 0
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : channels.Channel1.PercentError <= 25 ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                    : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Total)] = new[]
            {
                channels.Channel1.Received.ToString()
            };

            #endregion

            ScriptResult result;
            // The overall channel grade needs all five conditions in the same band. For example,
            // 200 words with intervals of 40/60 ms and 0% errors is Passed, while the same figures
            // with 5% errors fall to Degradation.
            if (transStat.Loc.Channel1.Word173.NumberInput >= AccumulatePeriod / MaxNormInterval &&
                transStat.Loc.Channel1.Word173.NumberInput <= AccumulatePeriod / MinNormInterval &&
                intervalStat.Channel1.Word173.MinValue >= MinNormInterval &&
                intervalStat.Channel1.Word173.MaxValue <= MaxNormInterval &&
                channels.Channel1.PercentError == 0)
            {
                progress.Invoke("Выход 1. Исправен");
                result = ScriptResult.Passed;
                // A Passed or Degraded channel 1 is selected as the working channel for now.
                // Channel 2's branch may override it.
                Param.RruOutputChannel = RruOutputChannel.Channel1;
            }
            else if (transStat.Loc.Channel1.Word173.NumberInput >= AccumulatePeriod / MaxDegrInterval &&
                     transStat.Loc.Channel1.Word173.NumberInput <= AccumulatePeriod / MinDegrInterval &&
                     intervalStat.Channel1.Word173.MinValue >= MinDegrInterval &&
                     intervalStat.Channel1.Word173.MaxValue <= MaxDegrInterval &&
                     channels.Channel1.PercentError <= 25)
            {
                progress.Invoke("Выход 1. Ухудшение");
                result = ScriptResult.Degradation;
                Param.RruOutputChannel = RruOutputChannel.Channel1;
            }
            else
            {
                // A failed channel 1 assigns no channel here.
                progress.Invoke("Выход 1. Неисправен");
                result = ScriptResult.Failed;
            }

            #region Логгирование

            // Channel 2 is logged and graded exactly like channel 1, using the same thresholds.
            progress.Invoke($"Выход 2. Слово 173. Принято (шт.): {transStat.Loc.Channel2.Word173.NumberInput}");
            progress.Invoke($"Выход 2. Слово 173. Интервал поступления, мин/макс (мс): " +
                            $"{intervalStat.Channel2.Word173.MinValue}/{intervalStat.Channel2.Word173.MaxValue}");
            progress.Invoke($"Выход 2. Итого принятых слов (шт.): {channels.Channel2.Received}");
            progress.Invoke($"Выход 2. Итого ошибок. Количество/процент (шт./%): " +
                            $"{channels.Channel2.Errors}/{(channels.Channel2.PercentError == 255 ? "???" : channels.Channel2.PercentError.ToString())}");

            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Qt)] = new[]
            {
                transStat.Loc.Channel2.Word173.NumberInput.ToString(),
                transStat.Loc.Channel2.Word173.NumberInput >= AccumulatePeriod / MaxNormInterval && transStat.Loc.Channel2.Word173.NumberInput <= AccumulatePeriod / MinNormInterval
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : transStat.Loc.Channel2.Word173.NumberInput >= AccumulatePeriod / MaxDegrInterval && transStat.Loc.Channel2.Word173.NumberInput <= AccumulatePeriod / MinDegrInterval
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2Min)] = new[]
            {
                intervalStat.Channel2.Word173.MinValue.ToString()
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2Max)] = new[]
            {
                intervalStat.Channel2.Word173.MaxValue.ToString()
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2R)] = new[]
            {
                intervalStat.Channel2.Word173.MinValue >= MinNormInterval &&
                intervalStat.Channel2.Word173.MaxValue <= MaxNormInterval
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : intervalStat.Channel2.Word173.MinValue >= MinDegrInterval &&
                      intervalStat.Channel2.Word173.MaxValue <= MaxDegrInterval
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Err)] = new[]
            {
                channels.Channel2.Errors.ToString()
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2ErrP)] = new[]
            {
                channels.Channel2.PercentError == 255 ? "???"
                    : channels.Channel2.PercentError.ToString(),
                channels.Channel2.PercentError == 0
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                    : channels.Channel2.PercentError <= 25 ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)
                    : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            };
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Total)] = new[]
            {
                channels.Channel2.Received.ToString()
            };

            #endregion

            // Combines channel 2's grade with channel 1's. The overall result is Passed only when
            // both channels pass, and Failed only when both fail.
            if (transStat.Loc.Channel2.Word173.NumberInput >= AccumulatePeriod / MaxNormInterval &&
                transStat.Loc.Channel2.Word173.NumberInput <= AccumulatePeriod / MinNormInterval &&
                intervalStat.Channel2.Word173.MinValue >= MinNormInterval &&
                intervalStat.Channel2.Word173.MaxValue <= MaxNormInterval &&
                channels.Channel2.PercentError == 0)
            {
                progress.Invoke("Выход 2. Исправен");
                // With a healthy channel 2, a Passed channel 1 stays Passed, while a degraded or
                // failed channel 1 gives Degradation.
                result = result == ScriptResult.Degradation
                    ? ScriptResult.Degradation
                    : result == ScriptResult.Failed
                        ? ScriptResult.Degradation
                        : ScriptResult.Passed;
                // Degradation here means channel 1 was not healthy, so the healthy channel 2 is
                // selected instead. Otherwise both are healthy and channel 1 stays.
                Param.RruOutputChannel = result == ScriptResult.Degradation
                    ? RruOutputChannel.Channel2
                    : RruOutputChannel.Channel1;
            }
            else if (transStat.Loc.Channel2.Word173.NumberInput >= AccumulatePeriod / MaxDegrInterval &&
                     transStat.Loc.Channel2.Word173.NumberInput <= AccumulatePeriod / MinDegrInterval &&
                     intervalStat.Channel2.Word173.MinValue >= MinDegrInterval &&
                     intervalStat.Channel2.Word173.MaxValue <= MaxDegrInterval &&
                     channels.Channel2.PercentError <= 25)
            {
                progress.Invoke("Выход 2. Ухудшение");
                // Uses channel 1's grade before it is overwritten below, so this must come first.
                // Channel 1 is kept if it passed or degraded, and the degraded channel 2 is chosen
                // only when channel 1 failed.
                Param.RruOutputChannel = result == ScriptResult.Passed
                    ? RruOutputChannel.Channel1
                    : result == ScriptResult.Degradation
                        ? RruOutputChannel.Channel1
                        : RruOutputChannel.Channel2;
                // Any combination with a degraded channel 2 is Degradation, even when channel 1
                // passed.
                result = ScriptResult.Degradation;
            }
            else
            {
                progress.Invoke("Выход 2. Неисправен");
                // A failed channel 2 leaves the selection untouched. The result is Failed only if
                // channel 1 also failed, and otherwise Degradation.
                result = result == ScriptResult.Failed
                    ? ScriptResult.Failed
                    : ScriptResult.Degradation;
            }

            // Replaces the Dash placeholder with the display name of the combined result.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) };

            return result;
        }
    }
}

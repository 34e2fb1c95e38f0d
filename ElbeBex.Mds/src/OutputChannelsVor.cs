/*
 * Test script that checks two output channels by counting and timing the words they deliver over a
 * fixed window. ScriptBody resets the driver statistics, waits AccumulatePeriod, then reads
 * transfer counts, word-interval min/max and error statistics per channel. Each channel is judged
 * by three checks (word count, interval range, error percent). Its values and sub-verdicts
 * overwrite the dash placeholders that MakeDefautlScriptResult put into ScriptResultsKeyValue, and
 * progress lines are reported. The two channel verdicts are merged into one result and into
 * Param.RruOutputChannel, which WriteChanges later copies into the output parameters.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;
using ElbeBex.UrbNet;

namespace ElbeBex.Mds
{
    public class OutputChannelsVor : ScriptBase       
    {
        /// <summary>
        /// Key of the overall verdict entry in ScriptResultsKeyValue.
        /// </summary>
        private const string ResultKey = "out_r";
        /// <summary>
        /// Milliseconds of statistics accumulation; 10_000 / 1000 gives the 10 seconds shown in the
        /// progress text.
        /// </summary>
        private const int AccumulatePeriod = 10_000;

        /// <summary>
        /// Word interval bounds in milliseconds: min &gt;= 50 and max &lt;= 100 passes, min &gt;=
        /// 25 and max &lt;= 125 is degradation, anything else fails; for example min 40 with max
        /// 110 is degradation.
        /// </summary>
        private const int MaxNormInterval = 100;
        private const int MinNormInterval = 50;

        private const int MaxDegrInterval = 125;
        private const int MinDegrInterval = 25;

        /// <summary>
        /// PercentError value printed as ??? instead of a number; verdicts still compare it
        /// numerically, so 255 is above 25 and counts as Failed.
        /// </summary>
        private const int EmptyPercentError = 255;


        public OutputChannelsVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber = int.MinValue, System.Collections.Generic.IEnumerable<IScript> myDependencies = null)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "ARINC-429. Выходы";
            Description = "Проверка выходных каналов последовательного интерфейса ARINC-429";
            // Estimated at 11 seconds, which covers the 10 s AccumulatePeriod wait.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(11)); ;
        }

        public override void WriteChanges(OutputParameters value)
        {
            // Passes on the channel chosen by ScriptBody; when both channels fail, ScriptBody
            // never assigns it, so whatever value Param already held is written.
            value.RruOutputChannel = Param.RruOutputChannel;
        }
        
        protected override void MakeDefautlScriptResult()
        {
            // Seeds the overall entry with one Dash and every OutChResultKey entry with two, so
            // all keys exist before the run; ScriptBody replaces them by index, with one element
            // for pure value entries and two for value plus verdict.
            ScriptResultsKeyValue.Add(ResultKey, new [] { Dash }); 

            foreach (var value in Enum.GetValues(typeof(OutChResultKey)).Cast<OutChResultKey>())
            {
                ScriptResultsKeyValue.Add(OutChResultKeyHelper.GetStingName(value), new []{ Dash, Dash });
            }
            
        }
        
        protected override async Task<ScriptResult> ScriptBody(
            CancellationToken cancel, ProgressCallback progress)
        {
            var intervalStat = await Ascd.Driver.ArincWordIntervalStatisticsVor();
            progress("Сброс статистики");
            // The reset comes before the wait so the counters read afterwards cover only the
            // accumulation window.
            await Ascd.Driver.ResetStatistics();
            progress($"Накопление статистики, {(AccumulatePeriod/1000)} сек.");
            await Task.Delay(TimeSpan.FromMilliseconds(AccumulatePeriod));
            var transStat = await Ascd.Driver.ArincTransferStatistic();
            // Interval statistics are read again after the wait; these are the ones evaluated
            // below.
            intervalStat = await Ascd.Driver.ArincWordIntervalStatisticsVor();
            var textStat = await Ascd.Driver.ArincTechStatsChannels();
       
            progress($"Выход 1. Слово 222. Принято (шт.): {transStat.Vor.Channel1.Word222.NumberInput}");
            progress($"Выход 1. Слово 222. Интервал поступления, мин/макс (мс): {intervalStat.Channel1.Word222.MinValue}/{intervalStat.Channel1.Word222.MaxValue}");
            progress($"Выход 1. Итого принятых слов (шт.): {textStat.Channel1.Received}");
            progress($"Выход 1. Итого ошибок. Количество/процент (шт./%): {textStat.Channel1.Errors}/{(textStat.Channel1.PercentError == EmptyPercentError ? "???" : textStat.Channel1.PercentError.ToString())}");

            // Word count verdict: 100–200 passes, 80–400 degrades, anything else fails; for
            // example 90 words gives Degradation and 450 gives Failed.
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Qt)] = new[]
            {
                 $"{transStat.Vor.Channel1.Word222.NumberInput}",
                transStat.Vor.Channel1.Word222.NumberInput >= 100 && transStat.Vor.Channel1.Word222.NumberInput <= 200 
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) :
                transStat.Vor.Channel1.Word222.NumberInput >= 80 && transStat.Vor.Channel1.Word222.NumberInput <= 400 
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) 
                    : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            }; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1Min)] = new[] {$"{intervalStat.Channel1.Word222.MinValue}"}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1Max)] = new[] {$"{intervalStat.Channel1.Word222.MaxValue}"};
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int1R)] = new[] 
            {
                intervalStat.Channel1.Word222.MinValue >= MinNormInterval && intervalStat.Channel1.Word222.MaxValue <= MaxNormInterval 
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) :
                    intervalStat.Channel1.Word222.MinValue >= MinDegrInterval && intervalStat.Channel1.Word222.MaxValue <= MaxDegrInterval 
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) 
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            }; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Err)] = new []{$"{textStat.Channel1.Errors}"}; 
            // Error percent verdict: 0 passes, up to 25 degrades, above 25 fails; 255 displays as
            // ??? yet still fails.
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1ErrP)] =new[] { textStat.Channel1.PercentError == EmptyPercentError ? "???" : $"{textStat.Channel1.PercentError}",
                textStat.Channel1.PercentError == 0 ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) : 
                    textStat.Channel1.PercentError <= 25 ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out1Total)] =new[] {$"{textStat.Channel1.Received}"};

            ScriptResult result;

            // Channel 1 passes only if all three checks pass, and degrades only if all three fall
            // within the wider bounds; a single check outside the wider bounds fails the channel
            // even when the others pass.
            if (transStat.Vor.Channel1.Word222.NumberInput >= 100 && transStat.Vor.Channel1.Word222.NumberInput <= 200
                && intervalStat.Channel1.Word222.MinValue >= MinNormInterval 
                && intervalStat.Channel1.Word222.MaxValue <= MaxNormInterval 
                && textStat.Channel1.PercentError == 0 )
            {
                progress("Выход 1. Исправен");
                result = ScriptResult.Passed;
                // A passing or degraded channel 1 provisionally selects Channel1, while a failed
                // one leaves Param untouched.
                Param.RruOutputChannel = RruOutputChannel.Channel1;
            }
            else if (transStat.Vor.Channel1.Word222.NumberInput >= 80 && transStat.Vor.Channel1.Word222.NumberInput <= 400 && 
                     intervalStat.Channel1.Word222.MinValue >= MinDegrInterval && 
                     intervalStat.Channel1.Word222.MaxValue <= MaxDegrInterval &&
                     textStat.Channel1.PercentError <= 25)
            {
                progress("Выход 1. Ухудшение");
                result = ScriptResult.Degradation;
                Param.RruOutputChannel = RruOutputChannel.Channel1;
            }
            else
            {
                progress("Выход 1. Неисправен");
                result = ScriptResult.Failed;
            }
            
            progress($"Выход 2. Слово 222. Принято (шт.): {transStat.Vor.Channel2.Word222.NumberInput}");
            progress($"Выход 2. Слово 222. Интервал поступления, мин/макс (мс): {intervalStat.Channel2.Word222.MinValue}/{intervalStat.Channel2.Word222.MaxValue}");
            progress($"Выход 2. Итого принятых слов (шт.): {textStat.Channel2.Received}");
            progress($"Выход 2. Итого ошибок. Количество/процент (шт./%): {textStat.Channel2.Errors}/{(textStat.Channel2.PercentError == EmptyPercentError ? "???" : textStat.Channel2.PercentError.ToString())}");

            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Qt)] = new[]
            {
                $"{transStat.Vor.Channel2.Word222.NumberInput}",
                transStat.Vor.Channel2.Word222.NumberInput >= 100 && transStat.Vor.Channel2.Word222.NumberInput <= 200 
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) :
                    transStat.Vor.Channel2.Word222.NumberInput >= 80 && transStat.Vor.Channel2.Word222.NumberInput <= 400
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) 
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            }; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2Min)]=new []{$"{intervalStat.Channel2.Word222.MinValue}"}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2Max)]=new []{$"{intervalStat.Channel2.Word222.MaxValue}"}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Int2R)] = new[]
            {
                intervalStat.Channel2.Word222.MinValue >= MinNormInterval && intervalStat.Channel2.Word222.MaxValue <= MaxNormInterval 
                    ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) :
                    intervalStat.Channel2.Word222.MinValue >= MinDegrInterval && intervalStat.Channel2.Word222.MaxValue <= MaxDegrInterval 
                        ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) 
                        : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
            }; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Err)]=new[] {$"{textStat.Channel2.Errors}"}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2ErrP)]=new[] { textStat.Channel2.PercentError == EmptyPercentError ? "???" : $"{textStat.Channel2.PercentError}",
                textStat.Channel2.PercentError == 0 ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) : 
                    textStat.Channel2.PercentError <= 25 ? ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) : ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}; 
            ScriptResultsKeyValue[OutChResultKeyHelper.GetStingName(OutChResultKey.Out2Total)] = new[]{$"{textStat.Channel2.Received}"};


            // Channel 2 is judged with the same thresholds and then merged with channel 1's
            // result.
            if (transStat.Vor.Channel2.Word222.NumberInput >= 100 && transStat.Vor.Channel2.Word222.NumberInput <= 200
                                                         && intervalStat.Channel2.Word222.MinValue >= MinNormInterval 
                                                         && intervalStat.Channel2.Word222.MaxValue <= MaxNormInterval 
                                                         && textStat.Channel2.PercentError == 0 )
            {
                progress("Выход 2. Исправен");
                // When channel 2 passes and channel 1 passed, the result is Passed with Both. When
                // channel 1 degraded or failed, the result is Degradation with Channel2, so a
                // degraded channel 1 drops out of the selection.
                result = result == ScriptResult.Degradation || result == ScriptResult.Failed ? ScriptResult.Degradation : ScriptResult.Passed;
                Param.RruOutputChannel = result == ScriptResult.Degradation ? RruOutputChannel.Channel2 : RruOutputChannel.Both;
            }
            else if (transStat.Vor.Channel2.Word222.NumberInput >= 80 && transStat.Vor.Channel2.Word222.NumberInput <= 400 && 
                     intervalStat.Channel2.Word222.MinValue >= MinDegrInterval && 
                     intervalStat.Channel2.Word222.MaxValue <= MaxDegrInterval && 
                     textStat.Channel2.PercentError <= 25)
            {
                progress("Выход 2. Ухудшение");
                // Param is set before result is overwritten because it reads channel 1's outcome:
                // Both when channel 1 was usable, otherwise Channel2; the result then becomes
                // Degradation.
                Param.RruOutputChannel = result == ScriptResult.Passed || result == ScriptResult.Degradation ? RruOutputChannel.Both : RruOutputChannel.Channel2;
                result = ScriptResult.Degradation;
            }
            else
            {
                progress("Выход 2. Неисправен");
                // With channel 2 failed, the overall result is Failed only if channel 1 also
                // failed; otherwise it is Degradation, with Param left at Channel1.
                result = result == ScriptResult.Failed ? ScriptResult.Failed : ScriptResult.Degradation;
            }

            // The merged verdict replaces the single Dash seeded under ResultKey.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) }; 
          

            return result;            
        }

        
    }
}

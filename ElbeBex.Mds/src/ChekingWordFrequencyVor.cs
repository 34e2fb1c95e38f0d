/*
 * Measures how often ARINC-429 words arrive on each output of the device and grades the timing.
 * ScriptBody selects the output kit and builds five words in the shared _words array through
 * CreateWords. It then calls CheckStatistics twice, once for each input and ARINC channel. Each
 * pass sends the words cyclically, resets the device statistics and later reads them. It grades
 * every word's interval with CheckInterval and each output's error counters with CheckTechStat.
 * Every check writes its figures into ScriptResultsKeyValue, which MakeDefautlScriptResult first
 * fills with dashes, and ScriptBody stores the merged verdict under ResultKey.
 */
using System;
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
    /// A test script that the framework runs through ScriptBody; between runs it keeps only _words,
    /// and CreateWords overwrites that array at the start of each run.
    /// </summary>
    public class ChekingWordFrequencyVor : ScriptBase
    {
        /// <summary>
        /// Key for the overall verdict; ScriptBody sets it once per run and MakeDefautlScriptResult
        /// defaults it to a single dash.
        /// </summary>
        private const string ResultKey = "interval_r";
        /// <summary>
        /// These are the words sent cyclically during each CheckStatistics pass. The size 5 matches
        /// the five slots CreateWords fills, and both channel passes reuse the same array.
        /// </summary>
        private readonly IArincWord[] _words = new IArincWord[5];

        public ChekingWordFrequencyVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name         = "ARINC-429. Интервалы поступления слов";
            Description  = "Проверка интервалов поступления слов";
            // The estimate is 0 minutes plus 24 seconds, which is 24 seconds in total.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(24));
        }

        /// <summary>
        /// Builds the words with kit as their source ID. It must run before CheckStatistics, which
        /// hands _words to the cyclic sender.
        /// </summary>
        private void CreateWords(ESourceIDEnum kit)
        {
            // Words 100 and 110 take the BNR status value, and words 034, 024 and 027 take the BCD
            // one.
            var ssmBnr = ESsmBNREnum.NoCalculatedData;
            var ssmBcd = ESsmBCDEnum.PLUS;
            // Word 034 carries the frequency value 108, and it is the only word whose direction is
            // set explicitly, to Receive.
            _words[0] = new ArincWord034(Lib)
            {
                Frequence = 108,
                Word = {SourceID = kit, Direction = EDirectionEnum.Receive, Ssm = ssmBcd}
            };
            // Words 024, 027, 100 and 110 all carry azimuth 0 and differ only in type and status
            // value.
            _words[1] = new ArincWord024(Lib)
            {
                Azimuth   = 0,
                Word = {SourceID = kit, Ssm = ssmBcd}
            };
            _words[2] = new ArincWord027(Lib)
            {
                Azimuth   = 0,
                Word = {SourceID = kit, Ssm = ssmBcd}
            };
            _words[3] = new ArincWord100(Lib)
            {
                Azimuth   = 0,
                Word = {SourceID = kit, Ssm = ssmBnr}
            };
            _words[4] = new ArincWord110(Lib)
            {
                Azimuth   = 0,
                Word = {SourceID = kit, Ssm = ssmBnr}
            };
        }

        /// <summary>
        /// Runs one measurement on the given input and ARINC channel and returns one grade for both
        /// outputs. Each step combines results with Math.Min on their integer values, which keeps
        /// whichever result has the lowest underlying number. A single low result therefore decides
        /// the whole pass.
        /// </summary>
        private async Task<ScriptResult> CheckStatistics(EInputSelectionEnum input, EArincChannelEnum channel,
            ProgressCallback progress)
        {
            // Routes the chosen input on the device before any words are sent.
            await MdsHelper.SetRruInput(Ascd.Driver, input, progress);
            await MdsHelper.StartCyclicSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            // Statistics are reset only after sending has started and one wait has passed. The
            // 10-unit wait that follows therefore measures steady sending rather than the
            // start-up.
            await ResetStatistics(progress);
            await Wait(10, progress);
            // Both statistics sets are read before sending stops, so the counters cover only the
            // measured window.
            var stat = await Ascd.Driver.ArincWordIntervalStatisticsVor();
            var tech = await Ascd.Driver.ArincTechStatsChannels();
            await MdsHelper.StopCyclicSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            progress("Выход 1");
            // For output 1, seven word intervals and the error counters are folded into one grade,
            // starting from word 034.
            var rCh1 = CheckInterval(stat.Channel1.Word034, "034", input, RruOutputChannel.Channel1, progress);
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word024, "024", input, RruOutputChannel.Channel1, progress)); 
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word027, "027", input, RruOutputChannel.Channel1, progress));
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word100, "100", input, RruOutputChannel.Channel1, progress));
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word110, "110", input, RruOutputChannel.Channel1, progress));
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word222, "222", input, RruOutputChannel.Channel1, progress));
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckInterval(stat.Channel1.Word005, "005", input, RruOutputChannel.Channel1, progress));
            rCh1 = (ScriptResult) Math.Min((int) rCh1, (int) CheckTechStat(tech.Channel1, input, RruOutputChannel.Channel1, progress));
            progress("Выход 2");
            // Output 2 repeats the same eight checks on stat.Channel2 and tech.Channel2.
            var rCh2 = CheckInterval(stat.Channel2.Word034, "034", input, RruOutputChannel.Channel2, progress);
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word024, "024", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word027, "027", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word100, "100", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word110, "110", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word222, "222", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckInterval(stat.Channel2.Word005, "005", input, RruOutputChannel.Channel2, progress));
            rCh2 = (ScriptResult) Math.Min((int) rCh2, (int) CheckTechStat(tech.Channel2, input, RruOutputChannel.Channel2, progress));
            // The pass result is the lower of the two outputs' grades.
            return (ScriptResult) Math.Min((int) rCh1, (int) rCh2);
        }

        /// <summary>
        /// Fails at once, without touching the device, if the output kit or source ID parameter is
        /// missing. Otherwise it runs channel 1 and then channel 2 and merges their grades. If
        /// channel 2 passed, the verdict is Passed only when channel 1 also passed. If channel 2
        /// failed, the verdict is Failed only when channel 1 is Failed or Unknown. A mixed pair,
        /// such as Passed on channel 1 with Failed on channel 2, gives Degradation.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            if (!(Param.OutputKit.HasValue) || !(Param.SourceID.HasValue))
                return ScriptResult.Failed;
            // The RRU kit is set once and serves both channel passes.
            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);
            CreateWords(Param.SourceID.Value);
            var resultCh1 = await CheckStatistics(EInputSelectionEnum.InChannel1, EArincChannelEnum.Channel1, progress);
            var rCh = await CheckStatistics(EInputSelectionEnum.InChannel2, EArincChannelEnum.Channel2, progress); 
            // rCh is always Passed, Degradation or Failed. Each check returns only these three
            // values, and Math.Min returns one of its arguments. Any other value would reach the
            // default branch and throw.
            switch (rCh)
            {
                case ScriptResult.Passed:
                    var ok = resultCh1 == ScriptResult.Passed ? ScriptResult.Passed : ScriptResult.Degradation;
                    ScriptResultsKeyValue[ResultKey] = new[] {ok.GetDisplayName()};
                    return ok;
                case ScriptResult.Failed:
                    var failed = resultCh1 == ScriptResult.Failed || resultCh1 == ScriptResult.Unknown ? ScriptResult.Failed : ScriptResult.Degradation;
                    ScriptResultsKeyValue[ResultKey] = new[] { failed.GetDisplayName() };
                    return failed;
                // Degradation on channel 2 decides the verdict whatever channel 1 gave.
                case ScriptResult.Degradation:
                    ScriptResultsKeyValue[ResultKey] = new[]
                        {ScriptResult.Degradation.GetDisplayName()};
                    return ScriptResult.Degradation;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Grades one word's minimum and maximum arrival interval against a pass band and a wider
        /// degradation band. It records the min, the max and the grade under keys from
        /// WordFreqVorResultKeyHelper.GetWordKey.
        /// </summary>
        private ScriptResult CheckInterval(SIntervalStatistics stat, string addrStr, EInputSelectionEnum input, RruOutputChannel output,
            ProgressCallback progress)
        {
            var resultKeys = WordFreqVorResultKeyHelper.GetWordKey(addrStr, input, output);
            // limit1Min and limit1Max are the lowest allowed minimum for Passed and for
            // Degradation. limit2Min and limit2Max are the highest allowed maximum for each. Words
            // 005, 222, 173 and 174 pass within 50..100 and degrade within 25..125. All other
            // words use 167..Max250 and 83..MaxD250.
            var limit1Min = new[] {"005", "222", "173", "174"}.Contains(addrStr, StringComparer.Ordinal) ? 50 : 167;
            var limit1Max = new[] { "005", "222", "173", "174" }.Contains(addrStr, StringComparer.Ordinal) ? 25 : 83;
            var limit2Min = new[] {"005", "222", "173", "174"}.Contains(addrStr, StringComparer.Ordinal) ? 100 : Max250;
            var limit2Max = new[] { "005", "222", "173", "174" }.Contains(addrStr, StringComparer.Ordinal) ? 125 : MaxD250;
            // Example: word 005 with MinValue 60 and MaxValue 110 misses Passed because 110
            // exceeds 100. It still meets 60 >= 25 and 110 <= 125, so it is Degradation. A
            // MinValue of 20 would make it Failed.
            var result = stat.MinValue >= limit1Min && stat.MaxValue <= limit2Min
                ? ScriptResult.Passed
                : (stat.MinValue >= limit1Max && stat.MaxValue <= limit2Max
                    ? ScriptResult.Degradation
                    : ScriptResult.Failed);
            progress($"Мин./макс. интервал следования слова {addrStr} (мс.): {stat.MinValue}/{stat.MaxValue}");
            ScriptResultsKeyValue[resultKeys.Min.GetStringName()] = new[] {stat.MinValue.ToString()};
            ScriptResultsKeyValue[resultKeys.Max.GetStringName()] = new[] {stat.MaxValue.ToString()};
            ScriptResultsKeyValue[resultKeys.Result.GetStringName()] = new[] {result.GetDisplayName()};

            return result;
        }

        /// <summary>
        /// Grades one output's error percentage and records the received count, error count and
        /// percentage under keys from GetTechKey.
        /// </summary>
        private ScriptResult CheckTechStat(SArincTechStats stat, EInputSelectionEnum input, RruOutputChannel output,
            ProgressCallback progress)
        {
            var resultKeys = WordFreqVorResultKeyHelper.GetTechKey(input, output);
            var chName = output == RruOutputChannel.Channel1 ? "Выход 1" : "Выход 2";
            progress($"{chName}. Принято слов: {stat.Received}");
            progress($"{chName}. Количество ошибок: {stat.Errors}");
            progress($"{chName}. Процент ошибок: {stat.PercentError}");
            // PercentError 0 passes and 0xFF maps to Unknown. Any other value up to 25 degrades,
            // and anything above 25 fails: for example, 10 gives Degradation and 30 gives Failed.
            var result = stat.PercentError == 0
                ? ScriptResult.Passed
                : (stat.PercentError == 0xFF
                    ? ScriptResult.Unknown
                    : (stat.PercentError <= 25
                        ? ScriptResult.Degradation
                        : ScriptResult.Failed));
            ScriptResultsKeyValue[resultKeys.Total.GetStringName()] = new[] {stat.Received.ToString()};
            ScriptResultsKeyValue[resultKeys.Error.GetStringName()] = new[] {stat.Errors.ToString()};
            // The percentage entry holds two strings, the value and its grade, with "???" in place
            // of the grade when the grade is Unknown.
            ScriptResultsKeyValue[resultKeys.ErrorPercent.GetStringName()] = new[]
            {
                stat.PercentError.ToString(),
                result == ScriptResult.Unknown ? "???" : result.GetDisplayName()
            };
            // Unknown is recorded as such but returned as Failed, so the caller only ever sees
            // Passed, Degradation or Failed.
            if (result != ScriptResult.Unknown) return result;
            return ScriptResult.Failed;
        }

        /// <summary>
        /// Seeds every WordFreqVorResultKey with two dashes and ResultKey with one dash. Each key
        /// then exists before the checks overwrite it through the indexer.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            foreach (WordFreqVorResultKey v in Enum.GetValues(typeof(WordFreqVorResultKey)))
                ScriptResultsKeyValue.Add(v.GetStringName(), new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
        }

        /// <summary>
        /// Empty override: this script does nothing when Update or WriteChanges is called.
        /// </summary>
        public override void Update(OutputParameters value)
        {
        }

        public override void WriteChanges(OutputParameters value)
        {
        }
    }
}

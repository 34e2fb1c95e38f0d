/*
 * Runs an ARINC-429 loopback check on the RRU. It selects the output kit, then for each of the two
 * inputs sends five words carrying known frequency and azimuth values, reads back what both RRU
 * outputs report, and compares every returned word with the one it sent. CreateWords fills the
 * shared _words array, MdsHelper.SingleSendingWords transmits it, and CheckWordData looks up the
 * sent word in that same array by address, so the array is rebuilt before each round. Each
 * comparison writes a per-word entry into ScriptResultsKeyValue, and ScriptBody merges the two
 * input results into one summary entry under ResultKey.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using CommonKit;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Предназначен для проверки корректности обработки слов ARINC-429
    /// </summary>
    public class ChekingWordCorrectnessVor : ScriptBase
    {
        public ChekingWordCorrectnessVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) 
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "ARINC-429. Проверка корректности обработки слов";
            Description = "Проверка корректности обработки слов";
            // The estimate adds zero minutes and 1 × 6 seconds, six seconds in all.
            EstimatedTime = TimeSpan.FromMinutes(0) + TimeSpan.FromSeconds(1 * 6);
        }

        /// <summary>
        /// Holds the five words last sent, by type in the order 034, 024, 027, 100, 110.
        /// CheckWordData finds entries here by Address, so the five addresses must stay distinct
        /// for each lookup to reach the right word.
        /// </summary>
        private readonly IArincWord[] _words = new IArincWord[5];

        /// <summary>
        /// Replaces all five entries with new word objects, which also discards any parity that
        /// CheckWordData copied in during the previous round. azimuth1 goes to words 024 and 100,
        /// azimuth2 goes to 027 and 110, and freq goes to 034, which also gets the Направо
        /// direction. The first three words use the BCD SSM enum and the last two use the BNR one,
        /// each set to normal operation.
        /// </summary>
        private void CreateWords(ESourceIDEnum kit, int azimuth1, int azimuth2, double freq)
        {
            var source = kit;
            _words[0] = new ArincWord034(Lib){Frequence = freq,
                Word = {SourceID = source, Direction = EDirectionEnum.Направо, Ssm = ESsmBCDEnum.Нормальная_работа}};
            _words[1] = new ArincWord024(Lib) { Azimuth = azimuth1,
                Word = {SourceID = source, Ssm = ESsmBCDEnum.Нормальная_работа}};
            _words[2] = new ArincWord027(Lib) { Azimuth = azimuth2,
                Word = {SourceID = source, Ssm = ESsmBCDEnum.Нормальная_работа}};
            _words[3] = new ArincWord100(Lib) { Azimuth = azimuth1,
                Word = {SourceID = source, Ssm = ESsmBNREnum.Нормальная_работа}};
            _words[4] = new ArincWord110(Lib) { Azimuth = azimuth2,
                Word = {SourceID = source, Ssm = ESsmBNREnum.Нормальная_работа}};

        }

        private const string ResultKey = "content_r";

        /// <summary>
        /// Both nullable parameters are required, and if either is missing the script fails before
        /// any hardware call. The kit is set once. Each input is then selected just before its own
        /// check, so channel 1 traffic is sent while input 1 is active and channel 2 traffic while
        /// input 2 is active.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            if (Param.OutputKit == null || Param.SourceID == null)
            {
                return ScriptResult.Failed;
            }
            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);

            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Вход_1, progress);
            var resultCh1 = await CheckDataOnCannel(EInputSelectionEnum.Вход_1, EArincChannelEnum.Канал_1, Param.SourceID.Value, progress);
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Вход_2, progress);
            var result = await CheckDataOnCannel(EInputSelectionEnum.Вход_2, EArincChannelEnum.Канал_2, Param.SourceID.Value, progress);

            // The input 2 result picks the branch and the input 1 result refines it. Passed on
            // input 2 gives Passed only if input 1 also passed, and Degradation otherwise. Failed
            // on input 2 gives Failed when input 1 is Failed or Unknown, and Degradation
            // otherwise. For example, input 1 Passed with input 2 Failed yields Degradation.
            switch (result)
            {
                case ScriptResult.Passed:
                    var coherentValue = resultCh1 == ScriptResult.Passed
                        ? ScriptResult.Passed
                        : ScriptResult.Degradation;

                    ScriptResultsKeyValue[ResultKey] = new[]
                        {ScriptResultHalper.GetDisplayName(coherentValue)};
                    return coherentValue;
                case ScriptResult.Failed:
                    var incoherentValue = resultCh1 == ScriptResult.Failed || resultCh1 == ScriptResult.Unknown
                        ? ScriptResult.Failed
                        : ScriptResult.Degradation;

                    ScriptResultsKeyValue[ResultKey] = new[]
                        {ScriptResultHalper.GetDisplayName(incoherentValue)};
                    return incoherentValue;
                case ScriptResult.Degradation:
                    ScriptResultsKeyValue[ResultKey] = new[]
                        {ScriptResultHalper.GetDisplayName(ScriptResult.Degradation)};
                    return ScriptResult.Degradation;
                default:
                    // Any other input 2 outcome, such as Unknown, ends the script with an
                    // exception instead of a result.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Проверка обработки данных из таблице 42
        /// </summary>
        /// <param name="progress"></param>
        /// <returns></returns>
        private async Task<ScriptResult> CheckDataOnCannel(EInputSelectionEnum input, EArincChannelEnum channel, ESourceIDEnum kit, ProgressCallback progress)
        {
            // Two rounds are run with different values: first azimuths 111 and 115 with frequency
            // 108, then 175 and 98 with 113. An output that keeps repeating the first round's
            // values therefore fails the second round.
            CreateWords(kit, 111, 115, 108);
            await MdsHelper.SingleSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            var arincWordsVor = await Ascd.Driver.ArincWordsVor();

            progress($"Выход 1");
            // Each word read back is checked and folded in with Math.Min on the enum's numeric
            // value, so the running result ends as the lowest-valued outcome seen. Every check
            // still runs, so each per-word key is written even after a mismatch.
            var result = CheckWordData(new ArincWord034(arincWordsVor.Channel1.Word034.Word), input, RruOutputChannel.Channel1, progress);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord024(arincWordsVor.Channel1.Word024.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord027(arincWordsVor.Channel1.Word027.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord100(arincWordsVor.Channel1.Word100.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord110(arincWordsVor.Channel1.Word110.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            progress($"Выход 2");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord034(arincWordsVor.Channel2.Word034.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord024(arincWordsVor.Channel2.Word024.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord027(arincWordsVor.Channel2.Word027.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord100(arincWordsVor.Channel2.Word100.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord110(arincWordsVor.Channel2.Word110.Word), input, RruOutputChannel.Channel2, progress), (int)result);

            // The second round rebuilds _words before sending, which changes the expected values
            // and drops the parity copied in during the first round.
            CreateWords(kit, 175, 98, 113);
            await MdsHelper.SingleSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            var arincWordsVor2 = await Ascd.Driver.ArincWordsVor();

            progress($"Выход 1");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord034(arincWordsVor2.Channel1.Word034.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord024(arincWordsVor2.Channel1.Word024.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord027(arincWordsVor2.Channel1.Word027.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord100(arincWordsVor2.Channel1.Word100.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord110(arincWordsVor2.Channel1.Word110.Word), input, RruOutputChannel.Channel1, progress), (int)result);
            progress($"Выход 2");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord034(arincWordsVor2.Channel2.Word034.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord024(arincWordsVor2.Channel2.Word024.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord027(arincWordsVor2.Channel2.Word027.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord100(arincWordsVor2.Channel2.Word100.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord110(arincWordsVor2.Channel2.Word110.Word), input, RruOutputChannel.Channel2, progress), (int)result);
            // The result covers 20 comparisons: 5 words × 2 outputs × 2 rounds.
            return result;
        }

        /// <summary>
        /// Compares one word read back from an output with the sent word of the same address and
        /// records Passed or Failed under a key built from the address, input and output. If no
        /// sent word has that address, actual is null and the result is Failed. Before comparing,
        /// the received parity is copied onto the sent word, so both sides of the Data comparison
        /// carry the same parity setting. This changes _words until the next CreateWords.
        /// </summary>
        private ScriptResult CheckWordData(IArincWord word, EInputSelectionEnum input, RruOutputChannel output, ProgressCallback progress)
        {
            var key = WordValidVorResultKeyHelper.GetKey(word.Address, input, output);

            var actual = _words.FirstOrDefault(a => a.Address == word.Address);
            if (actual != null)
            {
                actual.Parity = word.Parity;
            }

            var received = word.GetCustomWord(Lib).Data;
            var result = actual != null && actual.Data == received ? ScriptResult.Passed : ScriptResult.Failed;

            // Replaces the two-dash placeholder from MakeDefautlScriptResult with a single display
            // string. Both rounds write to the same key, so the key ends up holding the second
            // round's outcome for that word, input and output.
            ScriptResultsKeyValue[key.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(result) };

            // On a mismatch the message gains "не", turning "match" into "do not match". On
            // success the empty string leaves a doubled space.
            progress($"Ответные данные слова {AddressToString(word.Address)} {(result == ScriptResult.Passed ? "" : "не")} совпадают с отправленными");

            return result;
        }

        /// <summary>
        /// Puts one dash under the summary key and two dashes under every WordValidVorResultKey
        /// name, so each entry exists with a placeholder until a check overwrites it.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            foreach (WordValidVorResultKey key in Enum.GetValues(typeof(WordValidVorResultKey)).Cast<WordValidVorResultKey>())
            {
                ScriptResultsKeyValue.Add(key.GetStringName(), new[] { Dash, Dash });

            }
        }

        /// <summary>
        /// Both overrides are empty, so this script neither applies nor writes back
        /// OutputParameters.
        /// </summary>
        public override void Update(OutputParameters value)
        {
        }

        public override void WriteChanges(OutputParameters value)
        {
        }
    }
}

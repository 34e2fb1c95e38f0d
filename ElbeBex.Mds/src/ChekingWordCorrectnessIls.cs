/*
 * Checks that ILS ARINC-429 words sent into the device come back with the same data on both
 * outputs, for each of its two ILS inputs in turn. ScriptBody selects the output kit and an input,
 * then calls CheckDataOnCannel. CheckDataOnCannel fills the shared _words array through
 * CreateWords, sends it, reads back the reply and passes each received word to CheckWordData,
 * which compares it with the entry of the same address in _words. Each reply is therefore checked
 * before CreateWords runs again. Per-word outcomes and a merged verdict go into
 * ScriptResultsKeyValue.
 */
using System;
using System.Collections.Generic;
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
    public class ChekingWordCorrectnessIls : ScriptBase
    {
        #region Fileds

        private const string ResultKey = "content_r";
        /// <summary>
        /// Slots are fixed: 0 holds word 033, 1 holds word 017 and 2 holds word 105. CreateWords
        /// replaces all three, and CheckWordData finds them by address and overwrites their parity
        /// and SSM.
        /// </summary>
        private readonly IArincWord[] _words = new IArincWord[3];

        #endregion

        #region Ctor

        public ChekingWordCorrectnessIls(
            IAscdComplexService service,
            iDeviceLibrary lib,
            int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "ARINC-429. Корректность содержимого слов";
            Description = "Проверка корректности содержимого слов";
            EstimatedTime = TimeSpan.FromSeconds(0).Add(TimeSpan.FromSeconds(8));
        }

        #endregion

        #region Methods

        /// <summary>
        /// Each call builds three new word objects stamped with the given source ID. Word 033
        /// carries the frequency, word 017 carries the first angle as azimuth and word 105 carries
        /// the second angle. Words 033 and 017 get SSM 0, while word 105 gets the BNR
        /// normal-operation status.
        /// </summary>
        private void CreateWords(ESourceIDEnum kit, int angle1, int angle2, double freq)
        {
            var src = kit;
            var word033 = new ArincWord033(Lib) { Frequence = freq };
            word033.Word.SourceID = src;
            word033.Word.Ssm = 0;
            _words[0] = word033;
            var word017 = new ArincWord017(Lib) { Azimuth = angle1 };
            word017.Word.SourceID = src;
            word017.Word.Ssm = 0;
            _words[1] = word017;
            var word105 = new ArincWord105(Lib) { Angle = angle2 };
            word105.Word.SourceID = src;
            word105.Word.Ssm = ESsmBNREnum.NormalOperation;
            _words[2] = word105;
        }

        #endregion

        #region Overrides of ScriptBase

        /// <summary>
        /// Without OutputKit or SourceID it fails before touching the device. Otherwise it sets the
        /// kit, then selects input 1 and input 2 in that order, checks each, and merges the two
        /// results.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            if (!Param.OutputKit.HasValue || !Param.SourceID.HasValue)
                return ScriptResult.Failed;

            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Channel1ILS, progress);
            var resultCh1 = await CheckDataOnCannel(EInputSelectionEnum.Channel1ILS, EArincChannelEnum.Channel1, Param.SourceID.Value, progress);
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Channel2ILS, progress);
            var result = await CheckDataOnCannel(EInputSelectionEnum.Channel2ILS, EArincChannelEnum.Channel2, Param.SourceID.Value, progress);
            // Two Passed results give Passed and two Failed results give Failed. A mix of Passed
            // and Failed gives Degradation. When input 2 is Failed, an input 1 result of Unknown
            // also counts as Failed. The merged verdict is stored under ResultKey by display name.
            switch (result)
            {
                case ScriptResult.Passed:
                    var res1 = resultCh1 == ScriptResult.Passed ? ScriptResult.Passed : ScriptResult.Degradation;
                    ScriptResultsKeyValue[ResultKey] = new[] { res1.GetDisplayName() };
                    return res1;
                case ScriptResult.Failed:
                    var res2 = resultCh1 == ScriptResult.Failed || resultCh1 == ScriptResult.Unknown ? ScriptResult.Failed : ScriptResult.Degradation;
                    ScriptResultsKeyValue[ResultKey] = new[] { res2.GetDisplayName() };
                    return res2;
                case ScriptResult.Degradation:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Degradation.GetDisplayName() };
                    return ScriptResult.Degradation;
                // Any other result for input 2, such as Unknown, throws.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Runs two rounds with different values, first 111/115/108.1 and then 175/98/110.7. Each
        /// round sends on the given channel and reads back both outputs, so twelve words are
        /// checked per call. Results are folded with Math.Min over the enum's integer values. Since
        /// CheckWordData returns only Passed or Failed, the fold always yields whichever of those
        /// two has the lower underlying value. The input argument only selects result keys.
        /// </summary>
        private async Task<ScriptResult> CheckDataOnCannel(EInputSelectionEnum input, EArincChannelEnum channel,
            ESourceIDEnum kit, ProgressCallback progress)
        {
            CreateWords(kit, 111, 115, 108.1);
            await MdsHelper.SingleSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            var answer = await Ascd.Driver.ArincWordsIls();
            progress("Выход 1");
            var result = CheckWordData(new ArincWord033(answer.Channel1.Word033.Word), input,
                RruOutputChannel.Channel1, progress);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord017(answer.Channel1.Word017.Word), input,
                RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord105(answer.Channel1.Word105.Word), input,
                RruOutputChannel.Channel1, progress), (int)result);

            progress("Выход 2");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord033(answer.Channel2.Word033.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord017(answer.Channel2.Word017.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord105(answer.Channel2.Word105.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);


            // This overwrites _words only after the first reply has been fully compared against
            // the first set.
            CreateWords(kit, 175, 98, 110.7);
            await MdsHelper.SingleSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            answer = await Ascd.Driver.ArincWordsIls();
            progress("Выход 1");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord033(answer.Channel1.Word033.Word), input,
                RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord017(answer.Channel1.Word017.Word), input,
                RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord105(answer.Channel1.Word105.Word), input,
                RruOutputChannel.Channel1, progress), (int)result);

            progress("Выход 2");
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord033(answer.Channel2.Word033.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckWordData(new ArincWord017(answer.Channel2.Word017.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);
            return (ScriptResult)Math.Min((int) CheckWordData(new ArincWord105(answer.Channel2.Word105.Word), input,
                RruOutputChannel.Channel2, progress), (int)result);
        }

        /// <summary>
        /// The sent word with the same address takes the received parity and SSM, so only the data
        /// decides the outcome; this mutates the shared entry in _words. Passed needs both a
        /// matching address and equal Data, so a received address missing from _words counts as
        /// Failed. The outcome is stored under the key for this address, input and output.
        /// </summary>
        private ScriptResult CheckWordData(IArincWord word, EInputSelectionEnum input, RruOutputChannel output,
            ProgressCallback progress)
        {
            var key = WordValidIlsResultKeyHelper.GetKey(word.Address, input, output);
            var orig = _words.FirstOrDefault(a => a.Address == word.Address);
            if (orig != null)
            {
                orig.Parity = word.Parity;
                orig.Ssm = word.Ssm;
            }
            var data = word.GetCustomWord(Lib).Data;
            var result = orig != null &&  orig.Data == data ? ScriptResult.Passed : ScriptResult.Failed;
       
            ScriptResultsKeyValue[key.GetStringName()] = new[] { result.GetDisplayName() };
            // The negation is inserted into the message only when the result is not Passed.
            progress($"Ответные данные слова {AddressToString(word.Address)} {(result == ScriptResult.Passed ? "" : "не")} совпадают с отправленными");
            return result;
        }

        /// <summary>
        /// Seeds every key with dashes before results exist: one dash for the overall verdict and
        /// two for each WordValidIlsResultKey member. Later writes use the indexer, which replaces
        /// these entries with one-element arrays.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            foreach (WordValidIlsResultKey key in
                Enum.GetValues(typeof(WordValidIlsResultKey)).Cast<WordValidIlsResultKey>())
                ScriptResultsKeyValue.Add(key.GetStringName(), new[] { Dash, Dash });
        }

        public override void Update(OutputParameters value)
        {
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        #endregion
    }
}

/*
 * Measures, for each of the two RRU inputs, the minimum and maximum repeat intervals of ARINC-429
 * words on both outputs, plus each output's reception error percentage, and grades them into one
 * verdict. ScriptBody selects the kit, fills _words through CreateWords, then runs CheckStatistics
 * once per input. CheckStatistics drives the equipment, reads the statistics, and passes each
 * figure to CheckInterval or CheckTechStat. Those two graders store the raw values and per-item
 * verdicts in ScriptResultsKeyValue under keys from WordFreqIlsResultKeyHelper.
 * MakeDefautlScriptResult pre-fills every such key with dashes, so items not reached still show a
 * placeholder.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NLog;
using ElbeBex.Mds.Drivers;
using Net.Services.Mds;
using Net.Services.ASCD;
using ProgressCallback = CommonKit.ProgressCallback;

namespace ElbeBex.Mds
{
    /// <summary>
    /// ARINC. Проверка интервалов следов слов "ИЛС-ГРМ"
    /// </summary>
    public class ChekingWordFrequencyIls : ScriptBase
    {
        #region Поля и свойства

        /// <summary>
        /// Key for the overall verdict: set to a dash by MakeDefautlScriptResult and overwritten by
        /// ScriptBody once both inputs have been checked.
        /// </summary>
        private const string ResultKey = "interval_r";

        /// <summary>
        /// Holds words 033, 017 and 105 in that order. CreateWords must fill it before
        /// CheckStatistics, which hands the same array to both the start and the stop of cyclic
        /// sending.
        /// </summary>
        private readonly IArincWord[] _words = new IArincWord[3];

        #endregion

        /// <inheritdoc />
        /// <summary>
        /// Конструктор скрипта. Обязательно указать в основном конструкторе родителя этот, иначе получим exception при запуске скрипта.
        /// </summary>
        /// <param name="service">Доступ к службам оборудования</param>
        /// <param name="lib"></param>
        /// <param name="sequenceNumber">Порядковый номер скрипта в тесте</param>
        /// <param name="myDependencies">Мои зависимости</param>
        public ChekingWordFrequencyIls(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "ARINC-429. Интервалы поступления слов";
            Description = "Проверка интервалов поступления слов";
            EstimatedTime = TimeSpan.FromSeconds(26);
        }

        #region Методы

        /// <summary>
        /// Создать слова
        /// </summary>
        /// <param name="kit">Значение SourceID.SDI</param>
        private void CreateWords(ESourceIDEnum kit)
        {
            // All three words carry the SourceID chosen for the run, so the device sees one source
            // for the whole set.
            var word033 = new ArincWord033(Lib) { Frequence = 108.00 };
            word033.Word.SourceID = kit;
            word033.Word.Ssm = ESsmBCDEnum.Service;
            _words[0] = word033;

            var word017 = new ArincWord017(Lib) { Azimuth = 0 };
            word017.Word.SourceID = kit;
            word017.Word.Ssm = ESsmBCDEnum.Service;
            _words[1] = word017;

            var word105 = new ArincWord105(Lib) { Angle = 0 };
            word105.Word.SourceID = kit;
            // Word 105 takes its SSM from the BNR enumeration rather than the BCD one used by 033
            // and 017, which is why it is set to Invalid instead of Service.
            word105.Word.Ssm = ESsmBNREnum.Invalid;
            _words[2] = word105;
        }

        /// <summary>
        /// Проверка статистики и формирование результата
        /// </summary>
        private async Task<ScriptResult> CheckStatistics(EInputSelectionEnum input, EArincChannelEnum channel, ProgressCallback progress)
        {
            // Each run follows the same sequence: select the input, start sending, wait 1, reset,
            // wait 10, read both statistics, stop. Because the reset comes after the first wait,
            // only intervals from the following 10-unit window are counted.
            await MdsHelper.SetRruInput(Ascd.Driver, input, progress);
            await MdsHelper.StartCyclicSendingWords(Ascd.Driver, channel, _words, Lib, progress);
            await Wait(1, progress);
            await ResetStatistics(progress);
            await Wait(10, progress);
            var stat = await Ascd.Driver.ArincWordIntervalStatisticsIls();
            var tech = await Ascd.Driver.ArincTechStatsChannels();
            // Sending stops as soon as both statistics have been read; grading afterwards works
            // only on the snapshots already in stat and tech.
            await MdsHelper.StopCyclicSendingWords(Ascd.Driver, channel, _words, Lib, progress);

            progress.Invoke(@"Выход 1");
            // Words 173 and 174 are graded from the statistics too, although they are not among
            // the words placed in _words.
            var result = CheckInterval(stat.Channel1.Word033, "033", input, RruOutputChannel.Channel1, progress);
            // Each step keeps whichever verdict has the smaller underlying ScriptResult value. The
            // member order of ScriptResult therefore decides which verdict dominates when results
            // differ.
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel1.Word017, "017", input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel1.Word105, "105", input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel1.Word173, "173", input, RruOutputChannel.Channel1, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel1.Word174, "174", input, RruOutputChannel.Channel1, progress), (int)result);
            // The error-percentage grade for an output is folded into the same running minimum as
            // that output's word intervals.
            result = (ScriptResult)Math.Min((int)CheckTechStat(tech.Channel1, input, RruOutputChannel.Channel1, progress), (int)result);
            progress.Invoke(@"Выход 2");
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel2.Word033, "033", input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel2.Word017, "017", input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel2.Word105, "105", input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel2.Word173, "173", input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckInterval(stat.Channel2.Word174, "174", input, RruOutputChannel.Channel2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)CheckTechStat(tech.Channel2, input, RruOutputChannel.Channel2, progress), (int)result);
            return result;
        }

        /// <summary>
        /// Выполнить тест    
        /// </summary>
        /// <param name="cancel">Токен отмены</param>
        /// <param name="progress">Обратиться о повышении прогресса выполнения задачи</param>
        /// <returns>Результат выполнения теста</returns>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Both the output kit and the SourceID are required; without either, the script fails
            // before touching the equipment.
            if (!Param.OutputKit.HasValue || !Param.SourceID.HasValue) return ScriptResult.Failed;
            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);
            CreateWords(Param.SourceID.Value);
            // Input A is sent on ARINC channel 1 and input B on channel 2, in sequence. Each call
            // reselects the input, so the two runs do not share a setup.
            var resultCh1 = await CheckStatistics(EInputSelectionEnum.RruA, EArincChannelEnum.Channel1, progress);
            // Combines the two runs, with input B's verdict selecting the case. Every value
            // CheckStatistics can produce (Passed, Degradation or Failed) is handled, so the
            // default branch is reached only by some other value.
            switch(await CheckStatistics(EInputSelectionEnum.RruB, EArincChannelEnum.Channel2, progress))
            {
                case ScriptResult.Passed:
                    ScriptResult successResult;
                    // Passed overall only if both inputs passed. For example, A Failed and B
                    // Passed gives Degradation.
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(successResult = resultCh1 == ScriptResult.Passed ? ScriptResult.Passed : ScriptResult.Degradation) };
                    return successResult;
                case ScriptResult.Failed:
                    ScriptResult failedResult;
                    // Failed overall only if A also failed. For example, A Passed and B Failed
                    // gives Degradation.
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(failedResult = resultCh1 == ScriptResult.Failed || resultCh1 == ScriptResult.Unknown ? ScriptResult.Failed : ScriptResult.Degradation) };
                    return failedResult;
                case ScriptResult.Degradation:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                    return ScriptResult.Degradation;
                default: throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Проверить статистику следов слов
        /// </summary>
        /// <param name="stat">Интервал</param>
        /// <param name="addrStr">Адрес слова</param>
        /// <param name="input">Вход РРУ</param>
        /// <param name="output">Выход РРУ</param>
        /// <param name="progress"></param>
        /// <returns>Результат</returns>
        private ScriptResult CheckInterval(SIntervalStatistics stat, string addrStr, EInputSelectionEnum input, RruOutputChannel output, ProgressCallback progress)
        {
            var key = WordFreqIlsResultKeyHelper.GetWordKey(addrStr, input, output);
            // Words 005, 222, 173 and 174 use tight limits: green 33–67 ms, yellow 16–84 ms. All
            // other words use green 167–550 ms and yellow 83–600 ms.
            var minGreen = new[] { "005", "222", "173", "174" }.Contains(addrStr) ? 33 : 167;
            var minYellow = new[] { "005", "222", "173", "174" }.Contains(addrStr) ? 16 : 83;
            var maxGreen = new[] { "005", "222", "173", "174" }.Contains(addrStr) ? 67 : 550;
            var maxYellow = new[] { "005", "222", "173", "174" }.Contains(addrStr) ? 84 : 600;
            // Both the minimum and the maximum must fall inside a window. Example for word 173
            // with min 40 and max 70: 70 exceeds 67, so it is not green; 40 ≥ 16 and 70 ≤ 84, so
            // it is Degradation.
            var result = stat.MinValue >= minGreen && stat.MaxValue <= maxGreen ? ScriptResult.Passed : (stat.MinValue >= minYellow && stat.MaxValue <= maxYellow ? ScriptResult.Degradation : ScriptResult.Failed);
            progress.Invoke($"Мин./макс. интервал следования слова {addrStr} (мс.): {stat.MinValue}/{stat.MaxValue}"); 
            // Stores the minimum, maximum and verdict under keys specific to the word, input and
            // output, so the two runs never overwrite each other's values.
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.Min)] = new[] { stat.MinValue.ToString() };
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.Max)] = new[] { stat.MaxValue.ToString() };
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.Result)] = new[] { ScriptResultHalper.GetDisplayName(result) };
            return result;
        }

        /// <summary>
        /// Проверить технологическую статистику
        /// </summary>
        private ScriptResult CheckTechStat(SArincTechStats stat, EInputSelectionEnum input, RruOutputChannel output, ProgressCallback progress)
        {
            var key = WordFreqIlsResultKeyHelper.GetTechKey(input, output);
            var strOut = output == RruOutputChannel.Channel1 ? @"Выход 1" : @"Выход 2";
            progress.Invoke($"{strOut}. Принято слов: {stat.Received}");
            progress.Invoke($"{strOut}. Количество ошибок: {stat.Errors}");
            progress.Invoke($"{strOut}. Процент ошибок: {stat.PercentError}");
            // The checks run in order: 0 % gives Passed, 255 gives Unknown, up to 25 gives
            // Degradation, and anything else gives Failed. For example, 10 gives Degradation and
            // 30 gives Failed.
            var result = stat.PercentError == 0 ? ScriptResult.Passed : stat.PercentError == 255 ? ScriptResult.Unknown : stat.PercentError <= 25 ? ScriptResult.Degradation : ScriptResult.Failed;
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.Total)] = new[] { stat.Received.ToString() };
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.Error)] = new[] { stat.Errors.ToString() };
            // For an Unknown grade, the stored verdict text is "???" while the raw percentage is
            // still recorded.
            ScriptResultsKeyValue[WordFreqIlsResultKeyHelper.GetStringName(key.ErrorPercent)] = new[] { stat.PercentError.ToString(), result == ScriptResult.Unknown ? "???" : ScriptResultHalper.GetDisplayName(result) };
            // Unknown is reported to the caller as Failed, so CheckStatistics never returns
            // Unknown.
            return result != ScriptResult.Unknown ? result : ScriptResult.Failed;
        }

        /// <summary>
        /// Сформировать результат по умолчанию
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            // Each result key gets two dashes, one per stored field, until CheckInterval or
            // CheckTechStat replaces them with measured values.
            foreach (var key in Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>())
                ScriptResultsKeyValue.Add(WordFreqIlsResultKeyHelper.GetStringName(key), new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
        }

        #endregion

        /// <summary>
        /// Обновить значение после импорта параметров
        /// </summary>
        /// <param name="value">Параметры</param>
        public override void Update(OutputParameters value)
        {
        }

        /// <summary>
        /// Записать изменения после изменения параметров в окне
        /// </summary>
        /// <param name="value">Параметры</param>
        public override void WriteChanges(OutputParameters value)
        {
        }
    }
}

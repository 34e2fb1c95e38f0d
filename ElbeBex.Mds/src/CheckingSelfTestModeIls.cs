/*
 * Runs the ILS receiver's built-in self-test twice: first for the course channel, then for the
 * glissade channel. Each run is graded by how long the receiver reports each SSM value. ScriptBody
 * needs a chosen output channel, switches to standby and writes the output selector. It then calls
 * CheckSelfTestControl with the word 173 getters and the L keys, and again with the word 174
 * getters and the G keys. Each call waits for its word, enters self-test mode, times each SSM
 * stretch for about 30 seconds, returns to standby and writes stage verdicts into
 * ScriptResultsKeyValue. Both call results go into ResultCollection, and GetMinResult gives the
 * final result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
	/// <summary>
	/// Прохождение процедуры встроенного контроля 
	/// </summary>
    public class CheckingSelfTestModeIls : 
        AnalogControlScriptBase
    {
        public CheckingSelfTestModeIls(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Контроль'. Прохождение процедуры встроенного контроля";
            Description = "Проверка прохождения этапов процедуры встроенного контроля";
            // One minute plus 35 seconds, 95 seconds in all.
            EstimatedTime =
                TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(35));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Создает результаты по умолчанию.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            // These are placeholders until a check writes its verdicts: the overall key gets one
            // dash and each stage key two. If CheckSelfTestControl returns early because its word
            // never updated, it leaves its stage entries as they are here.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(Self1LKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self2LKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self3LKey, new[] { Dash, Dash });

            // The G keys are filled by the glissade check; the L keys above are filled by the
            // course check.
            ScriptResultsKeyValue.Add(Self1GKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self2GKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self3GKey, new[] { Dash, Dash });
        }

        /// <summary>
        /// Проверка комплекса
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The getters below read Param.RruOutputChannel.Value, so without a chosen channel the
            // script stops with Error before any mode change.
            if (!Param.RruOutputChannel.HasValue)
            {
                progress.Invoke(
                    $"Для проверки необходим хотя бы один рабочий канал БРП",
                    null);
                return ScriptResult.Error;
            }

            // Перевод в режим 'Дежурство'
            await SetStandbyMode(progress, CurrDevTypeEnum.Undefined);

            #region ASCD Pk Selectors

            // Reads the current selector and changes only PcBan. It reports the new value, then
            // writes the whole instance back through copyFrom, so the other selector fields keep
            // the values just read.
            BIlsOutputSelector selector = await Ascd.Driver.GetIlsOutputSelector();
            selector.PcBan = EPkBanEnum.PKmodeDVTMG1;

            progress.Invoke(
                $"{selector.PcBanItemProxyType().Title}: {InstanceAdapter.GetBitfieldStringValue(selector.PcBanGetInstance())}",
                null);

            await Ascd.Driver.SetIlsOutputSelector(desc => desc.GetInstance().copyFrom(selector.GetInstance()));

            #endregion

            #region FuncDelegats

            const int waitingTimeout = 1000;

            // waitingTimeout is in milliseconds, and the division passes seconds: 1000 / 1000.0 =
            // 1.0 second.
            await Wait(waitingTimeout / 1000.0, progress);

            // Each getter reads channel 1 only when the output is Channel1; any other value, Both
            // included, reads channel 2. The Inst getters return the same SSM field as an
            // IntegerInstance, used only for the text of the progress messages.
            Func<SArincChannelsILS, ESsmBNREnum> ssm173Getter = a => Param.RruOutputChannel.Value != RruOutputChannel.Channel1
                ? a.Channel2.Word173.Word.Ssm
                : a.Channel1.Word173.Word.Ssm;
            Func<SArincChannelsILS, ESsmBNREnum> ssm174Getter = a => Param.RruOutputChannel.Value != RruOutputChannel.Channel1
                ? a.Channel2.Word174.Word.Ssm
                : a.Channel1.Word174.Word.Ssm;

            Func<SArincChannelsILS, IntegerInstance> ssm173InstGetter = a => Param.RruOutputChannel.Value != RruOutputChannel.Channel1
                ? (IntegerInstance)a.Channel2.Word173.Word.SsmGetInstance()
                : (IntegerInstance)a.Channel1.Word173.Word.SsmGetInstance();
            Func<SArincChannelsILS, IntegerInstance> ssm174InstGetter = a => Param.RruOutputChannel.Value != RruOutputChannel.Channel1
                ? (IntegerInstance)a.Channel2.Word174.Word.SsmGetInstance()
                : (IntegerInstance)a.Channel1.Word174.Word.SsmGetInstance();

            #endregion

            #region Курс контроль

            progress.Invoke(
                $"Курс. Прохождение самогиагностики.",
                null);
            // Course check: waits for word 173, runs self-test for the undefinedCourse beacon and
            // writes the self_1L, self_2L and self_3L entries.
            var locResult = await CheckSelfTestControl(
                a => a.Word173.Exist,
                ssm173Getter,
                ssm173InstGetter,
                CurrDevTypeEnum.undefinedCourse,
                progress,
                Self1LKey, Self2LKey, Self3LKey);

            // Emptied before the two results are added below, so the collection ends up holding
            // just the course and glissade results.
            ResultCollection.Clear();
            #endregion

            #region Глиссада контроль

            progress.Invoke(
                $"Глиссада. Прохождение самогиагностики.",
                null);
            var glsResult = await CheckSelfTestControl(
                a => a.Word174.Exist,
                ssm174Getter,
                ssm174InstGetter,
                CurrDevTypeEnum.undefinedGlissade,
                progress,
                Self1GKey, Self2GKey, Self3GKey);
            // The course result is added only after the glissade check has run, so an Error from
            // the course check does not keep the glissade check from running.
            ResultCollection.Add(locResult);
            ResultCollection.Add(glsResult);
            #endregion

            return GetMinResult();
        }


        /// <summary>
        /// Checks one beacon. Returns Error without touching any result entry if the word does not
        /// update. Otherwise it times each SSM value over a 30-second self-test, returns to standby
        /// and maps the summed times to verdicts for ResultKey and the three given stage keys.
        /// ResultKey is shared by both calls, so the glissade call's verdict replaces the course
        /// call's.
        /// </summary>
        private async Task<ScriptResult> CheckSelfTestControl(
            Func<SArincWordIntervalStatisticsILS, long> existGetter,
            Func<SArincChannelsILS, ESsmBNREnum> ssmGetter,
            Func<SArincChannelsILS, IntegerInstance> ssmInstGetter,
            CurrDevTypeEnum beacon,
            ProgressCallback progress,
            string self1Key, string self2Key, string self3Key)
        {
            #region Таймаут по слову 173 или 174

            // existGetter picks the Exist field of word 173 or 174 from the interval statistics. A
            // false result ends the check before self-test mode is entered.
            bool isWordUpdated = await IsWordUpdatedIls(existGetter, progress);
            if (!isWordUpdated)
            {
                return ScriptResult.Error;
            }
            #endregion

            // Self-test mode is set before the first sample below, because that sample's SSM opens
            // the first timed stretch.
            await SetSelfTestMode(progress, beacon);

            #region Check in loop

            const int durationSec = 30;

            // dateStart bounds the whole loop, while date marks the start of the stretch currently
            // being timed.
            DateTime dateStart = DateTime.Now;
            DateTime date = DateTime.Now;

            var arincWords = await Ascd.Driver.ArincWordsIls();
            ESsmBNREnum lastSsm = ssmGetter(arincWords);
            IntegerInstance lastSsmInst = ssmInstGetter(arincWords);

            // Each list holds the durations of consecutive stretches in which the SSM had that
            // value, and the last element of lastSsm's list is the open stretch. Only the starting
            // value gets an element now, close to zero; the first change or the close after the
            // loop overwrites it. Example: 12 s of FunctionalTestCondition followed by 18 s of
            // NormalOperation gives [12] and [18].
            var state = new Dictionary<ESsmBNREnum, List<double>>
            {
                {
                    ESsmBNREnum.NormalOperation,
                    lastSsm == ESsmBNREnum.NormalOperation 
                        ? new List<double>() {(DateTime.Now - date).TotalSeconds}
                        : new List<double>()
                },
                {
                    ESsmBNREnum.MalfunctionWarning,
                    lastSsm == ESsmBNREnum.MalfunctionWarning 
                        ? new List<double>() {(DateTime.Now - date).TotalSeconds}
                        : new List<double>()
                },
                {
                    ESsmBNREnum.FunctionalTestCondition,

                    lastSsm == ESsmBNREnum.FunctionalTestCondition 
                        ? new List<double>() {(DateTime.Now - date).TotalSeconds}
                        : new List<double>()
                },
                {
                    ESsmBNREnum.Invalid,
                    lastSsm == ESsmBNREnum.Invalid
                        ? new List<double>() {(DateTime.Now - date).TotalSeconds}
                        : new List<double>()
                }
            };

            // The loop tests the Seconds component of the elapsed time, so it ends once about 30
            // seconds have passed. Each pass costs one driver read plus a 30 ms delay.
            while ((DateTime.Now - dateStart).Seconds < durationSec)
            {
                arincWords = await Ascd.Driver.ArincWordsIls();
                ESsmBNREnum currentSsm = ssmGetter(arincWords);

                // On a change, this closes the old value's stretch by overwriting its last element
                // with the time since date. It reports that value with its duration to two places,
                // then resets date for the new stretch.
                if (lastSsm != currentSsm)
                {
                    state[lastSsm][state[lastSsm].Count - 1] = (DateTime.Now - date).TotalSeconds;
                    date = DateTime.Now;
                    progress.Invoke(
                        $"МЗС: {lastSsmInst.GetBitfieldStringValue()} ({ScriptBase.GetStringValue(state[lastSsm][state[lastSsm].Count - 1], 2)} сек.)",
                        null);

                    // lastSsmInst is refreshed only here, so every report names the value whose
                    // stretch just ended.
                    lastSsm = currentSsm;
                    lastSsmInst = ssmInstGetter(arincWords);

                    // The 0 is a placeholder that the next change, or the close after the loop,
                    // replaces.
                    state[currentSsm].Add(0);
                }

                await Task.Delay(30);
            }

            // Closes the stretch still open when time ran out, so the final value's time is
            // counted too.
            state[lastSsm][state[lastSsm].Count - 1] = (DateTime.Now - date).TotalSeconds;

            progress.Invoke(
                $"МЗС: {lastSsmInst.GetBitfieldStringValue()} ({ScriptBase.GetStringValue(state[lastSsm][state[lastSsm].Count - 1], 2)} сек.)",
                null);
            #endregion

            // Перевод в режим 'Дежурство'
            await SetStandbyMode(progress, beacon);


            // Each flag is true when that value was held for at least Threshold (9 seconds) in
            // total over the run. Invalid time is collected but never judged. Example: 20 s of
            // FunctionalTestCondition and 10 s of NormalOperation make summ1 and summ3 true and
            // summ2 false.
            bool summ1 = state[ESsmBNREnum.NormalOperation].Sum() >= Threshold;
            bool summ2 = state[ESsmBNREnum.MalfunctionWarning].Sum() >= Threshold;
            bool summ3 = state[ESsmBNREnum.FunctionalTestCondition].Sum() >= Threshold;

            // Only NormalOperation reached the threshold: stage 1 fails, stages 2 and 3 are
            // unknown, and the result is Failed.
            if (summ1 && !summ2 && !summ3)
            {
                ScriptResultsKeyValue[ResultKey] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
                };

                ScriptResultsKeyValue[self1Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                };
                ScriptResultsKeyValue[self2Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown),
                };
                ScriptResultsKeyValue[self3Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown),
                };

                progress.Invoke(
                    $"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}",
                    null);

                return ScriptResult.Failed;
            }

            // NormalOperation and MalfunctionWarning reached it: stage 1 passes, stage 2 fails and
            // stage 3 is unknown.
            if ((summ1 && summ2 && !summ3))
            {
                ScriptResultsKeyValue[ResultKey] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
                };

                ScriptResultsKeyValue[self1Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };

                ScriptResultsKeyValue[self2Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
                };
                ScriptResultsKeyValue[self3Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)
                };

                progress.Invoke(
                    $"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}",
                    null);
                return ScriptResult.Failed;
            }

            // NormalOperation and FunctionalTestCondition reached it: stages 1 and 2 pass and
            // stage 3 fails. The 20 s / 10 s example lands here.
            if ((summ1 && !summ2 && summ3))
            {
                ScriptResultsKeyValue[ResultKey] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
                };

                ScriptResultsKeyValue[self1Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };

                ScriptResultsKeyValue[self2Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };
                ScriptResultsKeyValue[self3Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Failed)
                };

                progress.Invoke(
                    $"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}",
                    null);
                return ScriptResult.Failed;
            }

            // Only FunctionalTestCondition reached it, so NormalOperation stayed under 9 s. Every
            // stage passes, and this is the only branch that returns Passed.
            if (!summ1 && !summ2 && summ3)
            {
                ScriptResultsKeyValue[ResultKey] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };

                ScriptResultsKeyValue[self1Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };
                ScriptResultsKeyValue[self2Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };
                ScriptResultsKeyValue[self3Key] = new[]
                {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed),
                    ScriptResultHalper.GetDisplayName(ScriptResult.Passed)
                };

                progress.Invoke(
                    $"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                progress.Invoke(
                    $"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}",
                    null);
                return ScriptResult.Passed;
            }

            // Any other mix sets every entry to Error. Examples are no value reaching 9 s, all
            // three reaching it, or MalfunctionWarning reaching it without NormalOperation.
            ScriptResultsKeyValue[ResultKey] = new[]
            {
                ScriptResultHalper.GetDisplayName(ScriptResult.Error),
                ScriptResultHalper.GetDisplayName(ScriptResult.Error)
            };
            ScriptResultsKeyValue[self1Key] = new[]
            {
                ScriptResultHalper.GetDisplayName(ScriptResult.Error),
                ScriptResultHalper.GetDisplayName(ScriptResult.Error)
            };
            ScriptResultsKeyValue[self2Key] = new[]
            {
                ScriptResultHalper.GetDisplayName(ScriptResult.Error),
                ScriptResultHalper.GetDisplayName(ScriptResult.Error)
            };
            ScriptResultsKeyValue[self3Key] = new[]
            {
                ScriptResultHalper.GetDisplayName(ScriptResult.Error),
                ScriptResultHalper.GetDisplayName(ScriptResult.Error)
            };

            progress.Invoke($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}", null);
            progress.Invoke($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}", null);
            progress.Invoke($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}", null);

            return ScriptResult.Error;
        }


        #region Static fields


        /// <summary>
        /// Порог времени
        /// </summary>
        private const double Threshold = 9;

        #region Keys
        /// <summary>
        /// Shared by both checks; each call writes it, so the later call's value remains.
        /// </summary>
        private const string ResultKey = "self_r";

        /// <summary>
        /// The three L keys take stages 1 to 3 of the course check, and the three G keys below take
        /// those of the glissade check.
        /// </summary>
        private const string Self1LKey = "self_1L";

        private const string Self2LKey = "self_2L";

        private const string Self3LKey = "self_3L";


        private const string Self1GKey = "self_1G";

        private const string Self2GKey = "self_2G";

        private const string Self3GKey = "self_3G";

        #endregion

        #endregion



    }
}

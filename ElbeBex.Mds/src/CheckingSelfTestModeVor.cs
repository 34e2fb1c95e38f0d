/*
 * Runs a timed check of the device's built-in self-test as one script step. ScriptBody puts the
 * unit in standby, writes an output selector with AfumCorrect set to Correct and RpmBan set to
 * Banned, confirms that Word222 is present, then switches to self-test mode. For about 30 seconds
 * it polls Word222 on the configured output channel and times each unbroken stretch of one SSM
 * value, then returns to standby. The summed seconds per SSM value, compared with Threshold, pick
 * one of five outcomes; each outcome fills the summary and three stage result entries and sets the
 * returned ScriptResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ElbeBex.Mds.Drivers;
using Net.Services.Gspn1.Cuba;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    public class CheckingSelfTestModeVor : AnalogControlScriptBase
    {
        /// <summary>
        /// Minimum total seconds an SSM value must be held during the 30-second window to count as
        /// reached; for example two runs of 5 s and 4.5 s sum to 9.5 and pass it.
        /// </summary>
        private const double Threshold = 9;
        private const string ResultKey = "self_r";
        private const string Self1Key = "self_1";
        private const string Self2Key = "self_2";
        private const string Self3Key = "self_3";
        public CheckingSelfTestModeVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            // The 43-second estimate set below roughly covers the 30-second polling window plus
            // the mode switches and the initial wait.
            Name = "Режим 'Контроль'. Прохождение процедуры встроенного контроля";
            Description = "Проверка прохождения этапов процедуры встроенного контроля";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(43));
        }

        /// <summary>
        /// Has no effect for this script; nothing is written here.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Placeholders shown until ScriptBody finishes: one Dash for the summary and two for each
        /// stage. Every path that reaches the outcome decision replaces all four keys.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(Self1Key, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self2Key, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(Self3Key, new[] { Dash, Dash });
        }
        /// <summary>
        /// Returns Error early when no output channel is configured or Word222 is not seen. The
        /// unit is put back in standby before the outcome is decided.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, CommonKit.ProgressCallback progress)
        {
            if(Param.RruOutputChannel== null)
            {
                progress.Invoke("Для проверки необходим хотя бы один рабочий канал БРП");
                return ScriptResult.Error;
            }
            // Standby is set first so the selector write below happens outside self-test mode.
            await SetStandbyMode(progress);

            // Reads the current selector, changes only the two fields, logs their new values, and
            // copies the whole instance back so other fields are written back as they were read.
            var selector = await Ascd.Driver.GetVorOutputSelector();
            selector.AfumCorrect = EAfumStateEnum.Correct;
            selector.RpmBan = ERpmBanEnum.Banned;
            progress($"{selector.AfumCorrectItemProxyType().Title}: {selector.AfumCorrectGetInstance().GetBitfieldStringValue()}");
            progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1, progress);

            // Aborts with Error when the update check for Word222 reports false, before self-test
            // mode is ever entered.
            if (!await IsWordUpdatedVor(a => a.Word222.Exist, progress))
            {
                return ScriptResult.Error;
            }

            await SetSelfTestMode(progress);

            // dateStart fixes the start of the polling window; date marks the start of the SSM run
            // currently being timed.
            var dateStart = DateTime.Now;
            var date = DateTime.Now;
            BArincWord222 lastWord;
            // Channel1 reads the first channel; any other configured value reads Channel2.
            if (Param.RruOutputChannel == RruOutputChannel.Channel1)
            {
                lastWord = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222.Word;
            }
            else
            {
                lastWord = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222.Word;
            }
            // Each of the four SSM values gets a list of run durations. Only the value seen at
            // start gets an initial entry, which holds the open run and is overwritten when that
            // run ends. Every SSM value read later must be one of these four keys, since lookups
            // index the dictionary directly.
            var acc = new Dictionary<ESsmBNREnum, List<double>>();
            acc.Add(ESsmBNREnum.PM48_14_4, lastWord.Ssm == ESsmBNREnum.PM48_14_4 ? new List<double>() { (DateTime.Now - date).TotalSeconds } : new List<double> { });
            acc.Add(ESsmBNREnum.NO_COMPUTED_DATA, lastWord.Ssm == ESsmBNREnum.NO_COMPUTED_DATA ? new List<double>() { (DateTime.Now - date).TotalSeconds } : new List<double> { });
            acc.Add(ESsmBNREnum.FUNCTIONAL_TEST, lastWord.Ssm == ESsmBNREnum.FUNCTIONAL_TEST ? new List<double>() { (DateTime.Now - date).TotalSeconds } : new List<double> { });
            acc.Add(ESsmBNREnum.NORMAL, lastWord.Ssm == ESsmBNREnum.NORMAL ? new List<double>() { (DateTime.Now - date).TotalSeconds } : new List<double> { });
            // state and acc refer to the same dictionary.
            var state = acc;

            // Polls for 30 seconds measured from dateStart.
            while ((DateTime.Now - dateStart).Seconds < 30)
            {
                BArincWord222 ch;
                if (Param.RruOutputChannel == RruOutputChannel.Channel1)
                {
                    ch = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222.Word;
                }
                else
                {
                    ch = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222.Word;
                }

                // A change of SSM closes the run of the old value: its last entry gets the seconds
                // since date, the duration is logged, the timer restarts, and a 0 entry opens the
                // run of the new value. Identical consecutive reads change nothing.
                if (lastWord.Ssm != ch.Ssm)
                {
                    state[lastWord.Ssm][state[lastWord.Ssm].Count - 1] = (DateTime.Now - date).TotalSeconds;
                    date = DateTime.Now;
                    progress($"{lastWord.SsmItemProxyType().Title}: {lastWord.SsmGetInstance().GetBitfieldStringValue()} " +
                        $"({GetStringValue(state[lastWord.Ssm][state[lastWord.Ssm].Count - 1])} сек.)");
                    lastWord = ch;
                    state[ch.Ssm].Add(0);
                }

                // Sets the polling interval, so a run shorter than about 30 ms between reads can
                // go unseen.
                await Task.Delay(30);
            }

            // Closes the run still open when the window ends, so the last state's time is counted
            // too.
            state[lastWord.Ssm][state[lastWord.Ssm].Count - 1] = (DateTime.Now - date).TotalSeconds;
            progress($"{lastWord.SsmItemProxyType().Title}: {lastWord.SsmGetInstance().GetBitfieldStringValue()} " +
                     $"({GetStringValue(state[lastWord.Ssm][state[lastWord.Ssm].Count - 1])} сек.)");

            await SetStandbyMode(progress);
            // NORMAL is timed and logged but takes no part in the decision. Example: 4 s
            // PM48_14_4, 20 s FUNCTIONAL_TEST, 6 s NORMAL gives t1 false, t2 false, t3 true.
            var t1 = state[ESsmBNREnum.PM48_14_4].Sum() >= Threshold;
            var t2 = state[ESsmBNREnum.NO_COMPUTED_DATA].Sum() >= Threshold;
            var t3 = state[ESsmBNREnum.FUNCTIONAL_TEST].Sum() >= Threshold;

            // Only PM48_14_4 reached: stage 1 failed and stages 2 and 3 are unknown.
            if (t1 && !t2 && !t3)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[Self1Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[Self2Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown), ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[Self3Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown), ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                progress($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}");
                progress($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}");
                progress($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}");
                return ScriptResult.Failed;
            }
            // PM48_14_4 and NO_COMPUTED_DATA reached: stage 1 passed, stage 2 failed, stage 3
            // unknown.
            if (t1 && t2 && !t3)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[Self1Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self2Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[Self3Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown), ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                progress($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                progress($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}");
                progress($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)}");
                return ScriptResult.Failed;
            }
            // PM48_14_4 and FUNCTIONAL_TEST reached without NO_COMPUTED_DATA: stages 1 and 2
            // passed, stage 3 failed.
            if (t1 && !t2 && t3)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[Self1Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self2Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self3Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed), ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                progress($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                progress($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                progress($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)}");
                return ScriptResult.Failed;
            }
            // Only FUNCTIONAL_TEST reached is the single passing case, as the earlier example
            // gives.
            if (!t1 && !t2 && t3)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self1Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self2Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[Self3Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed), ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                progress($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                progress($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                progress($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)}");
                return ScriptResult.Passed;
            }
            else
            {
                // Any other combination, such as none of the three reaching Threshold or all three
                // reaching it, marks every entry Error.
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error), ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                ScriptResultsKeyValue[Self1Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error), ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                ScriptResultsKeyValue[Self2Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error), ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                ScriptResultsKeyValue[Self3Key] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error), ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                progress($"'Тест-контроль'. Этап 1: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}");
                progress($"'Тест-контроль'. Этап 2: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}");
                progress($"'Тест-контроль'. Этап 3: {ScriptResultHalper.GetDisplayName(ScriptResult.Error)}");
                return ScriptResult.Error;
            }
        }
    }
}

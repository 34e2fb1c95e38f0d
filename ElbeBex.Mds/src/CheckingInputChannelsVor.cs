/*
 * Runs a hardware check that sends ARINC word 034 from the ASCD and, toggling the RRU
 * input-selection discrete, records whether the word arrives in each of four configurations.
 * InChResultKeyHelper turns the InChResultKey values into the string keys of
 * ScriptResultsKeyValue. MakeDefautlScriptResult fills every key with a dash, and ScriptBody
 * overwrites them once the four presence flags match a known pattern. The chosen ASCD output and
 * RRU input are kept in Param, and WriteChanges copies them on to the OutputParameters passed to
 * it.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Gives each InChResultKey the string key used in ScriptResultsKeyValue, so the key written by
    /// ScriptBody is the same one MakeDefautlScriptResult created.
    /// </summary>
    internal static class InChResultKeyHelper
    {
        public static string GetStringName(this InChResultKey key)
        {
            switch (key)
            {
                case InChResultKey.In1Exist:
                    return @"in1exist";
                case InChResultKey.In2Exist:
                    return @"in2exist";
                case InChResultKey.InR:
                    return @"in_r";
                case InChResultKey.Select1:
                    return @"select1";
                case InChResultKey.Select2:
                    return @"select2";
                case InChResultKey.SelectR:
                    return @"select_r";
                default:
                    // Any member without a fixed mapping falls back to its enum name in general
                    // ("G") format, so new members still get a key rather than throwing.
                    return key.ToString("G");
            }
        }
    }

    public class CheckingInputChannelsVor : ScriptBase
    {
        /// <summary>
        /// Summary key for the whole check, written on every path that gets past the parameter
        /// check, unlike the per-channel keys.
        /// </summary>
        const string ResultKey = @"inSel_ins_r";

        public CheckingInputChannelsVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = @"ARINC-429. Входы, дискретный сигнал 'Выбор входа'";
            Description = @"Проверка входного дискретного сигнала выбора входа БРП и входных ARINC-каналов";
            // Declared run time is 18 seconds in total.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(18));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Both the source id and the output kit are needed before any hardware is touched. If
            // either is missing the script fails without writing any result, so every key keeps
            // its dash default.
            if (!Param.SourceID.HasValue || !Param.OutputKit.HasValue)
            {
                return ScriptResult.Failed;
            }

            // Word 034 carries frequency 108.0 with a plus sign/status matrix; the same object is
            // reused for both outputs below.
            var word34 = new ArincWord034(Lib) { SourceId = Param.SourceID.Value, Frequence = 108.0, Word = { Ssm = ESsmBCDEnum.Plus } };
            progress(
                $@"Настройка отправки слова 034. Частота: {word34.Frequence.ToString(@"F2", CultureInfo.InvariantCulture)} МГц. МЗС: {InstanceAdapter.GetBitfieldStringValue(word34.Word.SsmGetInstance())}. Период отправки: 250 мс");

            // Установка входа ББРП
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Input1, progress);
            // Input 1 and the kit must be set before sending starts, so that the first reading is
            // taken with a known input selected.
            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);

            // Sending starts on ASCD output 1 only; the next two readings are taken while just
            // this output has been started.
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word34, EArincChannelEnum.Output1, progress);
            await Wait(3, progress);
            // Reading 1 (input 1 selected, output 1 sending): a working channel and selector
            // should show the word.
            var isInput1Exs1 = await IsWordUpdatedVor(statistics => statistics.Word034.Exist, progress);
            progress($@"Поступление слова 034: {(isInput1Exs1 ? @"присутствует" : @"отсутствует")}.");

            // Switching to input 2 while still sending on output 1 tests that the selector really
            // drops the other channel.
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Input2, progress);

            await Wait(3, progress);
            // Reading 2 (input 2 selected, output 1 sending): expected absent. A true value here
            // means the selector did not switch.
            var isInput1Exs2 = await IsWordUpdatedVor(statistics => statistics.Word034.Exist, progress);
            progress($@"Поступление слова 034: {(isInput1Exs2 ? @"присутствует" : @"отсутствует")}.");
            // Sending is now also started on output 2, so the following readings can show whether
            // the word gets through on input 2.
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word34, EArincChannelEnum.Output2,
                progress);

            await Wait(3, progress);
            // Reading 3 (input 2 selected, output 2 sending): expected present.
            var isInput2Exs1 = await IsWordUpdatedVor(statistics => statistics.Word034.Exist, progress);
            progress($@"Поступление слова 034: {(isInput2Exs1 ? @"присутствует" : @"отсутствует")}.");

            // Switching back to input 1 checks the selector in the other direction and also leaves
            // the RRU on input 1 when the script ends.
            await MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.Input1, progress);

            await Wait(3, progress);
            // Reading 4 (input 1 selected, after output 2 was started): expected absent.
            var isInput2Exs2 = await IsWordUpdatedVor(statistics => statistics.Word034.Exist, progress);
            progress($@"Поступление слова 034: {(isInput2Exs2 ? @"присутствует" : @"отсутствует")}.");

            // Определение исправности
            /// ИК1 — исправен, ИК2 — исправен, Вход БРП — исправен
            if (isInput1Exs1 && !isInput1Exs2 && isInput2Exs1 && !isInput2Exs2)
            {
                // Each branch tests all four flags, so the branches cannot overlap and their order
                // does not matter. The expected pattern true, false, true, false means both
                // channels and the selector work, and input 1 / output 1 is kept for later
                // scripts.
                Param.AscdOutputSelection = EArincChannelEnum.Output1;
                Param.RruInputSelection = EInputSelectionEnum.Input1;
                progress($@"ARINC-429. Выход 1 - ИСПРАВЕН");
                progress($@"ARINC-429. Выход 2 - ИСПРАВЕН");
                progress($@"Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                return ScriptResult.Passed;
            }

            /// ИК1 — нет, ИК2 — исправен, Вход БРП — исправен
            if (!isInput1Exs1 && !isInput1Exs2 && isInput2Exs1 && !isInput2Exs2)
            {
                // Pattern false, false, true, false: only the second channel delivered, so later
                // work is pointed at output 2 and input 2.
                Param.AscdOutputSelection = EArincChannelEnum.Output2;
                Param.RruInputSelection = EInputSelectionEnum.Input2;
                progress($@"ARINC-429. Выход 1 - НЕИСПРАВЕН");
                progress($@"ARINC-429. Выход 2 - ИСПРАВЕН");
                progress($@"Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                // The redundancy key is marked degraded rather than failed because one channel
                // still works.
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }

            /// ИК1 — исправен, ИК2 — нет, Вход БРП — исправен
            if (isInput1Exs1 && !isInput1Exs2 && !isInput2Exs2 && !isInput2Exs1)
            {
                // Pattern true, false, false, false: only the first channel delivered, so input 1
                // and output 1 are kept.
                Param.AscdOutputSelection = EArincChannelEnum.Output1;
                Param.RruInputSelection = EInputSelectionEnum.Input1;
                progress($@"ARINC-429. Выход 1 - ИСПРАВЕН");
                progress($@"ARINC-429. Выход 2 - НЕИСПРАВЕН");
                progress($@"Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }

            /// ИК1 — исправен, ИК2 — исправен, Вход БРП — нет
            if (isInput1Exs1 && isInput1Exs2 && !isInput2Exs2 && !isInput2Exs1)
            {
                // Pattern true, true, false, false: the word stayed present after switching to
                // input 2, so the selector is judged faulty while channel 1 works.
                Param.AscdOutputSelection = EArincChannelEnum.Output1;
                Param.RruInputSelection = EInputSelectionEnum.Input1;
                progress($@"ARINC-429. Выход 1 - ИСПРАВЕН");
                progress($@"ARINC-429. Выход 2 - СОСТОЯНИЕ НЕИЗВЕСТНО");
                progress($@"Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                // Channel 2 cannot be judged because the selector never moved off channel 1, so
                // its result is Unknown rather than Failed.
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }

            ///ИК1 — нет, ИК2 — нет, Вход БРП — исправен
            if (!isInput1Exs1 && !isInput1Exs2 && isInput2Exs2 && isInput2Exs1)
            {
                // Pattern false, false, true, true: the word stayed present after switching back
                // to input 1, so the selector is judged faulty and channel 1 cannot be judged.
                Param.AscdOutputSelection = EArincChannelEnum.Output2;
                Param.RruInputSelection = EInputSelectionEnum.Input2;
                progress($@"ARINC-429. Выход 1 - СОСТОЯНИЕ НЕИЗВЕСТНО");
                progress($@"ARINC-429. Выход 2 - ИСПРАВЕН");
                progress($@"Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }

            /// ИК1 — нет, ИК2 — нет, Вход БРП — нет
            if (!isInput1Exs1 && !isInput1Exs2 && !isInput2Exs2 && !isInput2Exs1)
            {
                // All four readings false. Param selections are not assigned in this branch, so
                // WriteChanges passes on whatever values Param already held.
                progress($@"ARINC-429. Выход 1 - НЕИСПРАВЕН");
                progress($@"ARINC-429. Выход 2 - НЕИСПРАВЕН");
                progress($@"Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");
                ScriptResultsKeyValue[InChResultKey.In1Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.In2Exist.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.Select1.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.Select2.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.InR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKey.SelectR.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }

            // Any other pattern, for example all four true, only sets the summary key to Failed.
            // The per-channel keys keep their dash defaults.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
            progress($@"Недопустимое состояние!");
            return ScriptResult.Failed;
        }

        /// <summary>
        /// Creates the summary key and one key per InChResultKey value, each holding a dash, so a
        /// report shows every row even when ScriptBody returns early.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            // Iterating the whole enum means a new InChResultKey member gets a default row without
            // changes here.
            foreach (InChResultKey key in Enum.GetValues(typeof(InChResultKey)))
            {
                ScriptResultsKeyValue.Add(key.GetStringName(), new[] { Dash });
            }
        }

        /// <summary>
        /// Passes on the input and output selection made by ScriptBody. In the all-false and
        /// fallback cases these are the values Param held before.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
            value.RruInputSelection = Param.RruInputSelection;
            value.AscdOutputSelection = Param.AscdOutputSelection;
        }
    }
}

/*
 * Runs a hardware check of the two ARINC-429 input channels and the input-selection discrete. It
 * sends word 105 cyclically on one channel at a time and toggles the selection between OutputKit
 * and RruKit. After each change it waits three seconds and asks whether the word is arriving. The
 * four yes/no answers go through a fixed decision table that picks the verdict, fills the
 * per-channel entries in ScriptResultsKeyValue and stores in Param which ASCD channel and input
 * selection to use later. MakeDefautlScriptResult seeds every key ScriptBody may write with Dash,
 * and WriteChanges copies the chosen selections into the output parameters.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using ElbeBex.Mds.Drivers;
using Net.Services.Gspn1;
using Net.Services.Gspn1.Cuba;
using NLog;
using System.Threading;
using Net.Services.ASCD;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using CommonKit;

namespace ElbeBex.Mds
{
    public class CheckingInputChannelsIls : ScriptBase
    {
        /// <summary>
        /// Key of the overall verdict in ScriptResultsKeyValue. Unlike the per-channel
        /// InChResultKey entries, it is written on every path through ScriptBody that gets past the
        /// parameter check.
        /// </summary>
        private const string ResultKey = "inSel_ins_r";

        public CheckingInputChannelsIls(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "ARINC-429. Входы, дискретный сигнал 'Выбор входа'";
            Description = "Проверка входного дискретного сигнала выбора входа БРП и входных ARINC-каналов";
            // Twenty seconds in total: the body has four three-second waits (12 s), plus the time
            // spent switching inputs and reading the words.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(20));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The setup below needs both the word's source id and the kit number, so without
            // either the check fails at once and writes no result keys.
            if(!Param.SourceID.HasValue || !Param.OutputKit.HasValue)
            {
                return ScriptResult.Failed;
            }
            // One word 105 object, with angle 0 and SSM set to Fail, is built once and reused for
            // both channels, so both halves of the test send identical content.
            var word105 = new ArincWord105(Lib)
            {
                SourceId = Param.SourceID.Value,
                Angle = 0.0,
                Word =
                {
                    Ssm = ESsmBNREnum.Fail
                }
            };
            progress($"Настройка отправки слова 105. Угол: {word105.Angle.ToString("F2", CultureInfo.InvariantCulture)} МГц. " +
                $"МЗС: {word105.Word.SsmGetInstance().GetBitfieldStringValue()}. Период отправки: 250 мс");

            // Setup for the first measurement: selection on OutputKit, kit number from Param, word
            // 105 on Channel1. Each step is awaited in turn, so sending starts only after routing
            // is set.
            await Drivers.MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.OutputKit, progress);
            await Drivers.MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word105, EArincChannelEnum.Channel1, progress); 

            // The pause before each read gives the cyclic sending time to show up after a routing
            // change.
            await Wait(3, progress);
            
            // First answer: OutputKit selected and Channel1 sending. The passing pattern requires
            // true here.
            var isAscd1WordExist = await IsWordUpdatedIls(a => a.Word105.Exist, progress);
            progress($"Поступление слова 105: {(isAscd1WordExist ? "присутствует" : "отсутствует")}.");
            
            // Selects RruKit while Channel1 keeps sending. A good unit should stop delivering the
            // word, so true here means the selection did not switch (the T,T,F,F case below).
            await Drivers.MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.RruKit, progress);
            await Wait(3, progress);
            var isRruInput1ClosedWordExist = await IsWordUpdatedIls(a => a.Word105.Exist, progress);
            progress($"Поступление слова 105: {(isRruInput1ClosedWordExist ? "присутствует" : "отсутствует")}.");


            // Channel2 now sends the same word while RruKit is still selected; the passing pattern
            // expects it to arrive.
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word105, EArincChannelEnum.Channel2, progress);

            await Wait(3, progress);
            var isAscd2WordExist = await IsWordUpdatedIls(a => a.Word105.Exist, progress);
            progress($"Поступление слова 105: {(isAscd2WordExist ? "присутствует" : "отсутствует")}.");

            // Back to OutputKit with Channel2 sending; the passing pattern expects the word to
            // vanish, mirroring the second measurement.
            await Drivers.MdsHelper.SetRruInput(Ascd.Driver, EInputSelectionEnum.OutputKit, progress);
            await Wait(3, progress);
            var isRruInput2ClosedWordExist = await IsWordUpdatedIls(a => a.Word105.Exist, progress);
            progress($"Поступление слова 105: {(isRruInput2ClosedWordExist ? "присутствует" : "отсутствует")}.");

            // The flags are read in measurement order: ch1 on OutputKit, ch1 on RruKit, ch2 on
            // RruKit, ch2 on OutputKit. T,F,T,F is the only passing pattern, because both channels
            // deliver and the selection cuts each one off. Channel1 with OutputKit is then kept as
            // the working route.
            if (isAscd1WordExist && !isRruInput1ClosedWordExist && isAscd2WordExist && !isRruInput2ClosedWordExist)
            {
                Param.AscdOutputSelection = EArincChannelEnum.Channel1;
                Param.RruInputSelection = EInputSelectionEnum.OutputKit;
                progress("ARINC-429. Выход 1 - ИСПРАВЕН");
                progress("ARINC-429. Выход 2 - ИСПРАВЕН");
                progress("Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                return ScriptResult.Passed;
            }
            else if (!isAscd1WordExist && !isRruInput1ClosedWordExist && isAscd2WordExist && !isRruInput2ClosedWordExist)
            {
                Param.AscdOutputSelection = EArincChannelEnum.Channel2;
                Param.RruInputSelection = EInputSelectionEnum.RruKit;
                progress("ARINC-429. Выход 1 - НЕИСПРАВЕН");
                progress("ARINC-429. Выход 2 - ИСПРАВЕН");
                progress("Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }
            else if (isAscd1WordExist && !isRruInput1ClosedWordExist && !isRruInput2ClosedWordExist && !isAscd2WordExist)
            {
                Param.AscdOutputSelection = EArincChannelEnum.Channel1;
                Param.RruInputSelection = EInputSelectionEnum.OutputKit;
                progress("ARINC-429. Выход 1 - ИСПРАВЕН");
                progress("ARINC-429. Выход 2 - НЕИСПРАВЕН");
                progress("Дискретный вход 'Выбор входа БРП' - ИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }
            else if (isAscd1WordExist && isRruInput1ClosedWordExist && !isAscd2WordExist && !isRruInput2ClosedWordExist)
            {
                Param.AscdOutputSelection = EArincChannelEnum.Channel1;
                Param.RruInputSelection = EInputSelectionEnum.OutputKit;
                progress("ARINC-429. Выход 1 - ИСПРАВЕН");
                progress("ARINC-429. Выход 2 - СОСТОЯНИЕ НЕИЗВЕСТНО");
                progress("Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }
            else if (!isAscd1WordExist && !isRruInput1ClosedWordExist && isAscd2WordExist && isRruInput2ClosedWordExist)
            {
                Param.AscdOutputSelection = EArincChannelEnum.Channel2;
                Param.RruInputSelection = EInputSelectionEnum.RruKit;
                progress("ARINC-429. Выход 1 - СОСТОЯНИЕ НЕИЗВЕСТНО");
                progress("ARINC-429. Выход 2 - ИСПРАВЕН");
                progress("Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Degradation) };
                return ScriptResult.Degradation;
            }
            else if (!isAscd1WordExist && !isRruInput1ClosedWordExist && !isAscd2WordExist && !isRruInput2ClosedWordExist)
            {
                progress("ARINC-429. Выход 1 - НЕИСПРАВЕН");
                progress("ARINC-429. Выход 2 - НЕИСПРАВЕН");
                progress("Дискретный вход 'Выбор входа БРП' - НЕИСПРАВЕН");

                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In1Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.In2Exist)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.Select2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.InR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[InChResultKeyHelper.GetStringName(InChResultKey.SelectR)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }
            else
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                progress($"Недопустимое состояние!");
                return ScriptResult.Failed;
            }
        }

        /// <summary>
        /// Seeds ResultKey and one entry per InChResultKey value with Dash. Every key ScriptBody
        /// assigns by indexer then already exists, and keys a run does not reach still show a
        /// placeholder.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            foreach(InChResultKey item in Enum.GetValues(typeof(InChResultKey)).Cast<InChResultKey>())
            {
                ScriptResultsKeyValue.Add(InChResultKeyHelper.GetStringName(item), new[] { Dash });
            }
        }

        /// <summary>
        /// Publishes the route chosen by ScriptBody. If the body ended without a branch that
        /// assigns them, these are the values Param already held.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
            value.RruInputSelection = Param.RruInputSelection;
            value.AscdOutputSelection = Param.AscdOutputSelection;
        }
    }
}

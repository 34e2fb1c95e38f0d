/*
 * Drives a tuning check on the ILS output through the ASCD driver: the output selector's PcBan
 * field is set to Ban, the unit is put into standby, and ArincWord033 frequency words are sent
 * cyclically and read back from the selected ARINC channel. With Ban set, two sends at successive
 * frequencies must each be read back within 0.001, or the script returns Error. PcBan is then
 * switched to OpenArcPcBan and the starting frequency is sent again. The script passes only if the
 * read-back equals that frequency plus one increment. Every return after the first selector write
 * leaves PcBan at Ban, and the single string under ResultKey mirrors the returned verdict.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using NLog;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public class OperateBanPk : ScriptBase
    {
        /// <summary>
        /// Key of the single-element result array for this script; it starts as Dash and every
        /// return path of ScriptBody overwrites it with the display name of the returned verdict.
        /// </summary>
        private const string ResultKey = "tuneBan_r";

        public OperateBanPk(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Работа'. ILS. Дискретный вход 'Запрет П/К'. Запрет перестройки комплекта";
            Description = "Проверка невозможности перестроки комплекта при влючении 'Запрет П/К'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(14));
        }

        public override void WriteChanges(OutputParameters value)
        { }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Both the ARINC output selection and the source ID are required before any hardware
            // is touched; if either is missing the run ends with Error and the selector is never
            // changed.
            if (!Param.AscdOutputSelection.HasValue || !Param.SourceID.HasValue)
            {
                progress("Нет рабочих выходных каналов БРП", null);
                ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                return ScriptResult.Error;
            }

            // The selector is read once and reused, and each later write copies this same local
            // object with only PcBan edited, so its other fields keep the values read here.
            var selector = await Ascd.Driver.GetIlsOutputSelector();

            ////включаем ЗапПерестр_ДН
            selector.PcBan = EPkBanEnum.Ban;
            // The lambda copies the locally edited selector into the instance the driver supplies.
            await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1);

            await SetStandbyMode(progress);

            // The word takes its starting frequency from Lib and is stamped with the configured
            // source ID; call that starting value F.
            var word033 = new ArincWord033(Lib) {SourceId = Param.SourceID.Value};
            // Two passes run with the ban set: pass 0 sends F and pass 1 sends F plus one
            // increment, and each must be read back unchanged before the next; after the loop the
            // word holds F plus two increments.
            for (var i = 0; i < 2; i++)
            {
                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value,
                    progress);
                await Wait(1);

                // A missing word 033 on the ILS side ends the run with Error while PcBan is still
                // Ban.
                if (!await IsWordUpdatedIls(a => a.Word033.Exist, progress))
                {
                    ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                    return ScriptResult.Error;
                }

                // Any selection other than Channel1 reads Channel2.
                var ils = Param.AscdOutputSelection.Value == EArincChannelEnum.Channel1
                    ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word033.Word
                    : (await Ascd.Driver.ArincWordsIls()).Channel2.Word033.Word;
                var contw033 = new ArincWord033(ils);
                // Frequencies are compared with a 0.001 absolute tolerance rather than exact
                // equality.
                if (Math.Abs(word033.Frequence - contw033.Frequence) > 0.001)
                {
                    progress("Не удалось перестроить комплект", null);
                    ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                    return ScriptResult.Error;
                }

                progress("Комплект успешно перестроен", null);
                word033.IncrementFrequency();
            }

            // Two decrements undo the two loop increments, returning the word to F.
            word033.DecrementFrequency();
            word033.DecrementFrequency();

            ////выключаем ЗапПерестр_ДН
            selector.PcBan = EPkBanEnum.OpenArcPcBan;
            // Writes the selector with PcBan set to OpenArcPcBan; every path below writes Ban back
            // before returning.
            await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1);

            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value,
                progress);
            await Wait(1);

            // If word 033 is not seen after this send, Ban is restored and the result is Error.
            if (!await IsWordUpdatedIls(a => a.Word033.Exist, progress))
            {
                ////включаем ЗапПерестр_DH
                selector.PcBan = EPkBanEnum.Ban;
                await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
                ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                return ScriptResult.Error;
            }
            else
            {
                var ils = Param.AscdOutputSelection.Value == EArincChannelEnum.Channel1
                    ? (await Ascd.Driver.ArincWordsIls()).Channel1.Word033.Word
                    : (await Ascd.Driver.ArincWordsIls()).Channel2.Word033.Word;
                var contw033 = new ArincWord033(ils);
                // The word is advanced to F plus one increment before comparing, so this branch
                // passes only when the read-back is one step above the F just sent; if the unit
                // reads back F as sent, the difference is one increment and the branch returns
                // Error.
                word033.IncrementFrequency();
                if (Math.Abs(word033.Frequence - contw033.Frequence) > 0.001)
                {
                    progress("Комплект перестроен при включеном 'Запрет ПК'", null);

                    ////включаем ЗапПерестр_DH
                    selector.PcBan = EPkBanEnum.Ban;
                    await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

                    ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                    return ScriptResult.Error;
                }

                ////включаем ЗапПерестр_DH
                selector.PcBan = EPkBanEnum.Ban;
                await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
                // Passed is recorded only after Ban has been written back.
                ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)};
                progress("Не удалось перестроить комплект при включеном 'Запрет ПК'", null);
                return ScriptResult.Passed;
            }
        }
    }
}

/*
 * Verifies that the device reports an antenna fault only when the discrete 'AFU correct' input is
 * driven to its fail state. ScriptBody selects the RRU kit and input, drives the input to OK
 * through the VOR output selector, turns on SSM self-test, and expects ARINC word 034 of the
 * chosen channel to report no failure. It then drives the input to fail and expects the word to
 * report failure. Self-test is switched off on every exit after it was turned on, and the single
 * result key carries the final verdict.
 */
using System;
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
    /// Проверка детектирования неисправности антенны по входному дисретному сигналу 'Исправность АФУ'
    /// </summary>
    public class CheckingAfuValid : ScriptBase
    {
        /// <summary>
        /// Key of the only displayed result; it holds the dash placed by MakeDefautlScriptResult
        /// until the last check overwrites it.
        /// </summary>
        private const string ResultKey = "afu_status";

        #region Constructors

        public CheckingAfuValid(
            IAscdComplexService service,
            iDeviceLibrary lib, 
            int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies) 
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "Режим 'Контроль'. Дискретный вход 'Исправность АФУ'";
            Description = "Проверка детектирования неисправности антенны по входному дисретному сигналу 'Исправность АФУ'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(9));
        }


        #endregion // Constructors


        #region Public members

        public override void WriteChanges(OutputParameters value)
        {

        }

        #endregion // Public members


        /// <summary>
        /// Seeds the result with a dash, which stays as the shown value on every early return,
        /// since only the second-phase path writes a verdict.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new string[] { Dash });
        }

        /// <summary>
        /// Основное тело сценария.
        /// </summary>
        /// <returns>Результат выполнения.</returns>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            #region Check params and run base script

            // Any missing parameter fails the script before any device command is sent.
            if (Param.RruInputSelection == null || Param.OutputKit == null || 
                Param.RruOutputChannel == null || Param.AscdOutputSelection == null || 
                Param.SourceID == null)
            {
                return ScriptResult.Failed;
            }

            IMds mds = Ascd.Driver;

            await MdsHelper.SetRruKitAndInput(
                mds,
                Param.RruInputSelection.Value,
                Param.OutputKit.Value,
                progress);

            // Reads the current selector so that writing it back changes only AfumCorrect and
            // keeps the other outputs as they were read.
            var vorSel = await Ascd.Driver.GetVorOutputSelector();
            vorSel.AfumCorrect = EAfumStateEnum.eAfumStateOk;
            progress(string.Format("Устанвливаем сигнал '{0}' в состояние '{1}'",
                                   vorSel.AfumCorrectItemProxyType().Title,
                                   vorSel.AfumCorrectGetInstance().GetBitfieldStringValue()));
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(vorSel.GetInstance()));

            // задаём режим наличия сигнала НП5800В
            if (!await SetSelfTestModeSsm(true, Lib, progress)) return ScriptResult.Failed;
            // Gives the device time to reflect the OK input in word 034 before it is checked.
            await Wait(5, progress);

            // If word 034 was not refreshed the state cannot be judged, so the script reports
            // Unknown rather than Failed, after turning self-test off.
            if (!await IsWordUpdatedVor(a => a.Word034.Exist, progress))
            {
                await SetSelfTestModeSsm(false, Lib, progress);
                return ScriptResult.Unknown;
            }
            // Any channel other than Channel1 reads Channel2; ArincWordsVor is called only in the
            // branch taken.
            var word034 = Param.RruOutputChannel == RruOutputChannel.Channel1
                              ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word034.Word
                              : (await Ascd.Driver.ArincWordsVor()).Channel2.Word034.Word;
            progress(string.Format("{0}: '{1}'",
                                   word034.AfuVORfailureItemProxyType().Title,
                                   word034.AfuVORfailureGetInstance().GetBitfieldStringValue()));

            // Phase one: with the input OK the word must report no antenna failure; otherwise the
            // second phase is skipped and Failed is returned with the result key left as a dash.
            var result1 = word034.AfuVORfailure == EAfuVorStateEnum.eAfuVorStateOk
                              ? ScriptResult.Passed
                              : ScriptResult.Failed;
            if (result1 == ScriptResult.Failed)
            {
                await SetSelfTestModeSsm(false, Lib, progress);
                return result1;
            }

            // Reuses the selector read earlier, so only AfumCorrect differs from what was written
            // in phase one.
            vorSel.AfumCorrect = EAfumStateEnum.eAfumStateFail;
            progress(string.Format("Устанвливаем сигнал '{0}' в состояние '{1}'",
                                   vorSel.AfumCorrectItemProxyType().Title,
                                   vorSel.AfumCorrectGetInstance().GetBitfieldStringValue()));
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(vorSel.GetInstance()));

            await Wait(3, progress);

            if (!await IsWordUpdatedVor(a => a.Word034.Exist, progress))
            {
                await SetSelfTestModeSsm(false, Lib, progress);
                return ScriptResult.Unknown;
            }

            word034 = Param.RruOutputChannel == RruOutputChannel.Channel1
                              ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word034.Word
                              : (await Ascd.Driver.ArincWordsVor()).Channel2.Word034.Word;
            progress(string.Format("{0}: '{1}'",
                                   word034.AfuVORfailureItemProxyType().Title,
                                   word034.AfuVORfailureGetInstance().GetBitfieldStringValue()));

            // Phase two: the verdict now requires the word to report failure, so a device whose
            // flag stays at OK fails here.
            var result2 = word034.AfuVORfailure == EAfuVorStateEnum.eAfuVorStateFail
                              ? ScriptResult.Passed
                              : ScriptResult.Failed;
            var result = result2;
            ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(result) };
            // Self-test is turned off after the verdict is stored, whatever the outcome.
            await SetSelfTestModeSsm(false, Lib, progress);
            return result;

            #endregion // Check params and run base script
        }
    }
}

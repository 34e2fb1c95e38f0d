/*
 * Checks that the VOR input indicators PchOn, SchkReady and the 400/1300/3000 Hz modulation
 * outputs change from power-up into self-test mode. ScriptBody enables cyclic sending of a custom
 * ARINC word and power-cycles the device. It reads the indicators expecting them off or undefined,
 * then enters self-test, waits and reads again expecting them on or at the control modulation.
 * Each output's two readings merge into one verdict, and the overall result passes only if all
 * five pass. Every run writes all six result keys and ends in standby; there is no early exit.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка дискретных выходов 'Готов СЧК', 'Вкл. ПЧ', 'Индикация 400/1300/3000 Гц' в режиме 'Контроль'
    /// </summary>
    public class CheckingDiscreteOutputsVorControl : AnalogControlScriptBase
    {
        /// <summary>
        /// Keys of the per-output results; ResultKey holds the combined verdict.
        /// </summary>
        private const string PchResultKey = "if_on";
        private const string SchkResultKey = "schk_self";
        private const string Mod400ResultKey = "m400self";
        private const string Mod1300ResultKey = "m1300self";
        private const string Mod3000ResultKey = "m3000self";
        private const string ResultKey = "discr_outs_r";

        #region Constructors

        public CheckingDiscreteOutputsVorControl(
            IAscdComplexService service,
            iDeviceLibrary lib,
            int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "Режим 'Контроль'. Дискретные выходы 'Готов СЧК', 'Вкл. ПЧ', 'Индикация 400/1300/3000 Гц'";
            Description = "Проверка дискретных выходов 'Готов СЧК', 'Вкл. ПЧ', 'Индикация 400/1300/3000 Гц' в режиме 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(27));
        }

        #endregion // Constructors


        #region Public members

        public override void WriteChanges(OutputParameters value)
        {

        }

        #endregion // Public members

        /// <summary>
        /// All six keys start as a dash; ScriptBody overwrites each one before returning.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(PchResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(SchkResultKey, new string[] { Dash });

            ScriptResultsKeyValue.Add(Mod400ResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(Mod1300ResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(Mod3000ResultKey, new string[] { Dash });

        }


        /// <summary>
        /// Основное тело сценария.
        /// </summary>
        /// <returns>Результат выполнения.</returns>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            #region Подготовка

            // Fetches the custom ARINC packet, marks it for cyclic sending and writes it back
            // whole, so the other packet fields keep their read values.
            var packet = await Ascd.Driver.ReceiveCustomArincWord(28);
            packet.Param.Send = ESendEnum.eYes;
            packet.TypeSend = EArincTypeSendEnum.eCyclic;
            await Ascd.Driver.SendCustomArincWords(a => a.Packet.GetInstance().copyFrom(packet.GetInstance()));

            #endregion // Подготовка

            #region Запускаем тестируемый режим

            // The first reading is taken right after this power cycle, so it checks the
            // indicators' state at power-up.
            await MdsHelper.PowerOff(Ascd.Driver, progress);
            await MdsHelper.PowerOn(Ascd.Driver, progress);
            // One VorInputIndicator call returns both the Other flags and the Modulation fields,
            // so each stage judges all five outputs from a single snapshot.
            var temp = await Ascd.Driver.VorInputIndicator();
            progress(string.Format("{0}: {1}", temp.Other.PchOnItemProxyType().Title,
                                   temp.Other.PchOnGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Other.SchkReadyItemProxyType().Title,
                                   temp.Other.SchkReadyGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Modulation.Modulation400HzItemProxyType().Title,
                                   temp.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Modulation.Modulation1300HzItemProxyType().Title,
                                   temp.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Modulation.Modulation3000HzItemProxyType().Title,
                                   temp.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()));

            // First stage: PchOn and SchkReady must be false and every modulation indicator
            // eUndefined for its output to pass this stage.
            var pchResult = !temp.Other.PchOn ? ScriptResult.Passed : ScriptResult.Failed;
            var schkResult = !temp.Other.SchkReady ? ScriptResult.Passed : ScriptResult.Failed;
            var mod400Result = temp.Modulation.Modulation400Hz == EModulationTypeEnum.eUndefined
                                   ? ScriptResult.Passed
                                   : ScriptResult.Failed;
            var mod1300Result = temp.Modulation.Modulation1300Hz == EModulationTypeEnum.eUndefined
                                    ? ScriptResult.Passed
                                    : ScriptResult.Failed;
            var mod3000Result = temp.Modulation.Modulation3000Hz == EModulationTypeEnum.eUndefined
                                    ? ScriptResult.Passed
                                    : ScriptResult.Failed;

            // The second reading is expected to show the opposite of the first, with the flags set
            // and the modulation indicators at eControl.
            await SetSelfTestMode(progress);

            // Allows the indicators to settle in self-test before the second reading.
            await Wait(10, progress);

            temp = await Ascd.Driver.VorInputIndicator();

            // This stage logs the two flags as fixed words instead of the bitfield text used in
            // the first stage.
            progress(string.Format("{0}: {1}", temp.Other.PchOnItemProxyType().Title,
                                   temp.Other.PchOn ? "Включена" : "Отключена"));

            progress(string.Format("{0}: {1}", temp.Other.SchkReadyItemProxyType().Title,
                                   temp.Other.SchkReady ? "Включена" : "Отключена"));

            progress(string.Format("{0}: {1}", temp.Modulation.Modulation400HzItemProxyType().Title,
                                   temp.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Modulation.Modulation1300HzItemProxyType().Title,
                                   temp.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", temp.Modulation.Modulation3000HzItemProxyType().Title,
                                   temp.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()));

            // Оцениваем результат
            pchResult = (ScriptResult)Math.Min((int)pchResult,
                                               (int)(temp.Other.PchOn ? ScriptResult.Passed : ScriptResult.Failed));
            // As for pchResult above, each output's verdict keeps the smaller underlying
            // ScriptResult value of its two stages, so the merge depends on the numeric order of
            // the enum's members; the second stage expects the flags true and the modulation
            // indicators at eControl.
            schkResult = (ScriptResult)Math.Min((int)schkResult,
                                                (int)(temp.Other.SchkReady ? ScriptResult.Passed : ScriptResult.Failed));
            mod400Result = (ScriptResult)Math.Min((int)mod400Result,
                                                  (int)(temp.Modulation.Modulation400Hz == EModulationTypeEnum.eControl
                                                      ? ScriptResult.Passed
                                                      : ScriptResult.Failed));
            mod1300Result = (ScriptResult)Math.Min((int)mod1300Result,
                                                   (int)(temp.Modulation.Modulation1300Hz == EModulationTypeEnum.eControl
                                                       ? ScriptResult.Passed
                                                       : ScriptResult.Failed));
            mod3000Result = (ScriptResult)Math.Min((int)mod3000Result,
                                                   (int)(temp.Modulation.Modulation3000Hz == EModulationTypeEnum.eControl
                                                       ? ScriptResult.Passed
                                                       : ScriptResult.Failed));

            // Any output that is not Passed makes the overall verdict Failed.
            var result = pchResult == ScriptResult.Passed && schkResult == ScriptResult.Passed &&
                         mod400Result == ScriptResult.Passed && mod1300Result == ScriptResult.Passed &&
                         mod3000Result == ScriptResult.Passed
                             ? ScriptResult.Passed
                             : ScriptResult.Failed;


            // Per-output verdicts are stored alongside the overall one, so a failure can be traced
            // to the output that caused it.
            ScriptResultsKeyValue[PchResultKey] = new string[] { ScriptResultHalper.GetDisplayName(pchResult) };
            ScriptResultsKeyValue[SchkResultKey] = new string[] { ScriptResultHalper.GetDisplayName(schkResult) };
            ScriptResultsKeyValue[Mod400ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(mod400Result) };
            ScriptResultsKeyValue[Mod1300ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(mod1300Result) };
            ScriptResultsKeyValue[Mod3000ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(mod3000Result) };
            ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(result) };

            // Standby is requested only after all results are stored; this runs on every path
            // since ScriptBody has no early return.
            await SetStandbyMode(progress);

            #endregion // Тестирование

            return result;
        }
    }
}

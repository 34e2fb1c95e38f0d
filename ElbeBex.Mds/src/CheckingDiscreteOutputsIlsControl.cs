/*
 * Checks three discrete ILS indicator flags as the equipment moves from standby to self-test.
 * ScriptBody first puts the equipment in standby and requires PchOn to be off. It then switches to
 * self-test, waits 10 seconds, and requires PchOn, SchkReady and SchgReady all to be on. Each
 * flag's verdict and the overall verdict replace the dash placeholders that
 * MakeDefautlScriptResult seeds in ScriptResultsKeyValue, and the equipment is put back in standby
 * before the overall result is returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;
using Tormeno.Net.Desc;
using System.Threading;

namespace ElbeBex.Mds
{
    public class CheckingDiscreteOutputsIlsControl : AnalogControlScriptBase
    {
        #region ResultKeys

        private const string PchResultKey = "if_on";
        private const string SchkResultKey = "schk_self";
        private const string SchgResultKey = "schg_self";
        private const string ResultKey = "discr_outs_r";

        #endregion

        public CheckingDiscreteOutputsIlsControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Контроль'. Дискретные выходы 'Готов СЧК', 'Готов СЧГ' 'Вкл. ПЧ'";
            Description = "Проверка дискретных выходов 'Готов СЧК', 'Готов СЧГ', 'Вкл. ПЧ' в режиме 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(56));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            // Each key is seeded with a single dash; ScriptBody later replaces every one of these
            // lists through the indexer once the readings are judged.
            ScriptResultsKeyValue.Add(ResultKey, new List<string>() { Dash });
            ScriptResultsKeyValue.Add(PchResultKey, new List<string>() { Dash });
            ScriptResultsKeyValue.Add(SchkResultKey, new List<string>() { Dash });
            ScriptResultsKeyValue.Add(SchgResultKey, new List<string>() { Dash});
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            await SetStandbyMode(progress);

            var ilsResult = await Ascd.Driver.IlsInputIndicator();

            progress($"{((iEntity)ilsResult.Other.PchOnItemProxyType()).Title}: {(ilsResult.Other.PchOn ? "Включена" : "Отключена")}");

            // In standby PchOn must be off: on gives Failed, off gives Passed.
            var pchResult = ilsResult.Other.PchOn ? ScriptResult.Failed : ScriptResult.Passed;

            await SetSelfTestMode(progress);

            await Wait(10, progress);

            // This second read, taken only after 10 seconds in self-test, feeds all three
            // self-test checks; PchOn now has to be on, the reverse of the standby check.
            ilsResult = await Ascd.Driver.IlsInputIndicator();
            progress($"{((iEntity)ilsResult.Other.PchOnItemProxyType()).Title}: {(ilsResult.Other.PchOn ? "Включена" : "Отключена")}");
            progress($"{((iEntity)ilsResult.Other.SchkReadyItemProxyType()).Title}: {(ilsResult.Other.SchkReady ? "Включена" : "Отключена")}");
            progress($"{((iEntity)ilsResult.Other.SchgReadyItemProxyType()).Title}: {(ilsResult.Other.SchgReady ? "Включена" : "Отключена")}");

            // Merges the standby and self-test verdicts for PchOn by taking the smaller underlying
            // ScriptResult value. Both Passed gives Passed, and if the two differ the outcome is
            // whichever of Passed and Failed the enum numbers lower.
            pchResult = (ScriptResult)Math.Min((int)pchResult, (int)(ilsResult.Other.PchOn ? ScriptResult.Passed : ScriptResult.Failed));
            var schkResult = ilsResult.Other.SchkReady ? ScriptResult.Passed : ScriptResult.Failed;
            var schgResult = ilsResult.Other.SchgReady ? ScriptResult.Passed : ScriptResult.Failed;

            // The overall verdict is Passed only when all three individual verdicts are Passed;
            // any single Failed makes it Failed.
            ScriptResult result = pchResult == ScriptResult.Passed &&
                                  schkResult == ScriptResult.Passed &&
                                  schgResult == ScriptResult.Passed ? ScriptResult.Passed : ScriptResult.Failed;

            // Each list holds only the display name of a verdict and no measured value, since the
            // inputs are booleans.
            ScriptResultsKeyValue[PchResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(pchResult) };
            ScriptResultsKeyValue[SchkResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(schkResult) };
            ScriptResultsKeyValue[SchgResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(schgResult) };
            ScriptResultsKeyValue[ResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(result) };

            // Standby is set again only after all results are stored, so the equipment is left in
            // standby when the script returns.
            await SetStandbyMode(progress);
            
            return result;
        }
    }
}

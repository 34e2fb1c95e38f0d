/*
 * Checks that self-test mode cannot be entered while PcBan is enabled on the ILS output selector.
 * It first confirms that self-test works with the ban disabled. It then enables the ban and tries
 * again, clears the ban and returns to standby. The outcome text is stored under one result key.
 */
using System;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Net.Services.Gspn1.Cuba;
using CommonKit;
using System.Threading;

namespace ElbeBex.Mds
{
    public class CheckingBanPkControl : AnalogControlScriptBase
    {
        /// <summary>
        /// Key for the display text of the outcome; it holds a dash until the script writes a
        /// result.
        /// </summary>
        private const string ResultKey = "ctrlBan_r";
        

        public CheckingBanPkControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Контроль'. ILS. Дискретный вход 'Запрет П/К'. Запрет режима 'Контроль'";
            Description = "Проверка невозможности перевода БРП в режим 'Контроль' при влючении 'Запрет П/К'";
            EstimatedTime = (TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(59)));
        }
        

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The selector is read once, so each later write copies back that same state with only
            // PcBan changed.
            var selector = await Ascd.Driver.GetIlsOutputSelector();
            selector.PcBan = EPkBanEnum.PkBanDisabled;
            await Ascd.Driver.SetIlsOutputSelector(s => s.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1);

            // Baseline check: with the ban disabled, self-test must succeed. If it does not, the
            // ban cannot be judged, so the script reports Error rather than Failed.
            var currentCircuit = await SetSelfTestMode(progress, CurrDevTypeEnum.CurrDevTypeMain);
            if (!currentCircuit)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                await SetStandbyMode(progress, CurrDevTypeEnum.CurrDevTypeMain);

                return ScriptResult.Error;
            }
            
            await SetStandbyMode(progress, CurrDevTypeEnum.CurrDevTypeMain);

            selector.PcBan = EPkBanEnum.PkBanEnabled;
            await Ascd.Driver.SetIlsOutputSelector(s => s.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1);

            // Passing means this attempt fails, because reaching self-test with the ban enabled is
            // a Failed result.
            var isSelfTest = await SetSelfTestMode(progress, CurrDevTypeEnum.CurrDevTypeMain);

            // The ban is cleared before standby, so the device is left with PcBan disabled on both
            // the passing and the failing path.
            selector.PcBan = EPkBanEnum.PkBanDisabled;
            await Ascd.Driver.SetIlsOutputSelector(s => s.GetInstance().copyFrom(selector.GetInstance()));
            await SetStandbyMode(progress, CurrDevTypeEnum.CurrDevTypeMain);
                
            ScriptResultsKeyValue[ResultKey] = new[] { !isSelfTest ? ScriptResultHalper.GetDisplayName(ScriptResult.Passed) : ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };

            return !isSelfTest ? ScriptResult.Passed : ScriptResult.Failed;
        }
    }
}

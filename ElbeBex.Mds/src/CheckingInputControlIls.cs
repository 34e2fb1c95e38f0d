/*
 * Checks that the 'Control' discrete input can put the unit into self-diagnosis. It needs a known
 * output channel and a Standby starting state, then sets the discrete to Breakdown, waits 0.75 s,
 * reads the state again and restores Normal. The state read after the change maps to a verdict
 * stored under ResultKey. A successful transition also sets Param.IsRruDiscreteOk, which
 * WriteChanges copies out together with the output channel.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using Net.Services.Gspn1;
using Net.Services.Gspn1.Cuba;
using NLog;
using System.Threading;
using Tormeno.Net.Desc;
using System.ComponentModel;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Mds;
using CommonKit;

namespace ElbeBex.Mds
{
    public class CheckingInputControlIls : ScriptBase
    {
        private const string ResultKey = "selftest_signal";
        public CheckingInputControlIls(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Контроль'. Переход посредством установки дискретного сигнала";
            Description = "Проверка возможности перевода БРП в режим самодиагностики посредством входного дискретного сигнала 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(9));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The state cannot be read without an output channel, so the result is Unknown and
            // ResultKey keeps its placeholder.
            if(!Param.RruOutputChannel.HasValue)
            {
                return ScriptResult.Unknown;
            }
            var stateBefore = await CheckRruStateIls(Param.RruOutputChannel.Value, 3.0, progress);
            // The check only counts when the unit starts from Standby; any other state returns
            // Unknown without touching the discrete.
            if(stateBefore != RruState.Standby)
            {
                return ScriptResult.Unknown;
            }

            await Drivers.MdsHelper.SetRruControlDiscreteIls(Ascd.Driver, EControlEnum.Breakdown, progress);
            await Wait(0.75);
            var state = await CheckRruStateIls(Param.RruOutputChannel.Value, 3.0, progress);
            // Normal is restored before the state is evaluated, so every case of the switch leaves
            // the discrete back at Normal.
            await Drivers.MdsHelper.SetRruControlDiscreteIls(Ascd.Driver, EControlEnum.Normal, progress);
            switch (state)
            {
                // Still Standby means setting the discrete had no effect.
                case RruState.Standby:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                    return ScriptResult.Failed;

                case RruState.Triggered:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                    return ScriptResult.Error;

                // Both test outcomes pass, because reaching either one shows the unit entered the
                // test mode; the self-test verdict itself is not judged here.
                case RruState.TestFail:
                case RruState.TestOk:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                    Param.IsRruDiscreteOk = true;
                    return ScriptResult.Passed;

                case RruState.Unknown:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                    return ScriptResult.Unknown;

                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
        }

        public override void WriteChanges(OutputParameters value)
        {
            // This class only ever sets IsRruDiscreteOk to true, so after a run that did not pass
            // it carries whatever Param held before.
            value.IsRruDiscreteOk = Param.IsRruDiscreteOk;
            value.RruOutputChannel = Param.RruOutputChannel;
        }
    }
}

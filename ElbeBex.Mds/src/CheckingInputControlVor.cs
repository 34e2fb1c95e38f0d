/*
 * Checks that the RRU can be put into self-test mode with the 'Control' discrete input. ScriptBody
 * requires the RRU to be in standby first, raises the discrete, waits, reads the state again and
 * lowers the discrete before scoring. The score goes to a single result key, and a pass also sets
 * Param.IsRruDiscreteOk, which WriteChanges passes on together with the output channel.
 */
using System;
using System.Collections.Generic;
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
    public class CheckingInputControlVor : ScriptBase
    {
        /// <summary>
        /// Only result key of this script; MakeDefautlScriptResult seeds it with a dash.
        /// </summary>
        const string ResultKey = "selftest_signal";

        public CheckingInputControlVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = @"Режим 'Контроль'. Переход посредством установки дискретного сигнала";
            Description = @"Проверка возможности перевода БРП в режим самодиагностики посредством входного дискретного сигнала 'Контроль'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(10));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Without a known RRU output channel the state cannot be read, so the result is
            // Unknown and the key keeps its dash.
            if (!Param.RruOutputChannel.HasValue)
            {
                return ScriptResult.Unknown;
            }

            // Получение начальной работоспособности
            var startState = await CheckRruState(Param.RruOutputChannel.Value, 3, progress, CurrDevTypeEnum.Vor);
            // A transition can only be judged from standby. Any other starting state ends the run
            // as Unknown before the discrete is changed.
            if (startState != RruState.Standby)
            {
                return ScriptResult.Unknown;
            }

            // Установка дискретного сигнала
            await MdsHelper.SetRruControlDiscrete(Ascd.Driver, EControlEnum.State1, progress);

            // Ожидание перехода в работоспособность
            await Wait(6, progress);

            // Получение конечной работоспособности
            var finallyState = await CheckRruState(Param.RruOutputChannel.Value, 3, progress, CurrDevTypeEnum.Vor);

            // The discrete is returned to State2 before the result is scored, so every scored
            // outcome leaves the RRU with the control signal removed.
            await MdsHelper.SetRruControlDiscrete(Ascd.Driver, EControlEnum.State2, progress);

            switch (finallyState)
            {
                // Still in standby after 6 seconds with the signal applied means the discrete had
                // no effect.
                case RruState.Standby:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                    return ScriptResult.Failed;
                case RruState.Triggered:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                    return ScriptResult.Error;
                // Reaching either test state shows that the mode switch happened. The self-test
                // verdict itself does not affect this check.
                case RruState.TestFail:
                case RruState.TestOk:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                    // Set only on a pass; on other outcomes Param keeps its earlier value, which
                    // WriteChanges then copies out.
                    Param.IsRruDiscreteOk = true;
                    return ScriptResult.Passed;
                case RruState.Unknown:
                    ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                    return ScriptResult.Unknown;
                // Any RruState value not handled above throws instead of producing a result.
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
            value.IsRruDiscreteOk = Param.IsRruDiscreteOk;
            value.RruOutputChannel = Param.RruOutputChannel;
        }
    }
}

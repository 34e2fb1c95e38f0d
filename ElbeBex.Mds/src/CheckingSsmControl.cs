/*
 * Checks that the RRU can be put into its 'Контроль' self-test mode by setting the SSM word, and
 * records the outcome in Param.IsRruSsmOk. ScriptBody needs five Param values, selects the RRU
 * input and kit, and makes sure the unit is in Standby. To reach Standby it escalates from
 * SetSelfTestModeSsm(false) to a full power cycle. It then requests self-test and expects the
 * state to change. WriteChanges copies those Param values, including the new flag, to the output
 * parameters.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Microsoft.Win32;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.DeviceBrowser;
using ElbeBex.View;
using ElbeBex.Mds.Drivers;
using NLog;
using Tormeno.Net.Desc;

namespace ElbeBex.Mds
{
    public class CheckingSsmControl : ScriptBase
    {
        #region Script result keys
        private const string ResultKey = "selftest_ssm";
        #endregion

        public CheckingSsmControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Контроль'. Переход посредством установки МЗС слова";
            Description = "Проверка возможности перевода БРП в режим самодиагностики посредством установки МЗС слова" +
                " в состояние 'Функциональный тест'";
            // 0 min + 14 s gives an estimate of 14 seconds.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(14));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // If any required value is missing, the script returns Unknown without touching
            // hardware and leaves IsRruSsmOk unchanged.
            if (!Param.RruOutputChannel.HasValue || !Param.RruInputSelection.HasValue
                || !Param.OutputKit.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Unknown.GetDisplayName() };
                return ScriptResult.Unknown;
            }

            await MdsHelper.SetRruInput(Ascd.Driver, Param.RruInputSelection.Value, progress);
            await MdsHelper.SetRruKit(Ascd.Driver, Param.OutputKit.Value, progress);

            var rst = await CheckRruState(Param.RruOutputChannel.Value, 3.0);

            // Self-test is only requested from Standby. The recovery steps are: clear the
            // self-test mode and wait one second, then power-cycle, then give up.
            if (rst != RruState.Standby)
            {
                progress("Приведение БРП в режим 'Работа'", null);
                await SetSelfTestModeSsm(false, Lib);
                await Wait(1.0);

                rst = await CheckRruState(Param.RruOutputChannel.Value, 3.0);
                if (RruState.Standby != rst)
                {
                    await MdsHelper.PowerOff(Ascd.Driver, progress);
                    await MdsHelper.PowerOn(Ascd.Driver, progress);

                    rst = await CheckRruState(Param.RruOutputChannel.Value, 3.0);
                    // If Standby is still not reached, the script returns Error without changing
                    // IsRruSsmOk.
                    if (rst != RruState.Standby)
                    {
                        progress("Не удалось перевести БРП в режим 'Работа'", null);
                        ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Error.GetDisplayName() };
                        return ScriptResult.Error;
                    }
                }
            }
            else
            {
                progress("Состояние БРП: 'Работа'", null);
            }

            progress("Приведение БРП в режим 'Контроль'", null);
            var result = await SetSelfTestModeSsm(true, Lib);
            // A false return means the mode could not be set, and it is graded Failed.
            if (!result)
            {
                progress("Не известен исправный вход БРП или № комплекта", null);
                progress("Не удалось привести БРП в режим 'Контроль'", null);
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Failed.GetDisplayName() };
                Param.IsRruSsmOk = false;
                return ScriptResult.Failed;
            }

            var dev = await CheckRruState(Param.RruOutputChannel.Value, 3.0);
            // Both TestFail and TestOk count as success, because only entry into the mode is
            // checked, not the self-test outcome.
            if (dev != RruState.TestFail && dev != RruState.TestOk)
            {
                progress("Не удалось перевести БРП в состояние 'Контроль'", null);
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Failed.GetDisplayName() };
                Param.IsRruSsmOk = false;
                return ScriptResult.Failed;
            }

            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResult.Passed.GetDisplayName() };
            Param.IsRruSsmOk = true;
            return ScriptResult.Passed;
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
        }

        /// <summary>
        /// Copies all five required values and the IsRruSsmOk flag set by ScriptBody.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
            value.SourceID = Param.SourceID;
            value.OutputKit = Param.OutputKit;
            value.RruOutputChannel = Param.RruOutputChannel;
            value.IsRruSsmOk = Param.IsRruSsmOk;
            value.AscdOutputSelection = Param.AscdOutputSelection;
            value.RruInputSelection = Param.RruInputSelection;
        }
    }
}

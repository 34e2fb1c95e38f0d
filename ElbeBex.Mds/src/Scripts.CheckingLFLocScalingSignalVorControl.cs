/*
 * Records the DC level and the ripple of the signal selected by the CourseAndMark commutation on
 * oscilloscope channel 1, first in standby mode and then in self-test mode. Each period reads the
 * mean with DC coupling and vertical scale 5. It then switches to AC coupling and vertical scale
 * 0.2 to read the peak-to-peak ripple, publishing a waveform after each reading. The four values
 * are stored as formatted strings with no limits checked, so any run that gets through both mode
 * changes returns Passed. A failed mode change returns Error and leaves the placeholders in place.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using NLog;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public class CheckingLFLocScalingSignalVorControl : AnalogControlScriptBase
    {
        /// <summary>
        /// ResultKey holds the overall verdict. The four other keys each hold one formatted value,
        /// with no verdict.
        /// </summary>
        const string ResultKey = "LFnLt_r";
        const string LFMNResultKey = "LFnLt_mn";
        const string LFMNPResultKey = "LFnLt_mnp";
        const string LFMXResultKey = "LFnLt_mx";
        const string LFMXPResultKey = "LFnLt_mxp";

        /// <summary>
        /// Waveform labels, which also get Dash placeholder entries.
        /// </summary>
        const string TestLocNOff = "Test_LocN_OFF";
        const string TestLocNOffPuls = "Test_LocN_OFF_PULS";
        const string TestLocNOn = "Test_LocN_ON";
        const string TestLocNOnPuls = "Test_LocN_ON_PULS";

        public CheckingLFLocScalingSignalVorControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. VOR. Аналоговый выход 'НЧ нормирующий Курсовой'";
            Description = "Проверка наличия сигнала 'НЧ нормирующий Курсовой' в режиме 'Контроль'";

            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(51));
        }
        public override void WriteChanges(OutputParameters value)
        {
        }
        /// <summary>
        /// Placeholders for every key; they stay in place when a mode change fails.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(LFMNResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(LFMNPResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(LFMXResultKey, new string[] { Dash });
            ScriptResultsKeyValue.Add(LFMXPResultKey, new string[] { Dash });

            ScriptResultsKeyValue.Add(TestLocNOff, new string[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOffPuls, new string[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOn, new string[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOnPuls, new string[] { Dash });
        }
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            #region first period
            // The scope is set to DC coupling before standby is entered, so the mean reading
            // includes the DC part of the signal.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Dc, TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ChannelEnum.Ch1, 0.010, 0, 5, 0);
            await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.CourseAndMark, progress);
            // A failed mode change stops the script before any reading is taken.
            if (!await SetStandbyMode(progress))
                return ScriptResult.Error;
            await Wait(2, progress);

            var mean_min = await Oscilloscope.Driver.GetMean(ChannelEnum.Ch1);
            progress(string.Format("НЧ нормирующий Курсовой. Уровень, мин.: {0}", GetStringValue(mean_min, 2)));
            var wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestLocNOff);

            // Switching to AC coupling with a finer vertical scale leaves only the ripple on top
            // of the DC level for the peak-to-peak reading.
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);
            await Wait(1);
            var pkpk_min = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            progress(string.Format("НЧ нормирующий Курсовой. Пульсации, мин.: {0}", GetStringValue(pkpk_min, 2)));
            wave = await Oscilloscope.Driver.GetWaveFormData();

            PublishWaveData(wave, TestLocNOffPuls);
            #endregion
            #region second period
            // The first period's DC setup is restored before self-test mode, so both mean readings
            // are taken under the same scope settings.
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Dc);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);
            // If this fails, the first-period values are not written even though their waveforms
            // were already published, because all values are stored only at the end.
            if (!await SetSelfTestMode(progress))
                return ScriptResult.Error;
            await Wait(5, progress);
            var mean_max = await Oscilloscope.Driver.GetMean(ChannelEnum.Ch1);
            progress(string.Format("НЧ нормирующий Курсовой. Уровень, макс.: {0}", GetStringValue(mean_max, 2)));
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestLocNOn);

            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);
            await Wait(1);
            var pkpk_max = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            progress(string.Format("НЧ нормирующий Курсовой. Пульсации, макс.: {0}", GetStringValue(pkpk_max, 2)));
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestLocNOnPuls);
            #endregion

            // All four values are written together here, only after both periods have completed.
            ScriptResultsKeyValue[LFMNResultKey] = new string[] { GetStringValue(mean_min, 2) };
            ScriptResultsKeyValue[LFMNPResultKey] = new string[] { GetStringValue(pkpk_min, 2) };
            ScriptResultsKeyValue[LFMXResultKey] = new string[] { GetStringValue(mean_max, 2) };
            ScriptResultsKeyValue[LFMXPResultKey] = new string[] { GetStringValue(pkpk_max, 2) };
            // The result of this return to standby is ignored, and the verdict is Passed
            // regardless.
            await SetStandbyMode(progress);
            ScriptResultsKeyValue[ResultKey] = new string[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };

            return ScriptResult.Passed;
        }
    }
}

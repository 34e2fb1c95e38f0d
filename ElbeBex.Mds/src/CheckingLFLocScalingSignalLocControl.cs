/*
 * Records the level and ripple of the Loc normalizing LF output with the device in standby and
 * then in self-test, reading channel 1 of the oscilloscope each time. For each state it first
 * reads the mean with DC coupling at vertical scale 5, then switches to AC coupling at scale 0.2
 * to read peak-to-peak ripple, publishing a waveform for each reading. The four readings are only
 * stored as formatted strings with no limits checked, so the script returns Passed whenever both
 * mode switches succeed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using CommonKit;
using ElbeBex.Mds.Drivers;
using ElbeBex.Core;

namespace ElbeBex.Mds
{
	public class CheckingLFLocScalingSignalLocControl : AnalogControlScriptBase
    {
		#region Member variables	
		/// <summary>
		/// The four measurement keys hold a single formatted value without a verdict; the
		/// Test_LocN_* keys name the published waveforms.
		/// </summary>
		private const string LFMNResultKey = "LFnLt_mn";
		private const string LFMNPResultKey = "LFnLt_mnp";
		private const string LFMXResultKey = "LFnLt_mx";
		private const string LFMXPResultKey = "LFnLt_mxp";
        private const string TestLocNOff = "Test_LocN_OFF";
        private const string TestLocNOffPuls = "Test_LocN_OFF_PULS";
        private const string TestLocNOn = "Test_LocN_ON";
        private const string TestLocNOnPuls = "Test_LocN_ON_PULS";
        #endregion

        #region Constructors
        public CheckingLFLocScalingSignalLocControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. Loc. Аналоговый выход 'НЧ нормирующий Курсовой'";
            Description = "Проверка наличия сигнала 'НЧ нормирующий Курсовой' в режиме 'Контроль'";
			EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(0));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }
        #endregion

        /// <summary>
        /// Every key starts as Dash, which stays visible if a mode switch fails, since results are
        /// written only at the end.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(LFMNResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMNPResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXPResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOff, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOffPuls, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOn, new[] { Dash });
            ScriptResultsKeyValue.Add(TestLocNOnPuls, new[] { Dash });
        }

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Oscilloscope setup and ILS commutation happen before the standby switch here, so a
            // failed switch returns Error with the channel already configured.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Dc, Drivers.TriggerMode.Auto);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 5);

            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, Net.Services.ASCD.EIlsCommutationEnum.nch, progress);
            // This script has no overall result key; a failed switch is reported only through the
            // returned Error.
            if (!await SetStandbyMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.Loc))
                return ScriptResult.Error;

            await Wait(2, progress);
            var mean_min = await Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Уровень, мин.: {GetStringValue(mean_min, 2)}");

            var wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, TestLocNOff);

            // AC coupling removes the DC level measured above and the finer scale 0.2 resolves the
            // ripple; the one-second wait comes after the change and before the reading.
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);
            await Wait(1, null);
            var pkpk_min = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Пульсации, мин.: {GetStringValue(pkpk_min, 2)}");

            var waveP = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(waveP, TestLocNOffPuls);

            // DC coupling and scale 5 are restored before self-test so the maximum level is read
            // with the same setup as the minimum.
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Dc);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);

            if (!await SetSelfTestMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.Loc))
                return ScriptResult.Error;

            await Wait(5, progress);
            var mean_max = await Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Уровень, макс.: {GetStringValue(mean_max, 2)}");

            var waveN = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(waveN, TestLocNOn);

            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);
            await Wait(1, null);
            var pkpk_max = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Пульсации, макс.: {GetStringValue(pkpk_max, 2)}");

            var wavePN = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wavePN, TestLocNOnPuls);

            // All values are written together only after the last reading, so an Error return
            // leaves every measurement key at Dash.
            ScriptResultsKeyValue[LFMNResultKey] = new[] { GetStringValue(mean_min, 2) };
            ScriptResultsKeyValue[LFMNPResultKey] = new[] { GetStringValue(pkpk_min, 2) };
            ScriptResultsKeyValue[LFMXResultKey] = new[] { GetStringValue(mean_max, 2) };
            ScriptResultsKeyValue[LFMXPResultKey] = new[] { GetStringValue(pkpk_max, 2) };

            // The result of this final standby switch is ignored, and the channel stays at AC
            // coupling and scale 0.2 afterwards.
            await SetStandbyMode(progress, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.Loc);

            // Passed is returned whatever the four readings are.
            return ScriptResult.Passed;
        }

    }
}

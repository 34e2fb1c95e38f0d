/*
 * Reads the level and the ripple of one analog output in standby and then in self test for the GP
 * device type, using the oscilloscope. For each state, the mean is read with DC coupling, then the
 * coupling is switched to AC at a finer vertical scale and the peak-to-peak ripple is read. Each
 * reading is published as a waveform. All four numbers are stored without limits being applied. A
 * run that gets through both mode switches always returns Passed. If either switch fails, Error is
 * returned and every key keeps its dash.
 */
namespace ElbeBex.Mds
{
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Threading.Tasks;
    using CommonKit;
    using Drivers;
    using Net.Services.ASCD;
    using Net.Services.Gspn1.Cuba;

    /// <summary>
    /// Сценарий 'Режим Контроль. Аналоговый выход НЧ нормирующий Глиссадный'.
    /// </summary>
    public class CheckingLFGPScalingSignalGPControl : AnalogControlScriptBase
    {
        /// <summary>
        /// These four keys receive the mean levels and ripple values from ScriptBody.
        /// </summary>
        private const string LFMNResultKey = "LFnGt_mn";

        private const string LFMNPResultKey = "LFnGt_mnp";

        private const string LFMXResultKey = "LFnGt_mx";

        private const string LFMXPResultKey = "LFnGt_mxp";

        /// <summary>
        /// Each name labels one published capture: DC level and AC ripple, in each of the two
        /// states.
        /// </summary>
        private const string TestGPNOff = "Test_GPN_OFF";

        private const string TestGPNOffPuls = "Test_GPN_OFF_PULS";

        private const string TestGPNOn = "Test_GPN_ON";

        private const string TestGPNOnPuls = "Test_GPN_ON_PULS";

        /// <summary>
        /// Инициализирует новый экземпляр класса <see cref="CheckingLFGPScalingSignalGPControl"/>.
        /// </summary>
        /// <param name="service">Сервис ASCD.</param>
        /// <param name="lib">Библиотека исполняемых устройств.</param>
        /// <param name="sequenceNumber">Порядковый номер скрипта.</param>
        /// <param name="myDependencies">Список зависимостей.</param>
        public CheckingLFGPScalingSignalGPControl(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            this.Name = "Режим 'Контроль'. GP. Аналоговый выход 'НЧ нормирующий Глиссадный'";
            this.Description = "Проверка наличия сигнала 'НЧ нормирующий Глиссадный' в режиме 'Контроль'";
            this.EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(50));
        }

        /// <summary>
        /// Сохраняет изменения.
        /// </summary>
        /// <param name="value">Параметры.</param>
        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// The defaults are two-element arrays. ScriptBody later replaces each with a one-element
        /// array holding only the formatted value.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            this.ScriptResultsKeyValue.Add(LFMNResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFMNPResultKey, new[] { Dash, Dash });

            this.ScriptResultsKeyValue.Add(LFMXResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFMXPResultKey, new[] { Dash, Dash });

            this.ScriptResultsKeyValue.Add(TestGPNOff, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestGPNOffPuls, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestGPNOn, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestGPNOnPuls, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Unlike the control-signal check, the commutation (ON_3) is set here before the
            // device mode, and the mode calls pass CurrDevTypeEnum.GP.
            await TektronixDriverHelper.SetCommonParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Dc, TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 5, 0);
            await MdsHelper.SetOscilloscopeIls(this.Ascd.Driver, EIlsCommutationEnum.ON_3, progress);

            // As in the control script, the result of the mode switch is checked here, so
            // measurements do not go ahead if it failed.
            if (!await this.SetStandbyMode(progress, CurrDevTypeEnum.GP))
            {
                // An early return leaves every result key at its default dash.
                return ScriptResult.Error;
            }

            await this.Wait(2, progress);
            // The mean is read while the channel is still DC coupled, so it reflects the output
            // level.
            double mean_min = await this.Oscilloscope.Driver.GetMean(ChannelEnum.Ch1);
            progress.Invoke(string.Format("НЧ нормирующий Глиссадный. Уровень, мин.: {0}", GetStringValue(mean_min, 2)));

            var wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, TestGPNOff);

            // AC coupling at scale 0.2 isolates the ripple, and the 1 s wait lets the reading
            // settle before the peak-to-peak is taken.
            await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);

            await this.Wait(1);
            double pkpk_min = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            progress.Invoke(string.Format("НЧ нормирующий Глиссадный. Пульсации, мин.: {0}", GetStringValue(pkpk_min, 2)));

            wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, TestGPNOffPuls);

            // The channel is returned to DC coupling at scale 5 before self test, so the second
            // mean is read with the same coupling as the first.
            await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Dc);
            await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);
            // A failure here also returns Error. The readings taken in standby are not stored,
            // because the result keys are written only after all four readings.
            if (!await this.SetSelfTestMode(progress, CurrDevTypeEnum.GP))
            {
                return ScriptResult.Error;
            }

            await this.Wait(5, progress);
            double mean_max = await this.Oscilloscope.Driver.GetMean(ChannelEnum.Ch1);
            progress.Invoke(string.Format("НЧ нормирующий Глиссадный. Уровень, макс.: {0}", GetStringValue(mean_max, 2)));

            wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, TestGPNOn);

            await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);

            await this.Wait(1);
            double pkpk_max = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
            progress.Invoke(string.Format("НЧ нормирующий Глиссадный. Пульсации, макс.: {0}", GetStringValue(pkpk_max, 2)));

            wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, TestGPNOnPuls);

            // Values are stored with no pass or fail check, so the outcome of this script does not
            // depend on them.
            this.ScriptResultsKeyValue[LFMNResultKey] = new[] { GetStringValue(mean_min, 2) };
            this.ScriptResultsKeyValue[LFMNPResultKey] = new[] { GetStringValue(pkpk_min, 2) };

            this.ScriptResultsKeyValue[LFMXResultKey] = new[] { GetStringValue(mean_max, 2) };
            this.ScriptResultsKeyValue[LFMXPResultKey] = new[] { GetStringValue(pkpk_max, 2) };

            // The result of this final switch to standby is not checked, and Passed is returned in
            // either case.
            await this.SetStandbyMode(progress, CurrDevTypeEnum.GP);

            return ScriptResult.Passed;
        }
    }
}

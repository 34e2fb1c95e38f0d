/*
 * Measures one analog output of the device twice, first with the RF generator off and then with it
 * on at the frequency taken from ArincWord033. Each time it reads the channel 1 DC mean and then
 * the AC peak-to-peak ripple, and publishes a waveform for every reading. The four values, rounded
 * to two decimals, replace the dash defaults only after all measurements finish. Then the
 * generator is powered down and the commutation is returned to standby.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    public class OperateGPLFGPScalingSignal : ScriptBase
    {
        /// <summary>
        /// Result keys for the two means and two peak-to-peak readings. Each key holds a
        /// one-element array.
        /// </summary>
        private const string LFMNResultKey = "LFnGw_mn";
        private const string LFMNPResultKey = "LFnGw_mnp";
        private const string LFMXResultKey = "LFnGw_mx";
        private const string LFMXPResultKey = "LFnGw_mxp";

        /// <summary>
        /// These keys label the published waveforms. ScriptBody never reassigns them in
        /// ScriptResultsKeyValue, so there they keep their dash default.
        /// </summary>
        private const string OperateGPNOff = "Operate_GPN_OFF";
        private const string OperateGPNOffPuls = "Operate_GPN_OFF_PULS";
        private const string OperateGPNOn = "Operate_GPN_ON";
        private const string OperateGPNOnPuls = "Operate_GPN_ON_PULS";

        public OperateGPLFGPScalingSignal(Drivers.IAscdComplexService service,
            global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. GP. Аналоговый выход 'НЧ нормирующий Глиссадный'";
            Description = "Проверка наличия сигнала 'НЧ нормирующий Глиссадный' в режиме 'Работа'";
            // The body's own waits add up to 11 seconds (2+1+1+5+1+1). The rest of the 50-second
            // estimate covers instrument calls.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(50));
        }

        /// <summary>
        /// This script writes no output parameters.
        /// </summary>
        public override void WriteChanges(OutputParameters value) { }

        /// <summary>
        /// Seeds every key with Dash, so a run that returns early, such as on the standby failure,
        /// reports dashes instead of stale values.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(LFMNResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMNPResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXPResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(OperateGPNOff, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateGPNOffPuls, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateGPNOn, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateGPNOnPuls, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(System.Threading.CancellationToken cancel,
            ProgressCallback progress)
        {
            // The instruments are prepared before standby mode is requested: generator defaults,
            // standby commutation, channel 1 set to DC coupling and positioned, and the
            // oscilloscope routed to the GP standby path.
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Gp, progress, PublishGeneratorData);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, Drivers.ChannelEnum.Ch1, CouplingEnum.Dc,
                TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, Drivers.ChannelEnum.Ch1, 0.01,
                0, 5, 0);
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, EIlsCommutationEnum.GPOnStb, progress);

            // If standby mode cannot be set, no measurement is taken and every result stays a
            // dash.
            if (!await SetStandbyMode(progress, CurrDevTypeEnum.Gp))
                return ScriptResult.Error;
            // Settles for 2 seconds before reading the RF-off level.
            await Wait(2, progress);
            var mean_min = await Oscilloscope.Driver.GetMean(Drivers.ChannelEnum.Ch1, true);
            progress(string.Format("НЧ нормирующий Глиссадный. Уровень, мин.: {0}", GetStringValue(mean_min, 2)), null);
            var wf1 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wf1, OperateGPNOff);

            await Oscilloscope.Driver.SetCoupling(Drivers.ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(Drivers.ChannelEnum.Ch1, 0.2);
            await Wait(1, null);
            var pkpk_min = await Oscilloscope.Driver.GetPkPk(Drivers.ChannelEnum.Ch1, true);
            progress(string.Format("НЧ нормирующий Глиссадный. Пульсации, мин.: {0}", GetStringValue(pkpk_min, 2)), null);
            var wf2 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wf2, OperateGPNOffPuls);
            await Oscilloscope.Driver.SetCoupling(Drivers.ChannelEnum.Ch1, CouplingEnum.Dc);
            await Oscilloscope.Driver.SetVerticalScale(Drivers.ChannelEnum.Ch1, 5);

            var gpWord = new ArincWord033(Lib);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.GP, progress);
            await Wait(1, progress);
            await Gspn1AscdHelper.SetFrequency(Generator.Driver, gpWord.GPFrequence, progress, PublishGeneratorData);
            await Gspn1AscdHelper.SetGpPower(Generator.Driver, 1000, progress, PublishGeneratorData);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            // A longer 5-second settle follows RF on before the RF-on mean is read.
            await Wait(5, progress);
            var mean_max = await Oscilloscope.Driver.GetMean(Drivers.ChannelEnum.Ch1, true);
            progress(string.Format("НЧ нормирующий Глиссадный. Уровень, макс.: {0}", GetStringValue(mean_max, 2)), null);
            var wf3 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wf3, OperateGPNOn);
            await Oscilloscope.Driver.SetCoupling(Drivers.ChannelEnum.Ch1, CouplingEnum.Ac);
            await Oscilloscope.Driver.SetVerticalScale(Drivers.ChannelEnum.Ch1, 0.2);
            await Wait(1, null);
            var pkpk_max = await Oscilloscope.Driver.GetPkPk(Drivers.ChannelEnum.Ch1, true);
            progress(string.Format("НЧ нормирующий Глиссадный. Пульсации, макс.: {0}", GetStringValue(pkpk_max, 2)), null);
            var wf4 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wf4, OperateGPNOnPuls);

            // Results are written only after all four readings succeed, each formatted with two
            // decimals as in the progress messages.
            ScriptResultsKeyValue[LFMNResultKey] = new[] { GetStringValue(mean_min, 2) };
            ScriptResultsKeyValue[LFMNPResultKey] = new[] { GetStringValue(pkpk_min, 2) };
            ScriptResultsKeyValue[LFMXResultKey] = new[] { GetStringValue(mean_max, 2) };
            ScriptResultsKeyValue[LFMXPResultKey] = new[] { GetStringValue(pkpk_max, 2) };

            // Teardown lowers generator power, switches RF off, returns the commutation to standby
            // and turns the generator off. The script then returns Passed without comparing the
            // readings to any limit.
            await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(1, progress);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);
            await GeneratorOff(progress);
            return ScriptResult.Passed;
        }
    }
}

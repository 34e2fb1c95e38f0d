namespace ElbeBex.Mds
{
    using ElbeBex.Mds.Drivers;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Numerics;
    using System.Threading;
    using System.Threading.Tasks;

    using Net.Services.ASCD;

    public class CheckingLFLocSignalVorControl : AnalogControlScriptBase
    {
        private const string ResultKey = "LFLt_r";
        private const string LFLNResultKey = "LFLt_n";
        private const string LFLNMResultKey = "LFLt_nm";
        private const string LFLSResultKey = "LFLt_s";
        private const string LFLSMResultKey = "LFLt_sm";
        private const string LFLFMResultKey = "LFLt_fm";
        private const string TestLocOff = "Test_Loc_OFF";
        private const string TestLocOffAvg = "Test_Loc_OFF_AVG";
        private const string TestLocOn = "Test_Loc_ON";
        private const string TestLocOnAvg = "Test_Loc_ON_AVG";

        public CheckingLFLocSignalVorControl(IAscdComplexService service, Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            this.Name = "Режим 'Контроль'. VOR. Аналоговый выход 'НЧ Курсовой'";
            this.Description = "Проверка наличия сигнала 'НЧ Курсовой' в режиме 'Контроль'";
            this.EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(52));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Описание параметров в консоли
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            this.ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            this.ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });
            this.ScriptResultsKeyValue.Add(TestLocOff, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestLocOffAvg, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestLocOn, new[] { Dash });
            this.ScriptResultsKeyValue.Add(TestLocOnAvg, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, CommonKit.ProgressCallback progress)
        {
            if (!await this.SetStandbyMode(progress)) {

                this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            await TektronixDriverHelper.SetCommonParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Ac, TriggerMode.Auto);
            await TektronixDriverHelper.SetPositionParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 0.2);
            await ElbeBex.Mds.Drivers.MdsHelper.SetOscilloscopeVor(this.Ascd.Driver, EVorCommutationEnum.Osc2,progress);

            await this.Wait(1, progress);
            double pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);

            DeviceWaveFormDataArgs wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, CheckingLFLocSignalVorControl.TestLocOff);
            await this.Wait(3);
            MathHelper.Averaging(wave.WaveFormData, 5, 10);  
            var pkpkAver  = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            if (pkpkAver > 0.5)
            {
                await this.Wait(3, progress); pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);
                wave = await this.Oscilloscope.Driver.GetWaveFormData();
                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }
            this.PublishWaveData(wave, CheckingLFLocSignalVorControl.TestLocOffAvg);
            await this.Wait(3);
            if (pkpkAver <= 0.5) 
            {
                progress("'НЧ Курсовой': сигнал не обнаружен");
                this.ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Курсовой': обнаружен сигнал. ");
                this.ResultCollection.Add(ScriptResult.Failed);
            }
            
            progress($"'НЧ Курсовой': амплитуда {Math.Round(pkpk,digits: 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Курсовой': амплитуда (усреднение) {Math.Round(pkpkAver,digits: 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В");

            this.ScriptResultsKeyValue[LFLNMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName( this.ResultCollection.Last()) };
            this.ResultCollection.Add(pkpk < 1.7 ? ScriptResult.Passed : ScriptResult.Failed);
            this.ScriptResultsKeyValue[LFLNResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(this.ResultCollection.Last()) };

            if (!await this.SetSelfTestMode(progress))
            {
                this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }
            await this.Wait(5, progress); pkpk = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1);

            wave = await this.Oscilloscope.Driver.GetWaveFormData();
            this.PublishWaveData(wave, CheckingLFLocSignalVorControl.TestLocOn);
            await this.Wait(3);
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            this.PublishWaveData(wave, CheckingLFLocSignalVorControl.TestLocOnAvg);
            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            var frequency = MathHelper.GetFrequence(wave);
            if (pkpkAver >= 0.17 && pkpkAver <= 0.5)
            {
                this.ResultCollection.Add(ScriptResult.Passed);
                progress("'НЧ Курсовой': обнаружен сигнал.");
            }
            else 
            {
                this.ResultCollection.Add(ScriptResult.Failed);
                progress($"'НЧ Курсовой': низкая амплитуда сигнала или сигнал отсутствует.");
            }

            this.ScriptResultsKeyValue[LFLSMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(this.ResultCollection.Last()) };
            progress($"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Курсовой': амплитуда модулирующего сигнала {Math.Round(pkpkAver, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Курсовой': частота модулирующего сигнала: { Math.Round(frequency, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture)} Гц");
            this.ResultCollection.Add(pkpk < 0.65 || pkpk > 1.0 ? ScriptResult.Failed : ScriptResult.Passed);
            this.ScriptResultsKeyValue[LFLSResultKey] = new[] { Math.Round(pkpk,2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(this.ResultCollection.Last()) };

            this.ResultCollection.Add(frequency > 31.5 || frequency < 28.5 ? ScriptResult.Failed : ScriptResult.Passed);
            this.ScriptResultsKeyValue[LFLFMResultKey] = new[] { Math.Round(frequency, 2).ToString("F2", System.Globalization.CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(this.ResultCollection.Last()) };

            this.ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(this.GetMinResult()) };

          await  this.SetStandbyMode(progress);
            return this.GetMinResult();
        }
    }
}

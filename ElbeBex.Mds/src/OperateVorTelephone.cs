/*
 * Checks the analogue telephone output in operating mode with an oscilloscope, once with the
 * signal generator disconnected and once with it feeding a signal. After generator defaults and
 * scope set-up, the device is put in standby and the quiet peak-to-peak level is measured. Next
 * the scope is rescaled, the generator is switched to LocCuba with frequency, VOR power, ID and RF
 * set, and amplitude and frequency are measured after a settle. Each check appends a verdict to
 * ResultCollection and writes a value/verdict pair under its key, and both waveforms are
 * published. The generator is then turned down and disconnected before the overall result is
 * stored and returned.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class OperateVorTelephone : ScriptBase
    {
        /// <summary>
        /// Each per-check key holds a two-cell entry (formatted value, verdict). ResultKey holds
        /// the overall verdict, and the two Operate_Tel keys name the published waveforms.
        /// </summary>
        private const string ResultKey = "TLFw_r";
        private const string TLFOffResultKey = "TLFw_off";
        private const string TLFAmpResultKey = "TLFw_on";
        private const string TLFFreqResultKey = "TLFw_frq";
        private const string OperateTelOff = "Operate_Tel_OFF";
        private const string OperateTelOn = "Operate_Tel_ON";

        public OperateVorTelephone(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. VOR. Аналоговый выход 'Телефон'";
            Description =
                "Проверка наличия сигнала 'Телефон' в режиме 'Работа'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(36));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            ScriptResultsKeyValue.Add(TLFOffResultKey, new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(TLFAmpResultKey, new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(TLFFreqResultKey, new[] {Dash, Dash});
            ScriptResultsKeyValue.Add(OperateTelOff, new[] {Dash});
            ScriptResultsKeyValue.Add(OperateTelOn, new[] {Dash});
        }


        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            const ChannelEnum channel = ChannelEnum.Ch1;

            await Gspn1AscdHelper.SetDefaults(
                Generator.Driver,
                CurrDevTypeEnum.VorLocMain,
                progress, PublishGeneratorData);

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.None, progress);
            // Channel 1 is set to AC coupling and auto trigger, so the scope acquires a trace even
            // when no edge arrives, as happens with the generator disconnected.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac,
                TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 500 * 1e-6, 0, 100 * 1e-3,
                0);

            await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.Off, progress);
            await SetStandbyMode(progress, CurrDevTypeEnum.VorLocStandart);
            // The 2 s wait after entering standby comes before the quiet reading is taken.
            await Wait(2, progress);
            double pkpkOff = await Oscilloscope.Driver.GetPkPk(channel, true);
            progress($"Телефон. Амплитуда, генератор отключен.: {GetStringValue(pkpkOff, 2)}");
            // The quiet check passes only when the peak-to-peak reading is below 0.3; for example,
            // 0.12 passes and 0.30 fails.
            ResultCollection.Add(pkpkOff < 0.3 ? ScriptResult.Passed : ScriptResult.Failed);
            // Last() reads the verdict that was just added, so this assignment must stay directly
            // after its matching Add.
            ScriptResultsKeyValue[TLFOffResultKey] = new[]
                {GetStringValue(pkpkOff, 2), ResultCollection.Last().GetDisplayName()};
            DeviceWaveFormDataArgs waveFormOff = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(waveFormOff, OperateTelOff);

            // Before the generator is connected, the scope switches to a larger vertical scale and
            // normal edge triggering at level 2, so acquisitions wait for the signal to cross that
            // level.
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);
            await Oscilloscope.Driver.SetHorizontalPosition(0);
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
            await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerLevel(2);


            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.LocCuba, progress);
            await Wait(1, progress);
            await Gspn1AscdHelper.SetFrequency(Generator.Driver, 108, progress, PublishGeneratorData);

            await Gspn1AscdHelper.SetVorPower(Generator.Driver, 1000, progress, PublishGeneratorData);

            // The ID configuration is read, changed and written back. The same object is reused at
            // teardown to switch ID off, so its other fields are written back with the values read
            // here.
            ConfID_Loc_Vor_Sp50Loc id = await Generator.Driver.GetId();
            id.ID = ETurnOnOffEnum.ON;
            await Generator.Driver.SetId(id);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            
            // After a 5 s settle, amplitude and frequency are taken together from a single
            // measurement call.
            await Wait(5, progress);
            var meaz = await Oscilloscope.Driver.GetMeasurment(channel,
                new[] {MeasType.PK2PK, MeasType.FREQUENCY}, true);
            progress($"Телефон. Амплитуда: {GetStringValue(meaz[MeasType.PK2PK], 2)}");
            progress($"Телефон. Частота: {GetStringValue(meaz[MeasType.FREQUENCY], 2)}");

            // Amplitude passes between 10 and 25 inclusive; for example, 9.9 fails and 25 passes.
            ResultCollection.Add(meaz[MeasType.PK2PK] <= 25 && meaz[MeasType.PK2PK] >= 10
                ? ScriptResult.Passed
                : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFAmpResultKey] = new[]
                {GetStringValue(meaz[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName()};

            // Frequency passes between 1000 and 1040 inclusive; for example, 1025 passes and 1041
            // fails.
            ResultCollection.Add(meaz[MeasType.FREQUENCY] <= 1040 && meaz[MeasType.FREQUENCY] >= 1000
                ? ScriptResult.Passed
                : ScriptResult.Failed);
            ScriptResultsKeyValue[TLFFreqResultKey] = new[]
                {GetStringValue(meaz[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName()};

            DeviceWaveFormDataArgs waveFormOn = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(waveFormOn, OperateTelOn);
            
            
            // Teardown lowers generator power, turns ID and RF off, and restores the None
            // commutation that was set at the start.
            await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
            // Отключение генератора
            id.ID = ETurnOnOffEnum.OFF;
            await Generator.Driver.SetId(id);
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(1, progress);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.None, progress);

            // The stored summary and the return value both come from GetMinResult, with no new
            // entries added between the two calls.
            ScriptResultsKeyValue[ResultKey] = new[] {GetMinResult().GetDisplayName()};

            return GetMinResult();
        }
    }
}

/*
 * Checks the analog 'НЧ Глиссадный' output with the oscilloscope in two phases: first with the
 * generator switched out, where no signal should be seen, then with RF on at the glide-slope
 * frequency, where the amplitude and the modulation frequency must fall within limits. ScriptBody
 * sets up ASCD cyclic sending of word 033, the generator defaults, the commutation and
 * oscilloscope channel 1. It then captures raw and averaged waveforms, publishes them under the
 * wave keys and judges each reading. Every check appends to ResultCollection and writes a value
 * and verdict pair under a key that MakeDefautlScriptResult pre-seeds with dashes.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка наличия сигнала ''НЧ Глиссадный'' с помощью осциллографа 
    /// и рассчёт автоматической регулировки усиления.
    /// </summary>
    public class OperateGPLFGPSignal : ScriptBase
    {
        /// <summary>
        /// Summary key with a single display string. It gets the GetMinResult verdict at the end of
        /// ScriptBody, or Error when a precondition fails.
        /// </summary>
        private const string ResultKey = "LFGw_r";       

        /// <summary>
        /// Each of the five keys from here on holds a pair: the value formatted with two decimals
        /// and its verdict. LFGw_n and LFGw_nm hold the instrument and averaged peak-to-peak with
        /// RF off, LFGw_s and LFGw_sm the same with RF on, and LFGw_fm holds the modulation
        /// frequency.
        /// </summary>
        private const string LFLNResultKey = "LFGw_n";   

        private const string LFLNMResultKey = "LFGw_nm"; 

        private const string LFLSResultKey = "LFGw_s";

        private const string LFLSMResultKey = "LFGw_sm"; 

        private const string LFLFMResultKey = "LFGw_fm"; 

        #region Расшифровка кодов теста

        /// <summary>
        /// These four keys are passed to PublishWaveData for the raw and averaged trace of each
        /// phase.
        /// </summary>
        private const string OperateGPOff = "Operate_GP_OFF";             // Сигнал с осциллографа без напряжения модулирующего сигнала

        private const string OperateGPOffAvg = "Operate_GP_OFF_AVG";            // Осциллограмма без напряжения модулирующего сигнала после обработки (усреднения)

        private const string OperateGPOn = "Operate_GP_ON";              // Сигнал с осциллографа с модуляцией

        private const string OperateGPOnAvg = "Operate_GP_ON_AVG";            // Осциллограмма с модуляцией сигнала после обработки (усреднения)

        #endregion   

           
        public OperateGPLFGPSignal(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. GP. Аналоговый выход 'НЧ Глиссадный'";
            Description = "Проверка наличия сигнала 'НЧ Глиссадный' в режиме 'Работа'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(51));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every key with one dash per slot, so the report keeps a placeholder for any check
        /// that is never reached, for instance after an early Error return.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(OperateGPOff, new[] { Dash });          
            ScriptResultsKeyValue.Add(OperateGPOffAvg, new[] { Dash });       
            ScriptResultsKeyValue.Add(OperateGPOn, new[] { Dash });          
            ScriptResultsKeyValue.Add(OperateGPOnAvg, new[] { Dash });            
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            const ChannelEnum channel = ChannelEnum.Ch1;
            // Both values are dereferenced with .Value below, so the script stops with Error
            // before touching any instrument if either is missing.
            if (!Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                progress("Нет рабочих выходом АСКД или нарушено назначение комплектов");
                return ScriptResult.Error;
            }

            //Переводим генератор в режим калибровки
            var generatorSb =
                await SetStandbyMode(progress, CurrDevTypeEnum.Calibration);
            // If the switch to standby fails, the script returns Error without configuring the
            // ASCD, the generator or the oscilloscope.
            if (!generatorSb)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                return ScriptResult.Error;
            }

            // The same word is reused later: its GPFrequence supplies the generator frequency for
            // the RF-on phase.
            var word033 = new ArincWord033(Lib) { SourceId = Param.SourceID.Value };

            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Calibration, progress, PublishGeneratorData);

            // For the first phase the generator stays switched out, so the first captures are
            // taken with no generator signal.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Нет, progress);

            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac, TriggerMode.Auto, 0);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.01, 0, 0.2, 0);
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver, EIlsCommutationEnum.OControl, progress);
            await Wait(1);


            // There are two readings per phase. pkpk is the oscilloscope's own peak-to-peak value,
            // while wave is the sampled trace that is averaged afterwards, and the two are judged
            // against different limits.
            var pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
            var wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, OperateGPOff);
            await Wait(3);

            // Измерения осциллографом                 

            MathHelper.Averaging(wave.WaveFormData, 5, 10);
            // pkpkAver is the span of wave.WaveFormData read after the Averaging call; for
            // example, a max of 0.4 and a min of -0.3 give 0.7.
            var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            // A span above 1 triggers exactly one repeat capture after 3 seconds. Whatever the
            // repeat yields is kept, with no further retry.
            if (pkpkAver > 1)
            {
                await Wait(3, progress);
                pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
                wave = await Oscilloscope.Driver.GetWaveFormData();

                // Измерения осциллографом                 

                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            }

            PublishWaveData(wave, OperateGPOffAvg);
            await Wait(3);

            // RF-off verdict on the instrument reading: only values below 1.5 pass, so 1.2 passes
            // and 1.5 itself fails.
            ResultCollection.Add(pkpk < 1.5 ? ScriptResult.Passed : ScriptResult.Failed);
            progress($"'НЧ Глиссадный': амплитуда {Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
            ScriptResultsKeyValue[LFLNResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // Averaged RF-off verdict: at or below 1 counts as no signal, so 1.0 passes and 1.01
            // fails. This second entry goes to LFGw_nm.
            if (pkpkAver <= 1)
            {
                progress("'НЧ Глиссадный': сигнал не обнаружен");
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Глиссадный': обнаружен сигнал. ");
                ResultCollection.Add(ScriptResult.Failed);
            }
            progress($"'НЧ Глиссадный': амплитуда (усреднение) {Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
            ScriptResultsKeyValue[LFLNMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // RF-on phase: the frequency from word033.GPFrequence, power 1000 and DDM -80 are set,
            // and the generator is switched in before RF is turned on. A 5 second settle follows
            // before capturing.
            await Gspn1AscdHelper.SetFrequency(Generator.Driver, word033.GPFrequence, progress, PublishGeneratorData);

            await Gspn1AscdHelper.SetGpPower(Generator.Driver, 1000, progress, PublishGeneratorData);

            // подключить коммутатор генератора к ВЧ-выходу ГСПН

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Да, progress);
            // Устанавливаем параметры выхода в соответсвии с требованиями

            await Generator.Driver.SetDdm(-80);
            // Включаем РЧ-выход

            await Wait(1.0, progress);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            await Wait(5.0, progress);

            // Проверка  амплитуды на выходе АС ‘НЧ ГП’ - осциллографом.                 

            pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, OperateGPOn);
            await Wait(3);



            // This phase averages with 7 instead of 5 as the first argument, and the averaged
            // trace is published before its span is taken.
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            PublishWaveData(wave, OperateGPOnAvg);

            // Измерения осциллографом 
            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

            // Сохраняем амплитуду и частоту модулирующего сигнала.
            var modFreq = MathHelper.GetFrequence(wave);

            // Диапазон модулирующего сигнала от 0,7 до 2 В. 

            if (pkpkAver >= 0.7 && pkpkAver <= 2.0)
            {
                // The averaged span passes only within 0.7 to 2.0 inclusive, so 2.0 passes and
                // 2.05 fails. modFreq comes from the same averaged wave.
                ResultCollection.Add(ScriptResult.Passed);
                progress("'НЧ Глиссадный': обнаружен сигнал.");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                progress("'НЧ Глиссадный': низкая амплитуда сигнала или сигнал отсутствует.");
            }



            // ResultCollection now holds, in order, the RF-off instrument, RF-off averaged and
            // RF-on averaged verdicts. The next two checks add the RF-on instrument reading and
            // the frequency.
            ScriptResultsKeyValue[LFLSMResultKey] = new[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            progress($"'НЧ Глиссадный': амплитуда {Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Глиссадный': амплитуда модулирующего сигнала {Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)} В");
            progress($"'НЧ Глиссадный': частота модулирующего сигнала: {Math.Round(modFreq, 2).ToString("F2", CultureInfo.InvariantCulture)} Гц");

            // The instrument reading has the wider limit of 0.7 to 2.5 inclusive, so 2.3 passes
            // here while the same averaged value would fail.
            ResultCollection.Add(pkpk >= 0.7 && pkpk <= 2.5 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFLSResultKey] = new[] { Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };


            // The modulation frequency passes from 85 to 95 inclusive; for example, 90.0 passes
            // and 95.5 fails.
            ResultCollection.Add(modFreq <= 95 && modFreq >= 85 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[LFLFMResultKey] = new[] { Math.Round(modFreq, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // Teardown sets the power to 0.5 via SetPowerInuV, turns RF off and switches the
            // generator out. This sequence runs only on the normal path.
            await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);

            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(1, progress);

            // Отключить коммутатор генератора от ВЧ-выхода ГСПН
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Нет, progress);

            // The same GetMinResult value is stored here and returned below, so the summary key
            // and the script result agree.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };


            // Unlike the call at the start, the outcome of this standby switch is not checked and
            // does not change the returned result.
            await SetStandbyMode(progress, CurrDevTypeEnum.Calibration);


            return GetMinResult();
        }
    }
}

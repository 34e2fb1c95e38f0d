using Tormeno.Net.Desc;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка наличия сигнала НЧ Курсовой в режиме "Работа"
    /// </summary>
    public class OperateLocLFLocSignal : ScriptBase
    {
        public OperateLocLFLocSignal(IAscdComplexService service,
            iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. Loc. Аналоговый выход 'НЧ Курсовой'";
            Description = "Проверка наличия сигнала 'НЧ Курсовой' в режиме 'Работа'";
            EstimatedTime = TimeSpan.FromMinutes(0)
                .Add(TimeSpan.FromSeconds(56));
        }
        public override void WriteChanges(OutputParameters value)
        {

        }
        private const string ResultKey = "LFLw_r";
        private const string LFLNResultKey = "LFLw_n";
        private const string LFLNMResultKey = "LFLw_nm";
        private const string LFLSResultKey = "LFLw_s";
        private const string LFLSMResultKey = "LFLw_sm";
        private const string LFLFMResultKey = "LFLw_fm";

        private const string OperateLocOff = "Operate_Loc_OFF";
        private const string OperateLocOffAvg = "Operate_Loc_OFF_AVG";
        private const string OperateLocOn = "Operate_Loc_ON";
        private const string OperateLocOnAvg = "Operate_Loc_ON_AVG";

        //Словарь с данными о выполняемом скрипте. 
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(OperateLocOff, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocOffAvg, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocOn, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocOnAvg, new[] { Dash });


        }
        //Тело и заключение теста
        protected override async Task<ScriptResult> ScriptBody(
            CancellationToken cancel, ProgressCallback progress)
        {
            var channel = ChannelEnum.Ch1;

            //Проверка наличия рабочих выходов из АСКД и комплектов
            if (!Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                ScriptResultsKeyValue[ResultKey] =
                    new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                progress("Нет рабочих выходом АСКД или нарушено назначение комплектов");
                return ScriptResult.Error;
            }
            //Установка в ASCD и Авионике МДС соответствующих режимов
            var result = await SetStandbyMode(progress, CurrDevTypeEnum.Mds);
            if (!result)
            {
                ScriptResultsKeyValue[ResultKey] =
                    new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
                return ScriptResult.Error;
            }

            var word033 = new ArincWord033(Lib)
            {
                SourceId = Param.SourceID.Value
            };

            await Presettings.AscdStartCyclicSending(Ascd.Driver,
                Lib, word033, Param.AscdOutputSelection.Value, progress);

            //Генератор: сброс типа модуляции и несущей, установка минимального уровня и включение манипуляции
            await Gspn1AscdHelper.SetDefaults(Generator.Driver,
                CurrDevTypeEnum.Mds, progress, PublishGeneratorData);

            //Коммутация сигнала от ASCD на Генератор (Алиса или Генератор)
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.None, progress);

            //Осциллограф
            await TektronixDriverHelper.SetCommonParameters(
                Oscilloscope.Driver, channel,
                CouplingEnum.Ac, TriggerMode.Auto, 0);
            //Осциллограф
            await TektronixDriverHelper.SetPositionParameters(
                Oscilloscope.Driver, channel, 0.01, 0, 0.2, 0);
            //Осциллограф
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver,
                EIlsCommutationEnum.ScalingInput, progress);

            //Проверка ЗО режим ожидания
            //Сбор данных от осциллографа. Аналоговый выход "НЧ Курсовой"
            await Wait(1);

            double pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
            var wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, OperateLocOff);
            await Wait(3);

            MathHelper.Averaging(wave.WaveFormData, 5, 10);
            var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            if (pkpkAver > 2)
            {
                await Wait(3, progress);
                pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
                wave = await Oscilloscope.Driver.GetWaveFormData();
                MathHelper.Averaging(wave.WaveFormData, 5, 10);
                pkpkAver = (wave.WaveFormData.Max() - wave.WaveFormData.Min());
            }
            PublishWaveData(wave, OperateLocOffAvg);
            await Wait(3);

            ResultCollection.Add(pkpk < 3.7 ? ScriptResult.Passed : ScriptResult.Failed);
            progress($@"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            ScriptResultsKeyValue[LFLNResultKey] =
                new[] {
                    Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture),
                    ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };

            if (pkpkAver <= 2)
            {
                progress("'НЧ Курсовой': сигнал не обнаружен");
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                progress("'НЧ Курсовой': обнаружен сигнал. ");
                ResultCollection.Add(ScriptResult.Failed);
            }
            progress(
                $@"'НЧ Курсовой': амплитуда (усреднение) {Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
            ScriptResultsKeyValue[LFLNMResultKey] =
                new[] { Math.Round(pkpkAver, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            //Генератор: установка несущей, уровня -54дБм и включение манипуляции
            await Gspn1AscdHelper.SetFrequency(Generator.Driver,
                word033.Frequence, progress, PublishGeneratorData);
            await Gspn1AscdHelper.SetLocPower(Generator.Driver,
                1000, progress, PublishGeneratorData);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.MainLine, progress);

            await Generator.Driver.SetDdm(-40);
            await Wait(1, progress);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

            await Wait(5, progress);

            pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
            wave = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave, OperateLocOn);
            await Wait(3);
            MathHelper.Averaging(wave.WaveFormData, 7, 10);
            PublishWaveData(wave, OperateLocOnAvg);

            pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
            var freq = MathHelper.GetFrequence(wave);
            
            
            if ( pkpkAver >= 0.4 && pkpkAver <= 1)
            {
                ResultCollection.Add(ScriptResult.Passed);
                progress("'НЧ Курсовой': обнаружен сигнал.");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                progress("'НЧ Курсовой': низкая амплитуда сигнала или сигнал отсутствует.");
            }
            ScriptResultsKeyValue[LFLSMResultKey] =
                new[] { Math.Round(value: pkpkAver, digits: 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            
            progress($@"'НЧ Курсовой': амплитуда {Math.Round(value: pkpk, digits: 2).ToString("F2", CultureInfo.InvariantCulture)} В");
           

            progress($@"'НЧ Курсовой': амплитуда модулирующего сигнала {Math.Round(value: pkpkAver, digits: 2).ToString("F2", CultureInfo.InvariantCulture)} В" );

            progress($@"'НЧ Курсовой': частота модулирующего сигнала: {Math.Round(value: freq, digits: 2).ToString("F2", CultureInfo.InvariantCulture)} Гц");

            //Оценка признака Годен
            ResultCollection.Add(pkpk >= 0.7 && pkpk <= 1.6 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LFLSResultKey] =
                new[]
                {
                    Math.Round(pkpk, 2).ToString("F2", CultureInfo.InvariantCulture),
                    ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };
            ResultCollection.Add(freq <= 95 && freq >= 85 ? ScriptResult.Passed : ScriptResult.Failed);

            ScriptResultsKeyValue[LFLFMResultKey] =
                new[]
                {
                    Math.Round(freq, 2).ToString("F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last())
                };

            //Обратные переключения
            //Генератор: установка несущей, уровня -116дБм и выключение модуляции
            await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

            await Wait(1, progress);
             
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.None, progress);
            //Итоговый результат выполнения проверки
            ScriptResultsKeyValue[ResultKey] =
                new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            // Временно, чтобы дать возможномть 
            // Определить положение курсового (в 3 канале)
            await SetStandbyMode(progress, CurrDevTypeEnum.VorIls);
            return GetMinResult();
        }
    }
}

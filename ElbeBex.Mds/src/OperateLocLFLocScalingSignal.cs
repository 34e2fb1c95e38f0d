/*
 * Measures one analog output of the unit twice on oscilloscope channel 1: once with the generator
 * routed off, and once with the generator on the main line at the carrier frequency taken from an
 * ArincWord033. Each pass takes a DC-coupled mean level, then an AC-coupled peak-to-peak ripple,
 * and publishes a waveform under its own key. MakeDefautlScriptResult fills every result key with
 * Dash before the run. ScriptBody overwrites those entries only after all four measurements
 * succeed. The outcome depends only on the standby-mode step, because the measured values are
 * recorded without being compared to limits.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка наличия сигнала НЧ Курсовой в режиме "Работа"
    /// </summary>
    public class OperateLocLFLocScalingSignal : ScriptBase
    {
        public OperateLocLFLocScalingSignal(IAscdComplexService service,
            iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. Loc. Аналоговый выход 'НЧ нормирующий Курсовой'";
            Description = "Проверка наличия сигнала 'НЧ нормирующий Курсовой' в режиме 'Работа'";
            // Zero minutes plus 52 seconds gives an estimate of 52 s. This is a fixed figure and
            // is not derived from the Wait calls in ScriptBody.
            EstimatedTime = TimeSpan.FromMinutes(0)
                .Add(TimeSpan.FromSeconds(52));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }
        /// <summary>
        /// These keys hold the four measured numbers: the mean level and the ripple, each with the
        /// generator off and with it on.
        /// </summary>
        private const string LFMNResultKey = "LFnLw_mn";
        private const string LFMNPResultKey = "LFnLw_mnp";
        private const string LFMXResultKey = "LFnLw_mx";
        private const string LFMXPResultKey = "LFnLw_mxp";

        /// <summary>
        /// These keys name the four waveform snapshots passed to PublishWaveData. Each one is also
        /// seeded with Dash in the results.
        /// </summary>
        private const string OperateLocNOff = "Operate_LocN_OFF";
        private const string OperateLocNOffPuls = "Operate_LocN_OFF_PULS";
        private const string OperateLocNOn = "Operate_LocN_ON";
        private const string OperateLocNOnPuls = "Operate_LocN_ON_PULS";

        //Словарь с данными о выполняемом скрипте. 
        protected override void MakeDefautlScriptResult()
        {
            // Each key gets a one-element array, which matches the single value written at the end
            // of ScriptBody. If the script returns Error early, these Dash entries are what
            // remain.
            ScriptResultsKeyValue.Add(LFMNResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMNPResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(LFMXPResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(OperateLocNOff, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocNOffPuls, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocNOn, new[] { Dash });
            ScriptResultsKeyValue.Add(OperateLocNOnPuls, new[] { Dash });
        }
        //Тело и заключение теста
        protected override async Task<ScriptResult> ScriptBody(
            CancellationToken cancel, ProgressCallback progress)
        {
            //Генератор: сброс типа модуляции и несущей, установка минимального уровня и включение манипуляции
            await Gspn1AscdHelper.SetDefaults(Generator.Driver,
                CurrDevTypeEnum.Mds, progress, PublishGeneratorData);
            //Коммутация сигнала от ASCD на Генератор (Алиса или Генератор)
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.None, progress);
            //Осциллограф
            await TektronixDriverHelper.SetCommonParameters(
                Oscilloscope.Driver, ChannelEnum.Ch1,
                CouplingEnum.Dc, TriggerMode.Auto, 0);
            //Осциллограф
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver,
                ChannelEnum.Ch1, 0.01, 0, 5, 0);
            //Осциллограф
            await MdsHelper.SetOscilloscopeIls(Ascd.Driver,
                EIlsCommutationEnum.Wskz, progress);
            //Установка в ASCD и Авионике МДС соответствующих режимов
            if (!await SetStandbyMode(progress, CurrDevTypeEnum.Mds))
                return ScriptResult.Error;

            //Проверка ЗО режим ожидания
            //Сбор данных от осциллографа уровень ->Loc+

            await Wait(2, progress);
            //Измерение амплитуды НЧ нормирующего курсового
            double mean_min = await Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
            // mean_min is read in DC coupling with the generator routed off, so it is the baseline
            // level of the output.
            progress($"НЧ нормирующий Курсовой. Уровень, мин.: {GetStringValue(mean_min, 2)}");

            var wave1 = await Oscilloscope.Driver.GetWaveFormData();

            // The snapshot is taken after the mean, under the same DC setup.
            PublishWaveData(wave1, OperateLocNOff);
            //Осциллограф
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            //Осциллограф
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);
            //Измерение пульсаций НЧ нормирующего курсового
            await Wait(1);

            // AC coupling removes the DC level, so peak-to-peak shows only the ripple on the
            // signal. The 0.2 vertical scale set above gives finer resolution than the 5 used for
            // level.
            double pkpk_min = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Пульсации, мин.: {GetStringValue(pkpk_min, 2)}");
            var wave2 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave2, OperateLocNOffPuls);
            //Осциллограф
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Dc);
            // DC coupling and the wide scale must be restored before the generator pass. Otherwise
            // mean_max would be read with the DC part stripped.
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);

            

            // Only the Frequence of this word is used below. No SourceId is assigned here.
            var word033 = new ArincWord033(Lib);


            //Коммутация сигнала от ASCD на Генератор (Алиса или Генератор)
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.MainLine, progress);
          
            // The one-second wait lets the switch to the main line take effect before the
            // generator is tuned.
            await Wait(1, progress);

            //Принудительное задание курсового сгенерировать 1000 Гц 1000 мкВт
            await Gspn1AscdHelper.SetFrequency(Generator.Driver,
                word033.Frequence, progress, PublishGeneratorData);
            // The generator is set to frequency first, then power, and RF is switched on last. As
            // a result, the unit sees no signal until both settings are in place.
            await Gspn1AscdHelper.SetLocPower(Generator.Driver,
                1000, progress, PublishGeneratorData);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            await Wait(5, progress);

            //Провести измерение уровня НЧ нормирующего курсового -9,2+-0,8.
            double mean_max = await
                Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
            // mean_max is the level with the signal present. It is measured with the same DC setup
            // as mean_min, so the two can be compared.
            progress($"НЧ нормирующий Курсовой. Уровень, макс.: {GetStringValue(mean_max, 2)}");
            var wave3 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave3, OperateLocNOn);
            // The AC ripple step from the first pass is repeated so that pkpk_max matches
            // pkpk_min.
            await Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);
            //Осциллограф
            await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.2);

            //Измерение пульсаций НЧ нормирующего курсового
            await Wait(1);

            double pkpk_max = await Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
            progress($"НЧ нормирующий Курсовой. Пульсации, макс.: {GetStringValue(pkpk_max, 2)}");
            var wave4 = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(wave4, OperateLocNOnPuls);


            // All four values are written together and replace the Dash defaults. A run that stops
            // before this point leaves every key at Dash.
            ScriptResultsKeyValue[LFMNResultKey] = new[] { GetStringValue(mean_min, 2) };
            ScriptResultsKeyValue[LFMNPResultKey] = new[] { GetStringValue(pkpk_min, 2)  };
            ScriptResultsKeyValue[LFMXResultKey] = new[] { GetStringValue(mean_max, 2) };
            ScriptResultsKeyValue[LFMXPResultKey] = new[] { GetStringValue(pkpk_max, 2) };
            //Генератор: сброс типа модуляции и несущей, установка минимального уровня и выключение манипуляции
            await GeneratorOff(progress);

            // Reaching this line means standby mode was set. Passed is returned whatever the four
            // readings are.
            return ScriptResult.Passed;
        }
    }
}

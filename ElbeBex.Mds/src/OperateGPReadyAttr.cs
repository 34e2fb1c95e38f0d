/*
 * Checks that the readiness state reported by the RRU follows the generator signal at two
 * frequencies and two levels. ScriptBody prepares the generator in calibration mode and switches
 * it in. Then, for each frequency and level pair, it restarts ASCD cyclic sending with that
 * frequency, sets the generator, and reads the RRU state first with RF off and then with RF on.
 * KeysGPHelper turns each pair into the result key seeded by MakeDefautlScriptResult, and
 * GetMinResult over the collected entries gives the overall verdict.
 */
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка формирования признака готовности
    /// </summary>
    public class OperateGPReadyAttr : ScriptBase
    {
        private const string ResultKey = "readyGP_r";     // Результирующий ключ, в него пишем результат

        public OperateGPReadyAttr(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. GP. Формирование признака готовности";
            Description = "Проверка готовности БРП к работе. Каналы: 334.70 МГц и 330.95 МГц. Уровни: 15 мкВ и 1000 мкВ";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(49));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds the summary key and the four per-pair keys with two dashes each. ScriptBody later
        /// replaces each per-pair entry with a one-element array holding only the verdict.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(KeysGPHelper.GetStringValue(ResGPKey.L1_01mV), new[] { Dash, Dash });
            ScriptResultsKeyValue.Add( KeysGPHelper.GetStringValue(ResGPKey.L1_20mV), new[] { Dash, Dash });
            ScriptResultsKeyValue.Add( KeysGPHelper.GetStringValue(ResGPKey.L2_01mV), new[] { Dash, Dash });
            ScriptResultsKeyValue.Add( KeysGPHelper.GetStringValue(ResGPKey.L2_20mV), new[] { Dash, Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The outer loop runs over freqs and the inner over lvls, giving four passes in the
            // order 334.7/15, 334.7/1000, 330.95/15, 330.95/1000. Each pass adds one
            // ResultCollection entry.
            var freqs = new double[] { 334.7, 330.95 };
            var lvls = new double[] { 15, 1000 };

            // All three values are dereferenced with .Value later. When any is missing, the script
            // returns Error before any instrument call and without writing ResultKey.
            if (!Param.RruOutputChannel.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
                return ScriptResult.Error;
            }

            //Переводим генератор в режим калибовки
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Calibration, progress, PublishGeneratorData);

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Нет, progress);

            await SetStandbyMode(progress, CurrDevTypeEnum.Calibration);

            // подключить коммутатор генератора к ВЧ-выходу ГСПН
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Да, progress);

            await Wait(0.5);

            foreach (var freq in freqs)
            {
                foreach (var lvl in lvls)
                {
                    //Формирование признака готовности вычислительных данных: Включение аналоговых Линий ‘ПРМ’ и ' ПРД’ АСКА. 
                    //Задание рабочего Приемного канала, отличного от выхода на контроль готовности. ( 334.7 или 330.95)
                    var word033 = new ArincWord033(Lib) { SourceId = Param.SourceID.Value, Frequence = freq };
                  
                    await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);

                    // Задать частоту ШГС равной n*30 МГц/К,  задать уровень Глиссадного Сигнала 15 мкВ. 

                    await Wait(2, progress);

                    await Gspn1AscdHelper.SetFrequency(Generator.Driver, freq, progress, PublishGeneratorData);

                    // Устанавливаем параметры выхода в соответсвии с требованиями
                    await Gspn1AscdHelper.SetGpPower(Generator.Driver, lvl, progress, PublishGeneratorData);

                    // Контролируем ответ выхода данных канала приемника № 1 ЛРМ в аппаратуре ЛП-ПРП от кода 00.00, если есть признак готовности вычислительных данных (нужный код), то это ошибка.

                    // чтение сообщения РРУ

                    var rruState = await CheckRruState(Param.RruOutputChannel.Value, 3, null, CurrDevTypeEnum.Calibration);

                    // ошибак, если признак готовности присутствует
                    if (rruState != RruState.Standby)
                    {
                        ResultCollection.Add(ScriptResult.Error);
                        ScriptResultsKeyValue[KeysGPHelper.GetStringValue(KeysGPHelper.GetKey(freq, lvl))] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                        progress("Признак готовности вычислительных данных: присутствует. Ошибка выполнения теста.");
                    }
                    else            // если ответ не содержит кода ошибки - включаем ВЧ
                    {
                        // Работа ШИЛС проверяется при ОВЧ : 334.7 или 330.95 и  уровнях 15 мкВ и 1мВ
                        progress("Признак готовности вычислительных данных: отсутствует.");
                        // Включаем РЧ-выход
                        await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                        await Wait(3.0, progress);
                        // After RF on and a 3 second wait, the RRU must report Triggered for the
                        // pair to pass. Any other state, including Standby, fails.
                        var rruState1 = await CheckRruState(Param.RruOutputChannel.Value, 3, null, CurrDevTypeEnum.Calibration);

                        ResultCollection.Add(rruState1 == RruState.Triggered ? ScriptResult.Passed : ScriptResult.Failed);
                        ScriptResultsKeyValue[KeysGPHelper.GetStringValue(KeysGPHelper.GetKey(freq, lvl))] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
                        progress($"Признак готовности вычислительных данных: {(rruState1 != RruState.Triggered ? "отсутствует" : "присутствует")}.");

                        // Выключаем ВЧ-выход

                        await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

                        // RF is off again before the next pair, whose first check expects Standby
                        // with no signal.
                        await Wait(0.5);
                    }
                }
            }

            // The generator is switched out once after all pairs. The summary key gets the same
            // value that is returned.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Нет, progress);

            var res = GetMinResult();
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(res) };

            return res;
        }
    }


    /// <summary>
    /// Maps a frequency and level pair to a ResGPKey, and a ResGPKey to the string used as the key
    /// in ScriptResultsKeyValue.
    /// </summary>
    internal static class KeysGPHelper
    {
        public static ResGPKey GetKey(double freq, double lvl)
        {
            // A frequency within 0.001 of 334.7 gives '1' and anything else '2'; a level within
            // 0.001 of 15 gives '01' and anything else '20'. So 334.7 with 15 gives 'L1_01mV', and
            // 330.95 with 1000 gives 'L2_20mV'. The name is matched case-insensitively against the
            // member names; if none matches, FirstOrDefault returns default(ResGPKey).
            var keyStr = $"L{(Math.Abs(freq - 334.7) < 0.001 ? "1" : "2")}_{(Math.Abs(lvl - 15.0) < 0.001 ? "01" : "20")}mV";
            return
                Enum.GetValues(typeof(ResGPKey))
                .Cast<ResGPKey>().FirstOrDefault(a => a.ToString("G").Equals(keyStr, StringComparison.CurrentCultureIgnoreCase));
        }

        /// <summary>
        /// The four listed members map to the strings seeded in MakeDefautlScriptResult; for
        /// example, L1_01mV gives 'GL1_0.1mV'. Any other value falls back to its enum name.
        /// </summary>
        public static string GetStringValue(this ResGPKey key)
        {
            switch (key)
            {
                case ResGPKey.L1_01mV:
                    return "GL1_0.1mV";
                case ResGPKey.L1_20mV:
                    return "GL1_20mV";
                case ResGPKey.L2_01mV:
                    return "GL2_0.1mV";
                case ResGPKey.L2_20mV:
                    return "GL2_20mV";
                default:
                    return key.ToString("G");
            }
        }

    }
    /// <summary>
    /// Settings holder with a full-grid flag that is true by default and a frequency range from
    /// 108.10 to 111.95.
    /// </summary>
    public class GpSensitivityThresholdDownFreqGrid
    {
        public bool IsFullFreqGrid { get; set; } = true;
        public double FreqFrom { get; set; } = 108.10;
        public double FreqTo { get; set; } = 111.95;
    }
}

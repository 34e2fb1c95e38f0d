/*
 * Checks that the ILS data outputs respond to the K and G management inputs. The script sets the
 * output selector to all four K/G combinations in turn and, after each change, looks for words 173
 * or 174 on ARINC channel 1. Words must be absent in the three combinations with at least one
 * input off and present only when both are on. The first mismatch records Failed under ResultKey
 * and ends the run; if all four combinations behave as required, Passed is recorded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Net.Services.ASCD;
using ProgressCallback = CommonKit.ProgressCallback;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Проверка работы дискретных входов управлением выходными данными K/Г 
    /// </summary>
    public class DiscreteInputsOutputDataControl : ScriptBase
    {
        #region Поля и свойства

        /// <summary>
        /// Key for the single verdict, pre-filled with a dash and overwritten by ScriptBody on
        /// every return path.
        /// </summary>
        private const string ResultKey = "outDataControl";

        #endregion

        /// <summary>
        /// Конструктор скрипта. Обязательно указать в основном конструкторе родителя этот, иначе получим exception при запуске скрипта.
        /// </summary>
        /// <param name="service">Доступ к службам оборудования</param>
        /// <param name="lib"></param>
        /// <param name="sequenceNumber">Порядковый номер скрипта в тесте</param>
        public DiscreteInputsOutputDataControl(Mds.Drivers.IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber) : base(service, lib, sequenceNumber)
        {
            Name = @"Дискретные входы 'Управление выходными данными K/Г'";
            Description = @"Проверка дискретных входов 'Управление выходными данными K/Г'";
            EstimatedTime = TimeSpan.FromSeconds(9);
        }

        /// <summary>
        /// Записать изменения после изменения параметров в окне
        /// </summary>
        /// <param name="value">Параметры</param>
        public override void WriteChanges(OutputParameters value)
        {
        }
        
        /// <summary>
        /// Сформировать результат по умолчанию
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            // A dash stays in place until ScriptBody records a verdict.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
        }

        /// <summary>
        /// Выполнить тест    
        /// </summary>
        /// <param name="cancel">Токен отмены</param>
        /// <param name="progress">Обратиться о повышении прогресса выполнения задачи</param>
        /// <returns>Результат выполнения теста</returns>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The current selector is read first so that only the two management flags change, and
            // every other field keeps the device's value when it is written back.
            var selector = await Ascd.Driver.GetIlsOutputSelector();
            selector.ManagementDataK = false;
            selector.ManagementDataG = false;
            progress($"{selector.ManagementDataKItemProxyType().Title}: Откл.");
            progress($"{selector.ManagementDataGItemProxyType().Title}: Откл.");
            // The driver's selector instance is overwritten from the local copy; the same pattern
            // is used for every combination below.
            await Ascd.Driver.SetIlsOutputSelector(_ => _.GetInstance().copyFrom(selector.GetInstance()));
            // A 1-unit pause lets the new selector take effect before the output is sampled.
            await Wait(1, null);
            // With both inputs off, any word 173/174 on channel 1 means the outputs ignore the
            // inputs.
            if (await IsWordUpdated(RruOutputChannel.Channel1, progress))
            {
                progress("Канал 1. Присутствует выдача слов.");
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }
            progress("Канал 1. Отсутствует выдача слов.");
            // K on alone must still block the output.
            selector.ManagementDataK = true;
            selector.ManagementDataG = false;
            progress($"{selector.ManagementDataKItemProxyType().Title}: Вкл.");
            progress($"{selector.ManagementDataGItemProxyType().Title}: Откл.");
            await Ascd.Driver.SetIlsOutputSelector(_ => _.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1, null);
            if (await IsWordUpdated(RruOutputChannel.Channel1, progress))
            {
                progress("Канал 1. Присутствует выдача слов.");
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }
            progress("Канал 1. Отсутствует выдача слов.");
            // G on alone must still block the output.
            selector.ManagementDataK = false;
            selector.ManagementDataG = true;
            progress($"{selector.ManagementDataKItemProxyType().Title}: Откл.");
            progress($"{selector.ManagementDataGItemProxyType().Title}: Вкл.");
            await Ascd.Driver.SetIlsOutputSelector(_ => _.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1, null);
            if (await IsWordUpdated(RruOutputChannel.Channel1, progress))
            {
                progress("Канал 1. Присутствует выдача слов.");
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }
            progress("Канал 1. Отсутствует выдача слов.");
            // Only with both inputs on must words appear; their absence is a failure.
            selector.ManagementDataK = true;
            selector.ManagementDataG = true;
            progress($"{selector.ManagementDataKItemProxyType().Title}: Вкл.");
            progress($"{selector.ManagementDataGItemProxyType().Title}: Вкл.");
            await Ascd.Driver.SetIlsOutputSelector(_ => _.GetInstance().copyFrom(selector.GetInstance()));
            await Wait(1, null);
            if (!await IsWordUpdated(RruOutputChannel.Channel1, progress))
            {
                progress("Канал 1. Отсутствует выдача слов.");
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                return ScriptResult.Failed;
            }
            progress("Канал 1. Присутствует выдача слов.");
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
            return ScriptResult.Passed;
        }

        /// <summary>
        /// Returns true as soon as the chosen channel reports word 173 or 174 present. Otherwise it
        /// gives up after four reads: i goes from 1 to 5, with a 200 ms pause between reads, so
        /// there are three pauses and roughly 0.6 s of waiting plus read time.
        /// </summary>
        private async Task<bool> IsWordUpdated(RruOutputChannel channels, ProgressCallback progress)
        {
            var i = 1;  
            while (true)
            {
                var stat = (channels == RruOutputChannel.Channel1
                    ? (await Ascd.Driver.ArincWordIntervalStatisticsIls()).Channel1
                    : (await Ascd.Driver.ArincWordIntervalStatisticsIls()).Channel2);
                // A nonzero Exist on either word is enough to count as output.
                if (stat.Word173.Exist != 0 || stat.Word174.Exist != 0)
                    return true;  
                i++;
                if (i >= 5)
                    return false;
                // Delay between polls so the device statistics have time to change before the next
                // read.
                await Task.Delay(200);
            }
        }
    }
}

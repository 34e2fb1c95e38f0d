/*
 * Checks, for each frequency in the grid, whether the device's discrete SchkReady flag is set. The
 * device is put in standby, and then an ArincWord034 word is sent cyclically for one frequency,
 * the flag is sampled, and the word steps to the next frequency. MakeDefautlScriptResult builds a
 * per-frequency column of dashes. ScriptBody overwrites each cell as its channel is measured and
 * adds one Passed or Failed entry per channel to ResultCollection. At the end it stores the
 * overall verdict under the summary key and returns that same value.
 */
using System;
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
    public class OperateVorSynthReadyFreqGrid : ScriptBase
    {
        /// <summary>
        /// ResultKey holds a single summary cell, and ColumnKey holds one cell per grid frequency.
        /// </summary>
        private const string ResultKey = "synth_r";
        private const string ColumnKey = "synthRD";

        public OperateVorSynthReadyFreqGrid(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "Режим 'Работа'. Дискретный выход 'Готов СЧК'";
            Description =
                "Проверка перестройки курсового синтезатора в сетке частот. Дискретный выход 'Готов СЧК'";
            EstimatedTime = TimeSpan.FromMinutes(4).Add(TimeSpan.FromSeconds(8));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            // The dictionary is cleared first, so a repeated call starts with only these two keys
            // instead of adding onto earlier entries.
            ScriptResultsKeyValue.Clear();
            var w = new ArincWord034(Lib);
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            // The column length comes from a new ArincWord034 with no SourceId set, giving one
            // dash per available frequency.
            var schkReady = new string[w.GetAvailableFreqCount()];
            for (int i = 0; i < schkReady.Length; i++)
            {
                schkReady[i] = Dash;
            }

            ScriptResultsKeyValue.Add(ColumnKey, schkReady);
        }


        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The script needs both the source id and the output selection to build and route the
            // word; if either is missing it stops with Error before touching the device.
            if (!Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                return ScriptResult.Error;
            }

            await SetStandbyMode(progress, CurrDevTypeEnum.VorLocStandart);


            var word34 = new ArincWord034(Lib)
            {
                SourceId = Param.SourceID.Value
            };

            int freqCount = word34.GetAvailableFreqCount();
            // ToArray makes a copy of the default column, so cells for channels not reached, for
            // example after cancellation, keep their dash.
            string[] schkVal = ScriptResultsKeyValue[ColumnKey].ToArray();
            for (int i = 0; i < freqCount; i++)
            {
                
                if (cancel.IsCancellationRequested)
                {
                    // Cancellation is checked only between channels, so a channel that has started
                    // always finishes, and the summary cell keeps its dash.
                    return ScriptResult.Unknown;
                }

                await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word34,
                    Param.AscdOutputSelection.Value,
                    progress);
                await Wait(0.5);

                // The indicator is polled for about one second, and polling stops at the first
                // reading where SchkReady is false. A channel therefore passes only if every
                // reading in the window was ready; for example, ready, ready, not ready gives
                // Failed.
                DateTime endTime = DateTime.Now + TimeSpan.FromSeconds(1);
                // This read before the loop ensures schk holds a value even if the deadline has
                // already passed when the loop is reached.
                SVorInputIndicator schk = await Ascd.Driver.VorInputIndicator();
                while (endTime >= DateTime.Now)
                {
                    SVorInputIndicator s = await Ascd.Driver.VorInputIndicator();
                    schk = s;
                    if (!schk.Other.SchkReady) break;
                }


                progress($"Канал {GetStringValue(word34.Frequence, 2)} МГц. " +
                         $"{schk.Other.SchkReadyItemProxyType().Title}: " +
                         $"{(schk.Other.SchkReady ? "Готов" : "Не готов")}");
                ResultCollection.Add(schk.Other.SchkReady ? ScriptResult.Passed : ScriptResult.Failed);
                schkVal[i] = schk.Other.SchkReady ? "Готов" : "Не готов";
                // The frequency is stepped after the result is recorded, so the progress message
                // above names the frequency that was measured.
                word34.IncrementFrequency();
                // The column is stored after each channel, so it holds every result up to the
                // current channel even if the loop ends early.
                ScriptResultsKeyValue[ColumnKey] = schkVal;
            }

            // GetMinResult is evaluated once, and that single value fills the summary cell and is
            // returned.
            ScriptResult min = GetMinResult();
            ScriptResultsKeyValue[ResultKey] = new[] {min.GetDisplayName()};

            return min;
        }
    }
}

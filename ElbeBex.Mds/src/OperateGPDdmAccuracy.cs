/*
 * Measures how closely the DDM reported in ARINC word 174 follows a DDM produced by the generator
 * on the GP channel. The generator is reset, tuned to the GPFrequence of a cyclically sent
 * ArincWord033, set to power 1000 and routed through SKZ2 commutation. It is then swept over 17
 * DDM setpoints from -80 to +80 in steps of ddmStep. At each point GetStat resets the ASCD
 * statistics, waits, and turns the min/max of word 174 into a Stats record whose signed worst
 * deviation must be within 1.4 in magnitude. Per-point strings fill seven 17-slot arrays built by
 * MakeDefautlScriptResult, and after RF is switched off the largest-magnitude error and the
 * overall verdict are stored.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using NLog;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    //// ReSharper disable once InconsistentNaming
    public class OperateGPDdmAccuracy : ScriptBase
    {
        /// <summary>
        /// One sweep point in the generator's DDM units: Min and Max are the measured extremes
        /// scaled by 100, MinRel and MaxRel are those extremes minus the setpoint Ddm, Diff is Max
        /// minus Min, and MaxErr is whichever relative deviation is larger in magnitude, with its
        /// sign kept.
        /// </summary>
        class Stats
        {
            public double Ddm;
            public double Min;
            public double Max;
            public double MinRel;
            public double MaxRel;
            public double Diff;
            public double MaxErr;
            public ScriptResult Result;
        }

        /// <summary>
        /// Spacing between sweep setpoints; with 17 points starting at -80, the last setpoint is
        /// 16*10-80 = 80.
        /// </summary>
        const int ddmStep = 10;
        private const string ResultKey = "errGP_r";
        /// <summary>
        /// These keys each hold a 17-element array indexed by sweep point.
        /// </summary>
        private const string DdmMin = "dmG_mn";
        private const string DdmMax = "dmG_mx";
        private const string DdmLeft = "dmG_lt";
        private const string DdmRight = "dmG_rt";
        private const string DdmDiff = "dmG_diff";
        private const string DdmMaxErr = "dmG_mxerr";
        private const string DdmRezult = "dmG_r";
        /// <summary>
        /// After a run, this key holds one string: the signed worst MaxErr across all measured
        /// points.
        /// </summary>
        private const string DdmMaxErrMax = "dmG_mxerrmx";

        public OperateGPDdmAccuracy(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib,
            int sequenceNumber,
            System.Collections.Generic.IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. GP. Определение погрешности измерения РГМ";
            Description = "Определение погрешности измерения РГМ в режиме 'Работа'";
            EstimatedTime = TimeSpan.FromMinutes(4).Add(TimeSpan.FromSeconds(15));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
            ScriptResultsKeyValue.Add(DdmMaxErrMax, new[] { Dash, Dash});
            // Every slot starts as Dash, so any point that is skipped or never reached keeps Dash
            // in the report.
            var addmMin = new string[17];
            var addmMax = new string[17];
            var addmLeft = new string[17];
            var addmRight = new string[17];
            var addmDiff = new string[17];
            var addmMaxErr = new string[17];
            var addmResult = new string[17];
            for (var i = 0; i < 17; i++)
            {
                addmMin[i] = Dash;
                addmMax[i] = Dash;
                addmLeft[i] = Dash;
                addmRight[i] = Dash;
                addmDiff[i] = Dash;
                addmMaxErr[i] = Dash;
                addmResult[i] = Dash; 
            }
            ScriptResultsKeyValue.Add(DdmMin, addmMin);
            ScriptResultsKeyValue.Add(DdmMax, addmMax);
            ScriptResultsKeyValue.Add(DdmLeft, addmLeft);
            ScriptResultsKeyValue.Add(DdmRight, addmRight);
            ScriptResultsKeyValue.Add(DdmDiff, addmDiff);
            ScriptResultsKeyValue.Add(DdmMaxErr, addmMaxErr);
            ScriptResultsKeyValue.Add(DdmRezult, addmResult);
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Without the RRU channel, the source ID or the output selection, nothing is
            // configured and the defaults from MakeDefautlScriptResult stay in place.
            if (!Param.RruOutputChannel.HasValue || !Param.SourceID.HasValue || !Param.AscdOutputSelection.HasValue)
            {
                progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП", null);
                return ScriptResult.Error;
            }

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.gp, progress,
                PublishGeneratorData);

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.None, progress);
            await SetStandbyMode(progress, CurrDevTypeEnum.gp);

            var word = new ArincWord033(Lib) {SourceId = Param.SourceID.Value};
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);
            await Wait(2, progress);
            
            // The generator frequency is taken from the GP frequency carried by the word just
            // sent, so both sides use the same channel.
            await Gspn1AscdHelper.SetFrequency(Generator.Driver, word.GPFrequence, progress,
                PublishGeneratorData);
            await Gspn1AscdHelper.SetGpPower(Generator.Driver, 1000, progress, PublishGeneratorData); 
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.SKZ2, progress);
            await Wait(0.5);
            
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            await Wait(5);
            var stats = new System.Collections.Generic.List<Stats>();

            // The loop edits copies of the default arrays and writes them back after the sweep, so
            // a cancellation break still publishes the points already measured.
            var ddmMin = ScriptResultsKeyValue[DdmMin].ToArray();
            var ddmMax = ScriptResultsKeyValue[DdmMax].ToArray();
            var ddmLeft = ScriptResultsKeyValue[DdmLeft].ToArray();
            var ddmRight = ScriptResultsKeyValue[DdmRight].ToArray();
            var ddmDiff = ScriptResultsKeyValue[DdmDiff].ToArray();
            var ddmMaxErr = ScriptResultsKeyValue[DdmMaxErr].ToArray();
            var ddmResult = ScriptResultsKeyValue[DdmRezult].ToArray();

            // Index ddms maps to setpoint ddms*ddmStep-80: 0 gives -80, 8 gives 0 and 16 gives 80.
            // A cancellation request breaks out of the loop but still runs the RF-off and
            // commutation reset below.
            for (var ddms = 0; ddms < 17; ddms++)
            {
                if (cancel.IsCancellationRequested)
                {
                    break;
                }
                await Generator.Driver.SetDdm(ddms*ddmStep - 80);
                progress(string.Format("Генератор. РГМ: {0} %", ddms*ddmStep - 80), null);

                // Publishes the beacon type, the modulation and whether RF power is on after each
                // DDM change.
                PublishGeneratorData(new GeneratorPack(Generator.Driver.BeaconType,
                    (await Generator.Driver.GetModulation()),
                    (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));
                await Wait(3, progress);

                // The RRU output must report Triggered; otherwise a Failed entry is added and this
                // point's strings, including its result, stay Dash.
                var rtuuState = await CheckRruState((RruOutputChannel) Param.RruOutputChannel, 3, progress, CurrDevTypeEnum.gp);
                if (rtuuState != RruState.Triggered)
                {
                    ResultCollection.Add(ScriptResult.Failed);
                    continue;
                }

                // A null from GetStat means word 174 was not updated, and it counts as Error for
                // this point.
                var stat = await GetStat((RruOutputChannel) Param.RruOutputChannel, ddms*ddmStep - 80, 10, progress);
                if (stat == null)
                {
                    ResultCollection.Add(ScriptResult.Error);
                    continue;
                }
                progress(
                    string.Format(
                        "Ожидаемый РГМ: {0}, Мин/Макс [{1};{2}] Флуктуации: [{3}/{4}] Разброс: {5} Макс ошибка: {6}",
                        GetStringValue(stat.Ddm, 2),
                        GetStringValue(stat.Min, 2),
                        GetStringValue(stat.Max, 2),
                        GetStringValue(stat.MinRel, 2),
                        GetStringValue(stat.MaxRel, 2),
                        GetStringValue(stat.Diff, 2),
                        GetStringValue(stat.MaxErr, 2)), null);

                stats.Add(stat);

                ddmMin[ddms] = GetStringValue(stat.Min, 2);
                ddmMax[ddms]  = GetStringValue(stat.Max, 2);
                ddmLeft[ddms]  = GetStringValue(stat.MinRel, 2);
                ddmRight[ddms]  = GetStringValue(stat.MaxRel, 2);
                ddmDiff[ddms]  = GetStringValue(stat.Diff, 2);
                ddmMaxErr[ddms]  = GetStringValue(stat.MaxErr, 2);

                // Pass criterion is an absolute MaxErr of at most 1.4; for example, MinRel -1.5
                // and MaxRel 1.0 give MaxErr -1.5, which is a Failed point.
                ResultCollection.Add(Math.Abs(stat.MaxErr) <= 1.4 ? ScriptResult.Passed : ScriptResult.Failed);
                // Last() is the entry just added, so the displayed string matches this point's
                // verdict.
                ddmResult[ddms] = ScriptResultHalper.GetDisplayName(ResultCollection.Last());
            }
            ScriptResultsKeyValue[DdmMin] = ddmMin;
            ScriptResultsKeyValue[DdmMax] = ddmMax;
            ScriptResultsKeyValue[DdmLeft] = ddmLeft;
            ScriptResultsKeyValue[DdmRight] = ddmRight;
            ScriptResultsKeyValue[DdmDiff] = ddmDiff;
            ScriptResultsKeyValue[DdmMaxErr] = ddmMaxErr;
            ScriptResultsKeyValue[DdmRezult] = ddmResult;

            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(0.5);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.None, progress);
            // With no measured points, both extremes default to 0.
            var max = stats.Any() ? stats.Max(a => a.MaxErr) : 0;
            var min = stats.Any() ? stats.Min(a => a.MaxErr) : 0;
            // Keeps the signed value of larger magnitude and takes max on a tie; for example, max
            // 0.9 and min -1.2 yield -1.2.
            max = Math.Abs(max) >= Math.Abs(min) ? max : min;
            // The verdict comes from GetMinResult over the collected results, separately from the
            // worst-error value just computed.
            var result = GetMinResult();
            ScriptResultsKeyValue[DdmMaxErrMax] = new[] { GetStringValue(max, 2) };
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) };
            
            // Returns the aggregated verdict, which is also stored under ResultKey.
            return result;
        }

        private async Task<Stats> GetStat(RruOutputChannel channel, double ddm, double period = 10, ProgressCallback progress =null)
        {
            // Statistics are reset before the accumulation wait, so the extremes read afterwards
            // come from this window only.
            await Ascd.Driver.ResetStatistics();

            // The message always says 10 seconds, whatever period is passed.
            progress("Накопление статистики, 10 сек.", null);
            await Wait(period);

            if (!await IsWordUpdatedIls(a => a.Word174.Exist, progress))
            {
                return null;
            }

            // Word 174 statistics are read from the RRU channel passed in; any value other than
            // Channel1 reads Channel2.
            var lastWord = (channel == RruOutputChannel.Channel1 ?
                (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word174 :
                (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word174);

            // Example with ddm -20, MinValue -0.215 and MaxValue -0.19: Min is -21.5, Max is -19,
            // MinRel is -1.5, MaxRel is 1.0 and Diff is 2.5.
            var stat = new Stats
            {
                Ddm = ddm,
                Max = lastWord.MaxValue * 100,
                Min = lastWord.MinValue * 100,
                MaxRel = lastWord.MaxValue * 100 - ddm,
                MinRel = lastWord.MinValue * 100 - ddm,
                Diff = (lastWord.MaxValue - lastWord.MinValue) * 100
            };
            
            // When the two magnitudes are equal, MaxRel is chosen.
            stat.MaxErr = Math.Abs(stat.MinRel) > Math.Abs(stat.MaxRel) ? stat.MinRel : stat.MaxRel;
            return stat;
        }
    }
}

/*
 * Measures a VOR receiver's azimuth error at 24 test bearings and records the readings as display
 * strings under fixed result keys. Default results are all dashes; the script body tunes the
 * generator to 108 and starts sending an ARINC 034 word. It then steps the generator azimuth from
 * 0 to 345 in 15-degree steps. At each step GetStat polls ARINC word 222 for a set period and
 * turns the readings into offsets from the expected bearing. Each triggered step is judged against
 * a 0.8-degree limit, and the RF and switching are restored before the overall result is stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class OperateVorAzimuthAccuracy : ScriptBase
    {
        public OperateVorAzimuthAccuracy(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, false)
        {
            Name = "Режим 'Работа'. VOR. Определение погрешности измерения азимута";
            Description = "Определение погрешности измерения азимута в режиме 'Работа'";
            // Five minutes 36 seconds works out to 24 steps of about 14 seconds each: a 3-second
            // settle plus a 10-second sampling window.
            EstimatedTime = TimeSpan.FromMinutes(5).Add(TimeSpan.FromSeconds(36));
        }

        /// <summary>
        /// Because 360 / 15 = 24, the index i / AzStep runs from 0 to 23 and matches the 24-entry
        /// arrays in the default results.
        /// </summary>
        private const int AzStep = 15;
        private const string ResultKey = "az_r";
        private const string AzMin = "az_mn";
        private const string AzMax = "az_mx";
        private const string AzLeft = "az_lt";
        private const string AzRight = "az_rt";
        private const string AzDiff = "az_diff";
        private const string AzMaxErr = "az_mxerr";
        private const string AzRezult = "azn_r";
        private const string AzMaxErrMax = "az_mxerrmx";

        public override void WriteChanges(OutputParameters value) { }

        /// <summary>
        /// Every key is prefilled with Dash, so bearings that are never measured (skipped, or cut
        /// short by cancellation) still show a placeholder.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new List<string> { Dash });
            // Starts with two entries, but ScriptBody later replaces it with a one-element array.
            ScriptResultsKeyValue.Add(AzMaxErrMax, new List<string>() { Dash, Dash });
            var azMin = new string[24];
            var azMax = new string[24];
            var azLeft = new string[24];
            var azRight = new string[24];
            var azDiff = new string[24];
            var azMaxErr = new string[24];
            var azResult = new string[24];
            for (var i = 0; i < 24; i++)
            {
                azMin[i] = Dash;
                azMax[i] = Dash;
                azLeft[i] = Dash;
                azRight[i] = Dash;
                azDiff[i] = Dash;
                azMaxErr[i] = Dash;
                azResult[i] = Dash;
            }
            ScriptResultsKeyValue.Add(AzMin, azMin);
            ScriptResultsKeyValue.Add(AzMax, azMax);
            ScriptResultsKeyValue.Add(AzLeft, azLeft);
            ScriptResultsKeyValue.Add(AzRight, azRight);
            ScriptResultsKeyValue.Add(AzDiff, azDiff);
            ScriptResultsKeyValue.Add(AzMaxErr, azMaxErr);
            ScriptResultsKeyValue.Add(AzRezult, azResult);
        }

        protected async override Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // All three channel settings are dereferenced with .Value below, so the script stops
            // here with Error when any of them is missing.
            if (Param.RruOutputChannel == null || Param.SourceID == null || Param.AscdOutputSelection == null)
            {
                progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
                return ScriptResult.Error;
            }
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.VOR, progress, PublishGeneratorData);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Navigation, progress);
            await SetStandbyMode(progress);
            var arincWord034 = new ArincWord034(Lib)
            {
                SourceId = Param.SourceID.Value,
                Frequence = 108
            };
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, arincWord034, Param.AscdOutputSelection.Value, progress);

            await Wait(2, progress);

            await Gspn1AscdHelper.SetFrequency(Generator.Driver, 108, progress, PublishGeneratorData);
            await Gspn1AscdHelper.SetVorPower(Generator.Driver, 1000, progress, PublishGeneratorData);
            // The generator output is switched from Navigation to Fidelity for the measurement and
            // switched back to Navigation after the loop.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Fidelity, progress);
            await Wait(0.5);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            await Wait(5);
            var stats = new List<Stats>();
            // These are working copies of the prefilled dash arrays; only measured slots are
            // overwritten, and the arrays are stored back after the loop.
            var azMin = ScriptResultsKeyValue[AzMin].ToArray();
            var azMax = ScriptResultsKeyValue[AzMax].ToArray();
            var azLeft = ScriptResultsKeyValue[AzLeft].ToArray();
            var azRight = ScriptResultsKeyValue[AzRight].ToArray();
            var azDiff = ScriptResultsKeyValue[AzDiff].ToArray();
            var azMaxErr = ScriptResultsKeyValue[AzMaxErr].ToArray();
            var azResult = ScriptResultsKeyValue[AzRezult].ToArray();
            for (var i = 0; i < 360; i += AzStep)
            {
                // A cancel only leaves the loop, so RF off, the switch back to Navigation and
                // result storage still run.
                if (cancel.IsCancellationRequested)
                    break;
                await Generator.Driver.SetAzimuth(i);
                progress(string.Format("Генератор. Азимут: {0} град.", i));
                var beaconType = Generator.Driver.BeaconType;
                var generatorPack = new GeneratorPack(beaconType, await Generator.Driver.GetModulation(), (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.Enable);
                PublishGeneratorData(generatorPack);

                await Wait(3, progress);
                // Only a Triggered state records data; any other state leaves that bearing's slots
                // as dashes and adds nothing to ResultCollection.
                var rruState = await CheckRruState(Param.RruOutputChannel.Value, 3, progress, CurrDevTypeEnum.RRU);

                switch (rruState)
                {
                    case RruState.Triggered:
                        // Device statistics are reset before each 10-second sampling window, so
                        // every bearing starts from fresh counters.
                        await Ascd.Driver.ResetStatistics();
                        var stat = await GetStat(Param.RruOutputChannel.Value, i, 10, progress);
                        progress(string.Format("Ожидаемый азимут: {0}, Мин/Макс [{1};{2}] Флуктуации: [{3}/{4}] Разброс: {5} Макс ошибка: {6}",
                            GetStringValue(stat.Azimuth), GetStringValue(stat.Min), GetStringValue(stat.Max),
                            GetStringValue(stat.MinRel), GetStringValue(stat.MaxRel), GetStringValue(stat.Diff), GetStringValue(stat.MaxErr)));
                        stats.Add(stat);
                        // The slot comes from the bearing, e.g. i = 45 gives slot 3.
                        azMin[i / AzStep] = GetStringValue(stat.Min);
                        azMax[i / AzStep] = GetStringValue(stat.Max);
                        azLeft[i / AzStep] = GetStringValue(stat.MinRel);
                        azRight[i / AzStep] = GetStringValue(stat.MaxRel);
                        azDiff[i / AzStep] = GetStringValue(stat.Diff);
                        azMaxErr[i / AzStep] = GetStringValue(stat.MaxErr);
                        // The pass rule compares the absolute signed error with 0.8, so -0.7
                        // passes and 0.9 fails.
                        ResultCollection.Add(Math.Abs(stat.MaxErr) <= 0.8 ? ScriptResult.Passed : ScriptResult.Failed);
                        azResult[i / AzStep] = ResultCollection.Last().GetDisplayName();
                        break;
                }
            }

            ScriptResultsKeyValue[AzMin] = azMin;
            ScriptResultsKeyValue[AzMax] = azMax;
            ScriptResultsKeyValue[AzLeft] = azLeft;
            ScriptResultsKeyValue[AzRight] = azRight;
            ScriptResultsKeyValue[AzDiff] = azDiff;
            ScriptResultsKeyValue[AzMaxErr] = azMaxErr;
            ScriptResultsKeyValue[AzRezult] = azResult;

            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(0.5);
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Navigation, progress);

            // With no triggered bearings, both extremes are 0.
            var max = stats.Any() ? stats.Max(a => a.MaxErr) : 0;
            var min = stats.Any() ? stats.Min(a => a.MaxErr) : 0;
            // Keeps whichever extreme has the larger magnitude and keeps its sign, e.g. max 0.3
            // and min -0.6 give -0.6; on a tie the max is kept.
            max = Math.Abs(max) >= Math.Abs(min) ? max : min;
            var scriptResult = GetMinResult();
            ScriptResultsKeyValue[AzMaxErrMax] = new[] { GetStringValue(max) };
            ScriptResultsKeyValue[ResultKey] = new[] { scriptResult.GetDisplayName() };
            return scriptResult;
        }

        private class Stats
        {
            public double Azimuth;
            public double Min;
            public double Max;
            public double MinRel;
            public double MaxRel;
            public double Diff;
            public double MaxErr;
            public ScriptResult Result;
        }

        /// <summary>
        /// Samples the receiver's bearing for period seconds and returns offsets from the expected
        /// azimuth, split into absolute values and signed relative errors.
        /// </summary>
        private async Task<Stats> GetStat(RruOutputChannel channel, double azimuth, double period = 10, ProgressCallback progress = null)
        {
            if (progress == null)
                progress = (m, d) => { };

            var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
            var result = new Stats();
            var statistic = new List<double>();
            var poluchenoCounter = 0;
            var proebanoConunter = 0;
            // Polling is time-bound rather than count-bound, so the number of requests depends on
            // how fast the driver replies.
            while (exitTime >= DateTime.Now)
            {
                var word = (channel == RruOutputChannel.Channel1
                    ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222
                    : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222);
                // Words with zero validity or the wrong SSM are only counted as misses and are
                // left out of the statistics.
                if (word.Validity == 0 || word.Word.Ssm != ESsmBNREnum.PlusminusSign)
                    proebanoConunter++;
                else
                {
                    var arinc222 = new ArincWord222(word.Word);
                    // A negative decoded bearing is moved into 0..360, e.g. -10 becomes 350.
                    var relazimuth = arinc222.Azimuth >= 0 ? arinc222.Azimuth : 360 + arinc222.Azimuth;
                    // The offset is wrapped into 0..360, so small errors sit near 0 or near 360:
                    // an expected 90 with a reading of 89.5 gives 359.5, and a reading of 90.3
                    // gives 0.3.
                    if (relazimuth - azimuth < 0)
                        relazimuth = 360 + (relazimuth - azimuth);
                    else
                        relazimuth = (relazimuth - azimuth);
                    statistic.Add(relazimuth);
                    poluchenoCounter++;
                }
            }
            // With no valid samples, both are 0, the first branch below applies, and every offset
            // and MaxErr come out as 0.
            var max = statistic.Any() ? statistic.Max() : 0;
            var min = statistic.Any() ? statistic.Min() : 0;
            // center is half of max - min; it only serves as a threshold to find the samples on
            // each side of the wrap gap.
            var center = (max - min) / 2;
            var maxCenter = statistic.Any(a => a >= center) ? statistic.Where(a => a >= center).Min() : max;
            var minCenter = statistic.Any(a => a <= center) ? statistic.Where(a => a <= center).Max() : min;
            // If all offsets are at or below 180, they are positive errors; if all are at or above
            // 180, subtracting 360 turns them negative, e.g. 359.5 gives -0.5.
            if (max <= 180 || min >= 180)
            {
                if (max <= 180)
                {
                    result.Max = max;
                    result.Min = min;
                    result.MaxRel = max;
                    result.MinRel = min;
                }
                if (min >= 180)
                {
                    result.Max = max;
                    result.Min = min;
                    result.MaxRel = max - 360;
                    result.MinRel = min - 360;
                }
            }
            else
            {
                // In this mixed case, with a span of at most 180, the sign is chosen from center.
                if ((max - min) <= 180)
                {
                    result.Max = max;
                    result.Min = min;
                    if (center <= 180)
                    {
                        result.MaxRel = max;
                        result.MinRel = min;
                    }
                    else
                    {
                        result.MaxRel = max - 360;
                        result.MinRel = min - 360;
                    }
                }
                else
                {
                    // Readings that straddle 0: for samples 0.3 and 359.5, center is 179.6,
                    // minCenter is 0.3 and maxCenter is 359.5. That gives MaxRel 0.3 and MinRel
                    // -0.5, with Max and Min swapped in name.
                    result.Max = minCenter;
                    result.Min = maxCenter;
                    result.MaxRel = minCenter;
                    result.MinRel = maxCenter - 360;
                }
            }
            // The expected bearing is shown in the range -180..180, e.g. 270 becomes -90.
            result.Azimuth = azimuth > 180 ? azimuth - 360 : azimuth;
            // The offsets are turned back into absolute bearings: with an expected bearing of 90,
            // an offset of 0.3 becomes 90.3 and an offset of 359.5 becomes 449.5 - 360 = 89.5.
            result.Max = result.Max + azimuth < 360 ? result.Max + azimuth : result.Max + azimuth - 360;
            result.Max = result.Max > 180 ? result.Max - 360 : result.Max;
            result.Min = result.Min + azimuth < 360 ? result.Min + azimuth : result.Min + azimuth - 360;
            result.Min = result.Min > 180 ? result.Min - 360 : result.Min;
            // In the straddling example, the spread is 0.3 - (-0.5) = 0.8.
            result.Diff = result.MaxRel - result.MinRel;
            // The error with the larger magnitude is kept with its sign (-0.5 over 0.3); on a tie
            // MaxRel wins.
            result.MaxErr = (Math.Abs(result.MinRel) > Math.Abs(result.MaxRel) ? result.MinRel : result.MaxRel);
            // When the limit is exceeded, every raw offset is reported so the failing samples can
            // be inspected.
            if (Math.Abs(result.MaxErr) > 0.8)
            {
                var str = string.Empty;
                statistic.ForEach(a => str += GetStringValue(a) + ",");
                progress(str);
            }
            // The success rate is the share of polls that gave a usable word, e.g. 40 good out of
            // 50 gives 80.
            progress(string.Format("Всего запросов: {0}. Процент успешных запросов азимута: {1}", (poluchenoCounter + proebanoConunter), GetStringValue(poluchenoCounter * 100.0 / (poluchenoCounter + proebanoConunter))));
            return result;
        }
    }
}

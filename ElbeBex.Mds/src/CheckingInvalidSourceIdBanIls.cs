/*
 * Checks over ARINC-429 that the unit answers only requests addressed to its own kit. For four
 * pairings of the source ID in word 105 and the assigned RRU kit, Check assigns the kit and sends
 * word 105 cyclically from the ASCD. It then reads whether word 105 appears on the configured
 * output channel, stops sending and records a per-pairing result. ScriptBody needs three optional
 * parameters and sets the RRU input first. It merges the four results into IdKitR.
 */
namespace ElbeBex.Mds
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Core;
    using CommonKit;
    using Net;
    using Net.Services.ASCD;
    using Net.Services.Mds;
    using global::Tormeno.Net.Desc;
    using Drivers;

    #endregion

    /// <summary>
    ///     ARINC-429. Проверка отсутствия выдачи слов на запросы чужого комплекта.
    /// </summary>
    public class CheckingInvalidSourceIdBanIls : ScriptBase
    {
        #region Construct

        /// <summary>
        /// Int32.MinValue and null defaults are passed to the base unchanged.
        /// </summary>
        public CheckingInvalidSourceIdBanIls(
            IAscdComplexService service,
            iDeviceLibrary lib,
            int sequenceNumber = Int32.MinValue,
            IEnumerable<IScript> myDependencies = null)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "ARINC-429. Проверка отсутствия выдачи слов на запросы чужого комплекта.";
            Description = "Проверка отсутствия выдачи слов на запросы чужого комплекта.";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(8));
        }
        #endregion

        public override void WriteChanges(OutputParameters value)
        {

        }

        protected override void MakeDefautlScriptResult()
        {
            foreach (var key in typeof(SourceIdBanResultKey).GetEnumValues().Cast<SourceIdBanResultKey>())
            {
                // Check later overwrites each pairing's entry and ScriptBody the IdKitR entry.
                ScriptResultsKeyValue.Add(SourceIdBanResultKeyHelper.GetStringName(key), new[] { Dash });
            }
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Any missing parameter ends the script as Failed before the RRU input is set or any
            // entry is written.
            if (!Param.RruInputSelection.HasValue || !Param.AscdOutputSelection.HasValue || !Param.RruOutputChannel.HasValue)
            {
                return ScriptResult.Failed;
            }

            await Drivers.MdsHelper.SetRruInput(Ascd.Driver, Param.RruInputSelection.Value, progress);

            var result = await Check(ESourceIDEnum.типаКомплект1, EKitOutputEnum.типаКомплект1, progress);
            // Merging keeps the result with the lowest underlying enum value; each Check finishes
            // before the next starts, in the order shown.
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.типаКомплект1, EKitOutputEnum.типаКомплект2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.типаКомплект2, EKitOutputEnum.типаКомплект2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.типаКомплект2, EKitOutputEnum.типаКомплект1, progress), (int)result);
            ScriptResultsKeyValue[SourceIdBanResultKeyHelper.GetStringName(SourceIdBanResultKey.IdKitR)] = new[] { ScriptResultHalper.GetDisplayName(result) };
            return result;
        }

        private async Task<ScriptResult> Check(ESourceIDEnum sourceId, EKitOutputEnum kit, ProgressCallback progress)
        {
            // Returns Failed without touching the device or the result table when either parameter
            // is missing.
            if (!Param.AscdOutputSelection.HasValue || !Param.RruOutputChannel.HasValue)
            {
                return ScriptResult.Failed;
            }

            await Drivers.MdsHelper.SetRruKit(Ascd.Driver, kit, progress);


            var word = new ArincWord105(Lib);
            word.SourceId = sourceId;
            word.Angle = 0;
            word.Word.Ssm = ESsmBNREnum.типаOpenCircuit;

            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);
            await Wait(1, progress);

            bool isExist;
            // Only Channel1 reads channel 1; Both and Channel2 read channel 2.
            if (Param.RruOutputChannel == RruOutputChannel.Channel1)
            {
                var words = await Ascd.Driver.ArincWordIntervalStatisticsIls();
                isExist = words.Channel1.Word105.Exist != 0;
            }
            else
            {
                var words = await Ascd.Driver.ArincWordIntervalStatisticsIls();
                isExist = words.Channel2.Word105.Exist != 0;
            }

            await Presettings.AscdStopCyclicSending(Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);

            // Passed when presence matches the pairing: source Kit 1 with kit Kit 1 needs the word
            // present, source Kit 1 with kit Kit 2 needs it absent.
            var result = isExist == EqualsId(sourceId, kit) ? ScriptResult.Passed : ScriptResult.Failed;
            var key = SourceIdBanResultKeyHelper.GetKey(sourceId, kit);
            ScriptResultsKeyValue[SourceIdBanResultKeyHelper.GetStringName(key)] = new[] { ScriptResultHalper.GetDisplayName(result) };
            progress(string.Format("Получатель '{0}' - Комплект БРП '{1}': Выдача слова {2}: {3}", sourceId.GetDisplayName(), kit.GetDisplayName(), AddressToString(word.Address), isExist ? "присутствует" : "отсутствует"));

            return result;

        }

        /// <summary>
        /// Kit 1 maps to 1 and every other value to 2, so two non-Kit-1 values count as equal.
        /// </summary>
        private bool EqualsId(ESourceIDEnum sourceId, EKitOutputEnum kit)
        {
            var i = sourceId == ESourceIDEnum.типаКомплект1 ? 1 : 2;
            var j = kit == EKitOutputEnum.типаКомплект1 ? 1 : 2;
            return i == j;
        }
    }
}

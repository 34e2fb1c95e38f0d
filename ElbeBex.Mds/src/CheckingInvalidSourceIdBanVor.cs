/*
 * Runs an ARINC-429 check that word 034 reaches the selected RRU output only when the word's
 * source id matches the active RRU kit. ScriptBody sets the RRU input once. It then calls Check
 * for four source/kit pairs in the order EN_1/kit 1, EN_1/kit 2, EN_2/kit 2, EN_2/kit 1. Each
 * Check switches the kit, sends the word cyclically, reads the interval statistics and stops
 * sending. It also stores its verdict under a key built by the helper class. The overall verdict
 * is the lowest of the four and is stored under IdKitR.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Converts SourceIdBanResultKey values to the result-table key strings, and finds the key that
    /// belongs to a source id and kit pair.
    /// </summary>
    internal static class SourceIdBanResultKeyHelper
    {
        /// <summary>
        /// The five listed members get fixed lowercase keys. Any other member falls back to its
        /// enum name ("G" format), so it still gets a key without a new case.
        /// </summary>
        public static string GetStringName(this SourceIdBanResultKey key)
        {
            switch (key)
            {
                case SourceIdBanResultKey.Id1Kit1: return "id1kit1";
                case SourceIdBanResultKey.Id1Kit2: return "id1kit2";
                case SourceIdBanResultKey.Id2Kit1: return "id2kit1";
                case SourceIdBanResultKey.Id2Kit2: return "id2kit2";
                case SourceIdBanResultKey.IdKitR: return "id_kit_r";
                default: return key.ToString("G");
            }
        }

        /// <summary>
        /// Builds a name such as "Id2Kit1": EN_1 gives 1 and any other source gives 2; EN_KOMPL_1
        /// gives 1 and any other kit gives 2. It then returns the member with that name, ignoring
        /// case. If no member matches, FirstOrDefault returns the enum's zero value.
        /// </summary>
        public static SourceIdBanResultKey GetKey(ESourceIDEnum sourceId, EKitOutputEnum kit)
        {
            var strKey = $"Id{(sourceId == ESourceIDEnum.EN_1 ? 1 : 2)}Kit{(kit == EKitOutputEnum.EN_KOMPL_1 ? 1 : 2)}";
            return Enum.GetValues(typeof(SourceIdBanResultKey)).Cast<SourceIdBanResultKey>().FirstOrDefault(a => a.ToString("G").Equals(strKey, StringComparison.OrdinalIgnoreCase));
        }
    }
    public class CheckingInvalidSourceIdBanVor : ScriptBase
    {
        public CheckingInvalidSourceIdBanVor(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber = int.MinValue, IEnumerable<IScript> myDependencies = null)
            : base(service, lib, sequenceNumber, myDependencies, false, false)
        {
            Name = "ARINC-429. Проверка отсутствия выдачи слов на запросы чужого комплекта.";
            Description = "Проверка отсутствия выдачи слов на запросы чужого комплекта.";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(6));
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every key, including the overall IdKitR key, with one Dash, so the table is
        /// complete before any check writes to it.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            foreach (SourceIdBanResultKey key in Enum.GetValues(typeof(SourceIdBanResultKey)))
            {
                ScriptResultsKeyValue.Add(key.GetStringName(), new[] { Dash });
            }
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, CommonKit.ProgressCallback progress)
        {
            // Check dereferences AscdOutputSelection and RruOutputChannel, so the script fails
            // before touching hardware if any setting is missing.
            if (Param.RruInputSelection == null || Param.AscdOutputSelection == null || Param.RruOutputChannel == null)
            {
                return ScriptResult.Failed;
            }

            await Drivers.MdsHelper.SetRruInput(Ascd.Driver, Param.RruInputSelection.Value, progress);
            var result = await Check(ESourceIDEnum.EN_1, EKitOutputEnum.EN_KOMPL_1, progress);
            // Math.Min on the underlying ints keeps the lowest result value seen so far, so any
            // single check with a lower value sets the overall result.
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.EN_1, EKitOutputEnum.EN_KOMPL_2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.EN_2, EKitOutputEnum.EN_KOMPL_2, progress), (int)result);
            result = (ScriptResult)Math.Min((int)await Check(ESourceIDEnum.EN_2, EKitOutputEnum.EN_KOMPL_1, progress), (int)result);
            ScriptResultsKeyValue[SourceIdBanResultKeyHelper.GetStringName(SourceIdBanResultKey.IdKitR)] = new[] { ScriptResultHalper.GetDisplayName(result) };

            return result;
        }

        /// <summary>
        /// Sets the kit, then builds word 034 with the given source id, frequency 108.0 and normal
        /// BCD SSM. It starts cyclic sending, waits, reads the statistics for one channel and stops
        /// sending. The check passes when the presence of the word equals EqualsId. For example,
        /// EN_1 with kit 2 gives EqualsId false, so the word must be absent.
        /// </summary>
        private async Task<ScriptResult> Check(ESourceIDEnum sourceId, EKitOutputEnum kit, CommonKit.ProgressCallback progress)
        {
            if (Param.AscdOutputSelection == null || Param.RruOutputChannel == null)
            {
                return ScriptResult.Failed;
            }
            await Drivers.MdsHelper.SetRruKit(Ascd.Driver, kit, progress);
            var word = new ArincWord034(Lib) { SourceId = sourceId, Frequence = 108.0, Word = { Ssm = ESsmBCDEnum.EN_BCD_Normal } };
            await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);
            await Wait(1, progress);
            bool isExist;
            // Channel1 reads the Channel1 statistics; any other channel value reads Channel2.
            if (Param.RruOutputChannel == RruOutputChannel.Channel1)
            {
                var res = await Ascd.Driver.ArincWordIntervalStatisticsVor();
                isExist = res.Channel1.Word034.Exist != 0;
            }
            else
            {
                var res = await Ascd.Driver.ArincWordIntervalStatisticsVor();
                isExist = res.Channel2.Word034.Exist != 0;
            }
            // Sending is stopped before the verdict is computed, so the next Check starts with no
            // word being sent.
            await Presettings.AscdStopCyclicSending(Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);
            var ret = isExist == EqualsId(sourceId, kit) ? ScriptResult.Passed : ScriptResult.Failed;
            // Stores a [verdict] entry under the key for this pair; GetKey turns EN_2 with kit 1
            // into Id2Kit1, for example.
            var key = SourceIdBanResultKeyHelper.GetKey(sourceId, kit);
            ScriptResultsKeyValue[key.GetStringName()] = new[] { ScriptResultHalper.GetDisplayName(ret) };
            progress($@"Получатель '{sourceId.GetDisplayName()}' - Комплект БРП '{kit.GetDisplayName()}': Выдача слова {AddressToString(word.Address)}: {(isExist ? "присутствует" : "отсутствует")}");
            return ret;
        }

        /// <summary>
        /// Returns true for EN_1 with EN_KOMPL_1, and for any other source with any other kit.
        /// These are the pairs where the word is expected.
        /// </summary>
        private bool EqualsId(ESourceIDEnum sourceId, EKitOutputEnum kit)
        {
            var a = sourceId == ESourceIDEnum.EN_1 ? 1 : 2;
            var b = kit == EKitOutputEnum.EN_KOMPL_1 ? 1 : 2;
            return a == b;
        }
    }
}

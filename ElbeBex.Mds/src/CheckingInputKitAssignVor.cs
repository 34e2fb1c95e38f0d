using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Script that checks the device answers both kit-number assignments: it sets the output
    /// selector to Kit 1 and then Kit 2, waits, and reads back the source ID carried in word 222 on
    /// the configured output channel. Per-kit results and a combined result go into
    /// ScriptResultsKeyValue. The source ID and output kit it settles on are stored in Param for
    /// WriteChanges.
    /// </summary>
    public class CheckingInputKitAssignVor : ScriptBase
    {
        /// <summary>
        /// Seconds to wait after each selector change before polling for word 222; used twice, so
        /// the two waits take 6 s.
        /// </summary>
        private const int Delay = 3;

        public CheckingInputKitAssignVor(IAscdComplexService service, 
            global::Tormeno.Net.Desc.iDeviceLibrary lib,
            int sequenceNumber, 
            System.Collections.Generic.IEnumerable<IScript> myDependencies) 
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "Дискретные входы назначения номера комплекта";
            Description = "Проверка возможности работы БРП в режиме 'Комплект 1'/'Комплект 2'";
            // Seven seconds in total: the two 3-second waits plus time for the reads.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(7));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The current selector is read first so that writing it back changes only Kit and
            // keeps its other fields.
            var selector = await Ascd.Driver.GetVorOutputSelector();

            selector.Kit = EKitOutputEnum.Kit1;

            progress("Назначение номера комплекта: 'Комплект 1'");

            // The setter is given a callback that copies the locally changed selector into the
            // driver's instance.
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

            progress($"Ожидание смены номера комплекта {Delay} сек.");

            await Task.Delay(TimeSpan.FromSeconds(Delay));

            // Without word 222 there is no source ID to compare, so the Kit 1 entry is set to
            // Unknown while the overall result becomes Failed.
            var t1 = await IsWordUpdatedVor(a => a.Word222.Exist, progress);

            ScriptResult result;

            if (!t1)
            {
                progress("Отсутствует выдача слова 222. Завершение тестирования");
                ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                result = ScriptResult.Failed;
            }
            else
            {
                var word = await Ascd.Driver.ArincWordsVor();

                // Channel 1 is read when the output channel is Channel1 or Both; any other setting
                // reads Channel 2.
                var s = ((Param.RruOutputChannel == RruOutputChannel.Channel1 || Param.RruOutputChannel == RruOutputChannel.Both)? 
                    word.Channel1 : word.Channel2); 
                                        
                if (s.Word222.Word.SourceID == ESourceIDEnum.Kit1)
                {
                    progress("Считанный идентификатор источника: 'Комплект 1' (Соответствует назначенному)");
                    // Param is updated only when Kit 1 is confirmed; on failure it keeps its
                    // previous values.
                    Param.OutputKit = EKitOutputEnum.Kit1;
                    Param.SourceID = ESourceIDEnum.Kit1;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                    result = ScriptResult.Passed;
                }
                else
                {
                    // Any source ID other than Kit2 is reported as 'Комплект 3' here.
                    progress($"Считанный идентификатор источника: '{(s.Word222.Word.SourceID == ESourceIDEnum.Kit2 ? "Комплект 2" : "Комплект 3")}' (Не соответствует назначенному)");
                    result = ScriptResult.Failed;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }

            // The Kit 2 phase runs even after a Kit 1 failure, reusing the same selector object.
            selector.Kit = EKitOutputEnum.Kit2;

            progress("Назначение номера комплекта: 'Комплект 2'");

            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

            progress($"Ожидание смены номера комплекта {Delay} сек.");

            await Task.Delay(TimeSpan.FromSeconds(Delay));

            var t2 = await IsWordUpdatedVor(a => a.Word222.Exist, progress);

            if (!t2)
            {
                progress("Отсутствует выдача слова 222. Завершение тестирования");
                ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                // Failed from the Kit 1 phase stays Failed; a Kit 1 pass becomes Unknown.
                result = result == ScriptResult.Failed ? ScriptResult.Failed : ScriptResult.Unknown;
            }
            else
            {
                var word = await Ascd.Driver.ArincWordsVor();

                var s = (Param.RruOutputChannel == RruOutputChannel.Channel1 || Param.RruOutputChannel == RruOutputChannel.Both)
                    ? word.Channel1 : word.Channel2;

                if (s.Word222.Word.SourceID == ESourceIDEnum.Kit2)
                {
                    progress("Считанный идентификатор источника: 'Комплект 2' (Соответствует назначенному)");
                    // The overall result is Passed only when both kits match; Kit 1 failed and Kit
                    // 2 passed gives Unknown.
                    result = result == ScriptResult.Failed ? ScriptResult.Unknown : ScriptResult.Passed;
                    // With both kits passing, Param returns to Kit 1; after a Kit 1 failure, it
                    // keeps Kit 2, the only kit confirmed.
                    Param.OutputKit = result == ScriptResult.Passed ? EKitOutputEnum.Kit1 : EKitOutputEnum.Kit2;
                    Param.SourceID = result == ScriptResult.Passed ? ESourceIDEnum.Kit1  : ESourceIDEnum.Kit2;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                }
                else
                {
                    progress($"Считанный идентификатор источника: '{(s.Word222.Word.SourceID == ESourceIDEnum.Kit1 ? "Комплект 1" : "Комплект 3")}' (Не соответствует назначенному)");
                    // A Kit 1 pass followed by a Kit 2 mismatch gives Unknown; Failed stays
                    // Failed.
                    result = result == ScriptResult.Passed ? ScriptResult.Unknown : ScriptResult.Failed;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }
            // The combined verdict is stored under KitR next to the per-kit entries.
            ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.KitR)] = new[] {ScriptResultHalper.GetDisplayName(result)};
            return result;
        }

        /// <summary>
        /// Every InKitResultKey gets a dash placeholder, so keys that ScriptBody does not reach
        /// still show a value; ScriptBody later overwrites entries by indexer.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            foreach (var key in Enum.GetValues(typeof(InKitResultKey)).Cast<InKitResultKey>())
            {
                ScriptResultsKeyValue.Add(InKitResultKeyHelper.GetStringName(key), new[] { Dash });
            }
        }

        /// <summary>
        /// Passes on the values that ScriptBody left in Param, which are set only on a matching
        /// read.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
            value.SourceID = Param.SourceID;
            value.OutputKit = Param.OutputKit;
        }
    }
}

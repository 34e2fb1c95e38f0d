/*
 * Checks that the unit under test honours its kit-number assignment inputs. It writes Kit 1 and
 * then Kit 2 into the ILS output selector and waits after each write. It then confirms word 173 is
 * being updated and compares the source ID read from that word with the assigned kit. The two
 * sub-results go under the Kit1 and Kit2 keys and are merged into KitR. Matching kits are stored
 * in Param, which WriteChanges later copies into the output parameters.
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
    using Drivers;

    using Net;
    using Net.Services.ASCD;
    using global::Tormeno.Net.Desc;

    #endregion

    /// <summary>
    ///     Проверка входов назначения комплекта ИЛС
    /// </summary>
    public class CheckingInputKitAssignIls : ScriptBase
    {
        #region

        /// <summary>
        /// Seconds to wait after each selector write before word 173 is checked; the two waits make
        /// up 6 of the 8 seconds in EstimatedTime.
        /// </summary>
        private const int Delay = 3;

        #endregion

        #region Construct

        public CheckingInputKitAssignIls(
            IAscdComplexService service,
            iDeviceLibrary lib,
            int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies)
        {
            Name = "Дискретные входы назначения номера комплекта";
            Description = "Проверка возможности работы БРП в режиме 'Комплект 1'/'Комплект 2'";

            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(8));
        }

        #endregion

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The selector is read once and reused for both writes, so only Kit changes and its
            // other fields keep the values just read.
            var selector = await Ascd.Driver.GetIlsOutputSelector();

            selector.Kit = EKitOutputEnum.типаКомплект1;
            progress("Назначение номера комплекта: 'Комплект 1'");
            // The driver passes its selector instance to the lambda, which copies the locally
            // edited selector into it.
            await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress(string.Format("Ожидание смены номера комплекта {0} сек.", Delay));
            await Task.Delay(TimeSpan.FromSeconds(Delay));

            // If word 173 is not updated, Kit1 is shown as Unknown but the running result becomes
            // Failed, and the Kit 2 check still runs.
            var can = await IsWordUpdatedIls(a => a.Word173.Exist, progress);
            ScriptResult result;
            if (!can)
            {
                progress("Отсутствует выдача слова 173. Завершение тестирования");
                ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                result = ScriptResult.Failed;
            }
            else
            {
                var words = await Ascd.Driver.ArincWordsIls();
                // Channel 1 is read when the configured output channel is Channel1 or Both; any
                // other setting reads channel 2.
                var word173 = (Param.RruOutputChannel == RruOutputChannel.Channel1 || Param.RruOutputChannel == RruOutputChannel.Both) ? words.Channel1.Word173.Word : words.Channel2.Word173.Word;
                if (word173.SourceID == ESourceIDEnum.типаКомплект1)
                {
                    progress("Считанный идентификатор источника: 'Комплект 1' (Соответствует назначенному)");
                    Param.OutputKit = EKitOutputEnum.типаКомплект1;
                    Param.SourceID = ESourceIDEnum.типаКомплект1;

                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                    result = ScriptResult.Passed;
                }
                else
                {
                    // Any source ID other than Kit 2 is reported as 'Комплект 3'.
                    progress(string.Format("Считанный идентификатор источника: '{0}' (Не соответствует назначенному)", word173.SourceID == ESourceIDEnum.типаКомплект2 ? "Комплект 2" : "Комплект 3"));
                    result = ScriptResult.Failed;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit1)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }

            selector.Kit = EKitOutputEnum.типаКомплект2;
            progress("Назначение номера комплекта: 'Комплект 2'");
            await Ascd.Driver.SetIlsOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress(string.Format("Ожидание смены номера комплекта {0} сек.", Delay));
            await Task.Delay(TimeSpan.FromSeconds(Delay));

            can = await IsWordUpdatedIls(a => a.Word173.Exist, progress);
            if (!can)
            {
                progress("Отсутствует выдача слова 173. Завершение тестирования");
                ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                // A missing word keeps a failed Kit 1 as Failed and turns a passed Kit 1 into
                // Unknown.
                result = result != ScriptResult.Failed ? ScriptResult.Unknown : ScriptResult.Failed;
            }
            else
            {
                var words = await Ascd.Driver.ArincWordsIls();
                var word173 = (Param.RruOutputChannel == RruOutputChannel.Channel1 || Param.RruOutputChannel == RruOutputChannel.Both) ? words.Channel1.Word173.Word : words.Channel2.Word173.Word;
                if (word173.SourceID == ESourceIDEnum.типаКомплект2)
                {
                    progress("Считанный идентификатор источника: 'Комплект 2' (Соответствует назначенному)");
                    // After a Kit 2 match the result is Passed only if Kit 1 also passed,
                    // otherwise Unknown.
                    result = result == ScriptResult.Failed ? ScriptResult.Unknown : ScriptResult.Passed;
                    // These read the result just updated: both kits passed records Kit 1, only Kit
                    // 2 passed records Kit 2; if Kit 2 did not match, Param keeps whatever Kit 1
                    // left.
                    Param.OutputKit = result == ScriptResult.Passed ? EKitOutputEnum.типаКомплект1 : EKitOutputEnum.типаКомплект2;
                    Param.SourceID = result == ScriptResult.Passed ? ESourceIDEnum.типаКомплект1 : ESourceIDEnum.типаКомплект2;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };
                }
                else
                {
                    progress(string.Format("Считанный идентификатор источника: '{0}' (Не соответствует назначенному)", word173.SourceID == ESourceIDEnum.типаКомплект1 ? "Комплект 1" : "Комплект 3"));
                    // Kit 1 pass plus Kit 2 mismatch gives Unknown; Kit 1 failure stays Failed.
                    result = result == ScriptResult.Passed ? ScriptResult.Unknown : ScriptResult.Failed;
                    ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.Kit2)] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }

            // KitR holds the merged verdict: Passed when both kits matched, Failed when neither
            // did, Unknown for any mixed outcome.
            ScriptResultsKeyValue[InKitResultKeyHelper.GetStringName(InKitResultKey.KitR)] = new[] { ScriptResultHalper.GetDisplayName(result) };
            return result;
        }

        protected override void MakeDefautlScriptResult()
        {
            // Every InKitResultKey starts with a dash placeholder that ScriptBody overwrites by
            // key.
            foreach (var key in typeof(InKitResultKey).GetEnumValues().Cast<InKitResultKey>())
            {
                ScriptResultsKeyValue.Add(InKitResultKeyHelper.GetStringName(key), new[] { Dash });
            }
        }

        /// <summary>
        /// Copies the kit and source ID stored in Param during ScriptBody.
        /// </summary>
        public override void WriteChanges(OutputParameters value)
        {
            value.SourceID = Param.SourceID;
            value.OutputKit = Param.OutputKit;
        }
    }
}

/*
 * Runs a check of the 'Запрет РПМ' discrete input in 'Контроль' mode. RpmBan is set On through the
 * VOR output selector, the oscilloscope is set up on channel 1, and self-test mode is started.
 * Four checks then run in order: capture trigger, peak-to-peak amplitude, the span marker of word
 * 222 and the three modulation indicators. Each check appends a verdict to ResultCollection and
 * publishes it under its own key. RpmBan is then switched Off, and the combined verdict is stored
 * and returned.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;

#endregion

namespace ElbeBex.Mds
{
    public class CheckingRPMOffControl : AnalogControlScriptBase
    {
        #region Fields

        /// <summary>
        /// Each constant keys one entry of ScriptResultsKeyValue. It is seeded in
        /// MakeDefautlScriptResult and overwritten by the matching region of ScriptBody.
        /// </summary>
        private const string ResultKey = "TLFRt_r";
        private const string AOnResultKey = "TLFRt_a";
        private const string ROnResultKey = "TLFRt_e";
        private const string SpanMarkerResultKey = "TLFRt_w";
        private const string IndicatorsResultKey = "TLFRt_d";

        #endregion

        #region Constructor

        public CheckingRPMOffControl(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, false, true)
        {
            Name = "Режим 'Контроль'. Marker. Дискретный вход 'Запрет РПМ'";
            Description = "Проверка работоспособности дискретного входа 'Запрет РПМ' в режиме 'Контроль'";
            // Zero minutes plus 52 seconds gives an estimate of 52 seconds.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(52));
        }

        #endregion

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every key with Dash placeholders, so an entry whose check never ran still shows a
        /// value. ScriptBody later replaces them through the indexer, which needs the keys to exist
        /// already.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(AOnResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(ROnResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(SpanMarkerResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(IndicatorsResultKey, new[] { Dash, Dash });
        }

        /// <summary>
        /// Only reports the title and bitfield text of the 400, 1300 and 3000 Hz modulation fields.
        /// The pass/fail decision on the same fields is made separately in ScriptBody.
        /// </summary>
        private void PrintVorModulationIndicators(SVorInputIndicator indicator, ProgressCallback progress)
        {
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation400HzItemProxyType().Title,
                indicator.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation1300HzItemProxyType().Title,
                indicator.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()));
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation3000HzItemProxyType().Title,
                indicator.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()));
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // The device is put in standby before RpmBan is switched On. It is put back in standby
            // at the end, before RpmBan is switched Off.
            await SetStandbyMode(progress, CurrDevTypeEnum.Cuu);

            //Настраиваем осциллограф
            await Ascd.Driver.SetOscilloscopeVor(EVorCommutationEnum.F, progress);

            // Read-modify-write: the current selector state is fetched and only RpmBan is changed.
            // It is then copied into the driver's instance, so the other selector fields keep
            // their values.
            var selector = await Ascd.Driver.GetVorOutputSelector();
            selector.RpmBan = ERpmBanEnum.On;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            //Индикция на панели
            progress(string.Format("{0}: {1}", selector.RpmBanItemProxyType().Title,
                selector.RpmBanGetInstance().GetBitfieldStringValue()));

            await Wait(1, progress);

            // The same channel is used for coupling, position and the later PkPk read, so all
            // three refer to one input.
            const ChannelEnum channel = ChannelEnum.Ch1;
            //Настройка параметров Общего блока
            await
                Oscilloscope.Driver.SetCommonParameters(channel, CouplingEnum.Ac, TriggerMode.Normal, 3);
            //Настройка параметров блоков осциллографа
            await Oscilloscope.Driver.SetPositionParameters(channel, 0.5, 0, 2);
            //настройка временных параметров
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.NOISErej);

            await Wait(1, progress);

            //настраиваем КГ
            await SetSelfTestMode(progress, CurrDevTypeEnum.Cuu);

            #region TLFRt_a Тригерный уровень

            await Wait(0.5, progress);

            // If RunAndWaitAcqComplete returns true, the check is recorded as Failed; if it
            // returns false, the check is Passed. So the check passes only when nothing completes
            // an acquisition.
            ResultCollection.Add(await Oscilloscope.Driver.RunAndWaitAcqComplete(15)
                ? ScriptResult.Failed
                : ScriptResult.Passed);

            var pkpk = await Oscilloscope.Driver.GetPkPk(channel);
            var data = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(data);

            // The message reads "absent" for a Passed verdict and "present" otherwise. Last() is
            // the verdict just added above.
            progress(
                string.Format("'Запрет РПМ'. Сигнал {0}",
                    ResultCollection.Last() == ScriptResult.Passed ? "отсутствует" : "присутствует"));

            // Both slots hold the same display name of the capture verdict.
            ScriptResultsKeyValue[ROnResultKey] = new[]
            {
                ScriptResultHalper.GetDisplayName(ResultCollection.Last()),
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())
            };

            // The bound is strict. For example, a pkpk of 4.2 gives Passed, while 6.0 or more
            // gives Failed. The measured value and its verdict are stored together.
            ResultCollection.Add(pkpk < 6 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[AOnResultKey] = new[] { GetStringValue(pkpk), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            progress(string.Format("'Запрет РПМ'. Амплитуда, КГ отключен: {0} В ({1})", GetStringValue(pkpk),
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

            #endregion



            #region TLFRt_w Слово СПАН и маркерный приемник

            // Waits 10 before polling word 222, so the unit has time to update the word after
            // self-test starts.
            await Wait(10, progress);

            var result = await IsWordUpdatedVor(a => a.Word222.Exist, progress);
            // Both conditions are required. A missing word 222 or an unset RruOutputChannel gives
            // Error rather than Failed, and takes the else branch below.
            if (result && Param.RruOutputChannel.HasValue)
            {
                switch (Param.RruOutputChannel)
                {
                    // Channel1 reads word 222 from the Channel1 words.
                    case RruOutputChannel.Channel1:
                        var word = (await Ascd.Driver.ArincWordsVor()).Channel1.Word222.Word;
                        ResultCollection.Add(word.SpanMarker == ESpanMarkerEnum.On
                            ? ScriptResult.Passed
                            : ScriptResult.Failed);
                        ScriptResultsKeyValue[SpanMarkerResultKey] = new[]
                            {ScriptResultHalper.GetDisplayName(ResultCollection.Last())};
                        progress(string.Format("'Запрет РПМ'. {0}: {1}", word.SpanMarkerItemProxyType().Title,
                            word.SpanMarkerGetInstance().GetBitfieldStringValue()));
                        break;
                    // Any other set value of RruOutputChannel falls here and reads the Channel2
                    // words.
                    default:
                        var word2 = (await Ascd.Driver.ArincWordsVor()).Channel2.Word222.Word;
                        ResultCollection.Add(word2.SpanMarker == ESpanMarkerEnum.On
                            ? ScriptResult.Passed
                            : ScriptResult.Failed);
                        ScriptResultsKeyValue[SpanMarkerResultKey] = new[]
                            {ScriptResultHalper.GetDisplayName(ResultCollection.Last())};
                        progress(string.Format("'Запрет РПМ'. {0}: {1}", word2.SpanMarkerItemProxyType().Title,
                            word2.SpanMarkerGetInstance().GetBitfieldStringValue()));
                        break;
                }
            }
            else
            {
                ResultCollection.Add(ScriptResult.Error);
                ScriptResultsKeyValue[SpanMarkerResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

                progress("'Запрет РПМ'. Нет входного слова 222");
            }

            #endregion

            #region TLFRt_d Индикация и модуляция

            var indicator = await Ascd.Driver.VorInputIndicator();
            PrintVorModulationIndicators(indicator, progress);

            // Passes only when all three frequencies report Modulated. If any one of them has
            // another value, the verdict is Failed.
            if (indicator.Modulation.Modulation400Hz == EModulationTypeEnum.Modulated &&
                indicator.Modulation.Modulation1300Hz == EModulationTypeEnum.Modulated &&
                indicator.Modulation.Modulation3000Hz == EModulationTypeEnum.Modulated)
            {
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
            }

            ScriptResultsKeyValue[IndicatorsResultKey] = new[]
            {
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())
            };

            #endregion

            // Back to standby before the input is cleared, mirroring the start of the script.
            await SetStandbyMode(progress, CurrDevTypeEnum.Cuu);

            // The selector is fetched again instead of reusing the earlier copy, so only RpmBan is
            // changed against its current state.
            selector = await Ascd.Driver.GetVorOutputSelector();
            selector.RpmBan = ERpmBanEnum.Off;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            //Индикция на панели
            progress(string.Format("{0}: {1}", selector.RpmBanItemProxyType().Title,
                selector.RpmBanGetInstance().GetBitfieldStringValue()));

            // The value from GetMinResult is both published under the overall key and returned, so
            // the summary entry matches the returned verdict.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            return GetMinResult();
        }
    }
}

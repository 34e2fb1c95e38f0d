/*
 * Runs a test that the VOR 'RPM ban' discrete input suppresses a route marker in 'Work' mode. The
 * generator is set to emit an R marker with 3000 Hz modulation at the configured route level, and
 * the script first confirms that the receiver sees only the 3000 Hz tone. It then turns the ban
 * on, captures the output on the oscilloscope and judges signal presence and peak-to-peak
 * amplitude. Next it checks that all modulation indicators drop to unused and reads the span
 * marker of ARINC word 222. Each verdict is appended to ResultCollection and mirrored into the
 * result table keys seeded by MakeDefautlScriptResult, and a finally block restores the selector
 * to ban off.
 */
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.DeviceBrowser;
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
    /// Режим 1. Метка.
    /// Режим "Работа".
    /// 6
    /// Запрет РПМ.
    /// подсчет времени ~13 сек
    /// </summary>
    public class OperateMarkerRpmOff : ScriptBase
    {
        /// <summary>
        /// Keys of the result table. The A and R rows hold two cells (measured value, verdict); the
        /// others hold a single verdict cell.
        /// </summary>
        private const string ResultKey = "TLFRw_r";
        private const string AOnResultKey = "TLFRw_a";
        private const string ROnResultKey = "TLFRw_e";
        private const string SpanMarkerResultKey = "TLFRw_w";
        private const string IndicatorsResultKey = "TLFRw_d";

        /// <summary>
        /// Holds the configured route level. The widget writes edits into this instance, and
        /// ScriptBody reads RouteLevel from it when setting marker power.
        /// </summary>
        private readonly MarkerLevelsConfig _config = new MarkerLevelsConfig();
        private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
        /// <summary>
        /// Subscription to the text box edits, kept so Dispose can detach it.
        /// </summary>
        private IDisposable _subscription;

        /// <summary>
        /// Конструктор скрипта "Режим 1. Метка. Режим "Работа". Запрет РПМ"
        /// </summary>
        public OperateMarkerRpmOff(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true, true)
        {
            Name = "Режим 'Работа'. Marker. Дискретный вход 'Запрет РПМ'";
            Description = "Проверка работоспособности дискретного входа 'Запрет РПМ' в режиме 'Работа'";
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(13));
            IsNeedConfiguration = true;
            // Built after _config has been created by its field initializer, so the widget loads
            // from and writes to that same instance.
            _confWidget = CreateConfigurationWidget();
        }

        // конфигурация

        private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
        {
            var widget = new ControlsGroupViewModel<MarkerLevelsConfig> { DisplayName = "Настройка уровня" };

            // A single text box bound to RouteLevel through the helper getter and setter; the
            // first lambda supplies its label.
            var routeLevel = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут)", MarkerLevelsConfigHalper.RouteLevelGetter, MarkerLevelsConfigHalper.RouteLevelSetter);

            // Loads the current config into the box and writes it straight back, so the box and
            // _config agree before any edit.
            routeLevel.Update(_config);
            routeLevel.WriteChanges(_config);
            // Every edit is pushed into _config at once, so ScriptBody sees the latest level
            // without a separate save step.
            _subscription = routeLevel.OnChanged.Subscribe(_ => { routeLevel.WriteChanges(_config); });


            widget.ActivateItem(routeLevel);
            return widget;
        }

        public override IScreen GetConfigureViewModel()
        {
            // Re-syncs the widget from _config each time the configuration screen is opened, then
            // writes it back so both stay in agreement.
            _confWidget.Update(_config);
            _confWidget.WriteChanges(_config);
            return _confWidget;
        }

        public override void Dispose()
        {
            // Detach the edit handler before the base cleanup runs.
            _subscription?.Dispose();
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
        }


        protected override void MakeDefautlScriptResult()
        {
            // Seeds every result key with Dash placeholders, so each cell has a value until a
            // check overwrites it. The A and R rows get two cells, the rest one.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(AOnResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(ROnResultKey, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(SpanMarkerResultKey, new[] { Dash });
            ScriptResultsKeyValue.Add(IndicatorsResultKey, new[] { Dash });
        }
        /// <summary>
        /// Reports the 400, 1300 and 3000 Hz modulation indicators, each as its proxy title and
        /// bitfield text, so the operator sees the raw receiver state behind the checks.
        /// </summary>
        private void PrintVorModulationIndicators(SVorInputIndicator indicator, ProgressCallback progress)
        {
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation400HzItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(indicator.Modulation.Modulation400HzGetInstance())));
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation1300HzItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(indicator.Modulation.Modulation1300HzGetInstance())));
            progress(string.Format("{0}: {1}", indicator.Modulation.Modulation3000HzItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(indicator.Modulation.Modulation3000HzGetInstance())));
        }
        /// <summary>
        /// Тело скрипта "Режим 1. Метка. Режим "Работа". Запрет РПМ"
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            // Bring the generator to defaults and the marker menu, and route the VOR output to the
            // oscilloscope before touching the selector.
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.CUBA_M_400, progress, PublishGeneratorData);
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.Menu);
            await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.V9v13_R, progress);
            // Read-modify-write: the current selector is fetched, its ban and sensitivity fields
            // are changed, and the whole instance is copied into the driver's copy, so other
            // selector fields keep their device values. This local selector is reused for every
            // later write, including the restore.
            BVorOutputSelector selector = await Ascd.Driver.GetVorOutputSelector();
            selector.RpmBan = ERpmBanEnum.Off;
            selector.RpmSensitivity = ERpmSensitivityEnum.Dependent_per_incident;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress(string.Format("{0}: {1}", selector.RpmBanItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(selector.RpmBanGetInstance())));
            await Wait(1);
            // Generator set to an R marker at 3000 Hz and the configured level. RF is enabled only
            // after power is set, and the 3 s wait lets the receiver settle before indicators are
            // read.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Vra_1, progress);
            await Generator.Driver.SetFmod(3000);
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.R);
            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress, PublishGeneratorData);
            await Wait(0.5);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
            await Wait(3, progress);
            // Publish what the generator is actually emitting, with the power flag taken from the
            // read-back config.
            var modType = Generator.Driver.BeaconType;
            var waveForm = await Generator.Driver.GetModulation();
            var cfg = await Generator.Driver.GetConfig();
            var genpack = new GeneratorPack(modType, waveForm, cfg.TurnPower == ETurnOnOffEnum.On ? true : false);
            PublishGeneratorData(genpack);

            // Precondition: with the ban off, the receiver must report only 3000 Hz. If 400 or
            // 1300 Hz is anything but unused, or 3000 Hz is unused, the script ends as Error.
            var indicator = await Ascd.Driver.VorInputIndicator();
            PrintVorModulationIndicators(indicator, progress);
            if (indicator.Modulation.Modulation400Hz != (EModulationTypeEnum) ALS.unused ||
                indicator.Modulation.Modulation1300Hz != (EModulationTypeEnum) ALS.unused ||
                indicator.Modulation.Modulation3000Hz == (EModulationTypeEnum) ALS.unused)
            {
                // The early exit writes Error straight into the main result key and returns
                // without adding to ResultCollection, so no measured row is written here.
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) }; // в случае ошибки отдает ошибку сразу
                await GeneratorOff(progress);
                // Restores the selector before returning. The ban is still off at this point, so
                // only the sensitivity is reasserted.
                selector.RpmSensitivity = ERpmSensitivityEnum.Dependent_per_incident;
                await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
                return ScriptResult.Error;
            }
            try
            {
            // Everything that runs with the ban on sits inside try, so the finally block switches
            // the ban off again even on exception or cancellation.
            selector.RpmBan = ERpmBanEnum.On;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress(string.Format("{0}: {1}", selector.RpmBanItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(selector.RpmBanGetInstance())));
            await Wait(2);
            var channel = ChannelEnum.Ch1;
            // Channel 1, AC coupled, normal trigger, then position settings and an edge trigger
            // with noise rejection. The 1 s wait lets the settings take effect before acquisition.
            await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac, TriggerMode.Normal, 3);
            await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.5, 0, 2, 0);
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.NOISErej);
            await Wait(1);
            // Presence verdict: Passed only if RunAndWaitAcqComplete, given 15, reports a
            // completed acquisition. Peak-to-peak and the waveform are then read from that
            // capture.
            ResultCollection.Add(await Oscilloscope.Driver.RunAndWaitAcqComplete(15) ? ScriptResult.Passed : ScriptResult.Failed);
            double pkpk = await Oscilloscope.Driver.GetPkPk(channel);
            var dpm = await Oscilloscope.Driver.GetWaveFormData();
            PublishWaveData(dpm);

            progress(string.Format("'Запрет РПМ'. Сигнал {0}", ResultCollection.Last() == ScriptResult.Passed ? "присутствует" : "отсутствует"));
            // The R row shows the presence verdict in both of its cells.
            ScriptResultsKeyValue[ROnResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // Amplitude verdict with an inclusive 6 V threshold: 5.9 gives Failed, 6.0 gives
            // Passed.
            ResultCollection.Add(pkpk < 6 ? ScriptResult.Failed : ScriptResult.Passed);
            ScriptResultsKeyValue[AOnResultKey] = new[] { GetStringValue(pkpk), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
            progress(string.Format("'Запрет РПМ'. Амплитуда, генератор включен: {0} В ({1})", GetStringValue(pkpk), ScriptResultHalper.GetDisplayName(ResultCollection.Last())));
            // Marker mode is set to R again, and the indicators are re-read after 3 s.
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.R); //1.2 выдать соответствующий cоставу проектной конфигурации меток маршрутный маркер (маркер повышенного уровня, р);             
            await Wait(3);
            var ind = await Ascd.Driver.VorInputIndicator();
            PrintVorModulationIndicators(ind, progress);

            // With the ban on, all three modulation indicators must read unused; any detected tone
            // makes this row Failed.
            if (ind.Modulation.Modulation400Hz == (EModulationTypeEnum) ALS.unused &&
                ind.Modulation.Modulation1300Hz == (EModulationTypeEnum) ALS.unused &&
                ind.Modulation.Modulation3000Hz == (EModulationTypeEnum) ALS.unused)
            {
                ResultCollection.Add(ScriptResult.Passed);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
            }

            ScriptResultsKeyValue[IndicatorsResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            // The span marker check needs word 222 to have updated. Param.RruOutputChannel then
            // picks the ARINC channel, and any value other than Channel1 reads Channel2.
            if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
            {
                if (Param.RruOutputChannel != null)
                {
                    BArincWord222 rcw = Param.RruOutputChannel == RruOutputChannel.Channel1
                        ? (await Ascd.Driver.ArincWordsVor()).Channel1.Word222.Word
                        : (await Ascd.Driver.ArincWordsVor()).Channel2.Word222.Word;
                    // Passed unless the span marker is Reverse.
                    ResultCollection.Add(rcw.SpanMarker != ESpanMarkerEnum.Reverse ? ScriptResult.Passed : ScriptResult.Failed);
                    ScriptResultsKeyValue[SpanMarkerResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
                    progress(string.Format("'Запрет РПМ'. {0}: {1}", rcw.SpanMarkerItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(rcw.SpanMarkerGetInstance())));
                }
                else
                {
                    // No output channel is configured. This is recorded as Error with the same
                    // message as a missing word.
                    ResultCollection.Add(ScriptResult.Error);
                    ScriptResultsKeyValue[SpanMarkerResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
                    progress("'Запрет РПМ'. Нет входного слова 222");
                }
            }
            else
            {
                // Word 222 did not update, so the span marker row is Error.
                ResultCollection.Add(ScriptResult.Error);
                ScriptResultsKeyValue[SpanMarkerResultKey] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
                progress("'Запрет РПМ'. Нет входного слова 222");
            }
            }
            finally
            {
            // Returns the selector to ban off with the same sensitivity, whether the checks
            // finished or threw.
            selector.RpmBan = ERpmBanEnum.Off;
            selector.RpmSensitivity = ERpmSensitivityEnum.Dependent_per_incident;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress(string.Format("{0}: {1}", selector.RpmBanItemProxyType().Title, InstanceAdapter.GetBitfieldStringValue(selector.RpmBanGetInstance())));
            }
            // Generator off, then the main result is whatever GetMinResult derives from
            // ResultCollection. It is called once for the table and once for the return value.
            await GeneratorOff(progress);
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };
            return GetMinResult();
        }
    }
}

/*
 * Runs one hardware check: it drives a signal generator and reads the input indicators of a second
 * device, then records whether each of three modulation frequencies shows only on its own
 * indicator. A baseline read with no RF applied must show no modulation; otherwise the run ends as
 * Error. After that the generator power comes from the configured route level, and the tone steps
 * through 3000, 1300 and 400. Each step stores Passed or Failed under its own key. The overall
 * result key is written at the end from GetMinResult.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class OperateMarkerDiscreteIndication : ScriptBase
    {
        private const string ResultKey = "mIndw_r";

        /// <summary>
        /// Result keys for the three frequency steps. They keep the Dash placeholder from
        /// MakeDefautlScriptResult until their step runs, so the early Error exit leaves all three
        /// at Dash.
        /// </summary>
        private const string SpanMarker400 = "m400work";
        private const string SpanMarker1300 = "m1300work";
        private const string SpanMarker3000 = "m3000work";
        private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
        /// <summary>
        /// Initialised inline so that it is already non-null when the constructor calls
        /// CreateConfigurationWidget, which binds the text box to this instance.
        /// </summary>
        private MarkerLevelsConfig _config = new MarkerLevelsConfig();
        private IDisposable _subscription;

        public OperateMarkerDiscreteIndication(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber, null, true, false)
        {
            Name = "Режим 'Работа'. Marker. Индикация пролета МРМ в выходных дискретных сигналах";
            Description = "Проверка индикации пролета МРМ в выходных дискретных сигналах в режиме 'Работа'";

            // Zero minutes plus 25 seconds, so 25 seconds in total.
            EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(25));
            IsNeedConfiguration = true;

            _confWidget = CreateConfigurationWidget();
        }

        private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
        {
            var confWidget = new ControlsGroupViewModel<MarkerLevelsConfig> { DisplayName = "Настройка уровня" };

            // The getter and setter map the text box onto RouteLevel, which ScriptBody later
            // passes to SetMarkerPower as the generator level.
            var routeLevel =
                new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут)",
                    MarkerLevelsConfigHalper.RouteLevelGetter,
                    MarkerLevelsConfigHalper.RouteLevelSetter);
            // Update loads the current value into the box, and WriteChanges then writes the parsed
            // value back, so _config and the widget agree before any edit.
            routeLevel.Update(_config);
            routeLevel.WriteChanges(_config);
            // Every later edit is written straight into _config. The subscription is kept so that
            // Dispose can release it.
            _subscription = routeLevel.OnChanged.Subscribe(_ => { routeLevel.WriteChanges(_config); });
            confWidget.ActivateItem(routeLevel);

            return confWidget;
        }

        public override IScreen GetConfigureViewModel()
        {
            // Refreshes the widget from _config each time the configuration screen is requested,
            // then writes it back, so both sides hold the same value.
            _confWidget.Update(_config);
            _confWidget.WriteChanges(_config);
            return _confWidget;
        }

        public override void Dispose()
        {
            _subscription?.Dispose();
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        protected override void MakeDefautlScriptResult()
        {
            // Every key starts as Dash, so a run that stops early still shows a value for each
            // column. ScriptBody overwrites these through the indexer.
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(SpanMarker400, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarker1300, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarker3000, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel,
            ProgressCallback progress)
        {
            await
                Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Marker, progress,
                    PublishGeneratorData);
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.Work);

            // The selector read here is reused at the end of the run. Only RpmSensitivity is
            // changed then, so RpmBan stays at Standart when it is written back.
            BVorOutputSelector selector = await Ascd.Driver.GetVorOutputSelector();

            selector.RpmBan = ERpmBanEnum.Standart;
            selector.RpmSensitivity = ERpmSensitivityEnum.Level1;

            // The callback copies the locally edited selector into the instance that the driver
            // sends.
            await Ascd.Driver.SetVorOutputSelector(a => { a.GetInstance().copyFrom(selector.GetInstance()); });

            progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");

            await Wait(1);

            SVorInputIndicator indicator = await Ascd.Driver.VorInputIndicator();

            PrintVorModulationIndicators(indicator, progress);

            // Baseline check: RF has not been switched on yet, so any of the three indicators
            // reporting a value other than No counts as a false indication, and the run stops.
            if (indicator.Modulation.Modulation400Hz != EModulationTypeEnum.No ||
                indicator.Modulation.Modulation1300Hz != EModulationTypeEnum.No ||
                indicator.Modulation.Modulation3000Hz != EModulationTypeEnum.No)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };

                // Before returning Error, the generator is set back to work mode and switched off.
                // The frequency step keys stay at Dash.
                await Generator.Driver.SetModeMarker(EModeMarkerEnum.Work);

                await GeneratorOff(progress);

                return ScriptResult.Error;
            }

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver,
                EGeneratorCommutationEnum.SpiresMeasurerMarker, progress);

            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress,
                PublishGeneratorData);

            await Generator.Driver.SetModeMarker(EModeMarkerEnum.Work);

            // The tone frequency steps downward: 3000, then 1300, then 400. At each step, only the
            // indicator for the active frequency may report Task, and the other two must report
            // No.
            await Generator.Driver.SetFmod(3000);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

            await Wait(3, progress);

            // Reports the current beacon type, the modulation and whether power is on. This
            // publish happens after each frequency change and its wait.
            PublishGeneratorData(new GeneratorPack(
                Generator.Driver.BeaconType,
                await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));

            await Wait(3);

            SVorInputIndicator inputIndicator = await Ascd.Driver.VorInputIndicator();

            PrintVorModulationIndicators(inputIndicator, progress);

            // Example: at 3000, the reading 400=No, 1300=No, 3000=Task gives Passed. Any other
            // combination, including 3000=No, gives Failed.
            if (inputIndicator.Modulation.Modulation400Hz != EModulationTypeEnum.No ||
                inputIndicator.Modulation.Modulation1300Hz != EModulationTypeEnum.No ||
                inputIndicator.Modulation.Modulation3000Hz != EModulationTypeEnum.Task)
            {
                ResultCollection.Add(ScriptResult.Failed);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Passed);
            }
            // Last() returns the entry just added above, so each step key shows only its own
            // step's result.
            ScriptResultsKeyValue[SpanMarker3000] =
                new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            await Generator.Driver.SetFmod(1300);

            await Wait(3, progress);

            PublishGeneratorData(new GeneratorPack(
                Generator.Driver.BeaconType,
                await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));

            await Wait(3);

            SVorInputIndicator inputIndicator1 = await Ascd.Driver.VorInputIndicator();


            PrintVorModulationIndicators(inputIndicator1, progress);

            if (inputIndicator1.Modulation.Modulation400Hz != EModulationTypeEnum.No ||
                inputIndicator1.Modulation.Modulation1300Hz != EModulationTypeEnum.Task ||
                inputIndicator1.Modulation.Modulation3000Hz != EModulationTypeEnum.No)
            {
                ResultCollection.Add(ScriptResult.Failed);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Passed);
            }
            ScriptResultsKeyValue[SpanMarker1300] =
                new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };


            await Generator.Driver.SetFmod(400);

            await Wait(3, progress);

            PublishGeneratorData(new GeneratorPack(
                Generator.Driver.BeaconType,
                await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));

            await Wait(3);

            SVorInputIndicator inputIndicator3 = await Ascd.Driver.VorInputIndicator();

            PrintVorModulationIndicators(inputIndicator3, progress);

            if (inputIndicator3.Modulation.Modulation400Hz != EModulationTypeEnum.Task ||
                inputIndicator3.Modulation.Modulation1300Hz != EModulationTypeEnum.No ||
                inputIndicator3.Modulation.Modulation3000Hz != EModulationTypeEnum.No)
            {
                ResultCollection.Add(ScriptResult.Failed);
            }
            else
            {
                ResultCollection.Add(ScriptResult.Passed);
            }
            ScriptResultsKeyValue[SpanMarker400] =
                new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            await GeneratorOff(progress);

            // RF is already off through GeneratorOff. Sensitivity is then turned off and the saved
            // selector is written back to the device.
            selector.RpmSensitivity = ERpmSensitivityEnum.Off;

            await Ascd.Driver.SetVorOutputSelector(a => { a.GetInstance().copyFrom(selector.GetInstance()); });

            // GetMinResult is called once for the display text and again for the return value.
            ScriptResultsKeyValue[ResultKey] =
                new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            return GetMinResult();
        }

        /// <summary>
        /// For each of the three channels, sends the indicator's title and bitfield string through
        /// the progress callback, always in the order 400, 1300, 3000.
        /// </summary>
        private void PrintVorModulationIndicators(SVorInputIndicator indicator, ProgressCallback progress)
        {
            progress(
                       $"{indicator.Modulation.Modulation400HzItemProxyType().Title}: {indicator.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()}");
            progress(
                    $"{indicator.Modulation.Modulation1300HzItemProxyType().Title}: {indicator.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()}");
            progress(
                    $"{indicator.Modulation.Modulation3000HzItemProxyType().Title}: {indicator.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()}");

        }
    }
}

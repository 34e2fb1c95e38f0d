/*
 * Measures a receiver's marker sensitivity by driving a signal generator and watching the
 * receiver's 3000 Hz modulation indicator, with one sweep up in level and one sweep down, each in
 * a route setting and then a landing setting. ScriptBody first checks that no modulation is shown
 * with the marker off, then runs ScriptSubBodyUp and ScriptSubBodyDown in that order and merges
 * their grades through ResultCollection. Each sweep narrows the range by halving
 * (FindStartLevelUp/Down), then steps by a fixed factor (Check* methods) to find the first and the
 * stable detection levels. The four range bounds come from _config, which the configuration widget
 * edits, and every measured value or status is written under a key of ScriptResultsKeyValue.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    public class OperateMarkerSensitivityThreshold : ScriptBase
    {
        #region Private

        /// <summary>
        /// Stop width for the halving searches: once the remaining half-range is 5 or less,
        /// FindStartLevelUp and FindStartLevelDown return instead of recursing, so their result is
        /// only this coarse and the Check* loops refine it.
        /// </summary>
        private const double MinDiffLvl = 5.0;

        /// <summary>
        /// Holds the OnChanged subscriptions made in CreateConfigurationWidget; Dispose releases
        /// each one, so any new widget subscription must be pushed here too.
        /// </summary>
        public Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

        /// <summary>
        /// Overall verdict of the whole run, set once at the end of ScriptBody or on the early
        /// Error exit.
        /// </summary>
        private const string ResultKey = "rpmSense_r";

        /// <summary>
        /// Keys for the upward sweep: first and stable levels for each setting, the two level
        /// differences, and the sweep's own summary in SdUp.
        /// </summary>
        private const string RouteFirstRKUp = "rpmRouteFirstUp";
        private const string RouteStableRKUp = "rpmRouteStableUp";
        private const string LandingFirstRKUp = "rpmLandingFirstUp";
        private const string LandingStableRKUp = "rpmLandingStableUp";
        private const string AttFRKUp = "attFup";
        private const string AttSRKUp = "attSup";
        private const string SdUp = "SDup_r";

        /// <summary>
        /// Same set of keys for the downward sweep, filled by ScriptSubBodyDown.
        /// </summary>
        private const string RouteFirstRKDn = "rpmRouteFirstDn";
        private const string RouteStableRKDn = "rpmRouteStableDn";
        private const string LandingFirstRKDn = "rpmLandingFirstDn";
        private const string LandingStableRKDn = "rpmLandingStableDn";
        private const string AttFRKDn = "attFdn";
        private const string AttSRKDn = "attSdn";
        private const string SdDn = "SDdn_r";
        #endregion

        /// <summary>
        /// Instance field initializers run before this body, so _config and _subscriptions already
        /// exist when CreateConfigurationWidget binds to them.
        /// </summary>
        public OperateMarkerSensitivityThreshold(Drivers.IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber)
            : base(service, lib, sequenceNumber)
        {
            Name = "Режим 'Работа'. Marker. Чувствительность приемника";
            Description = "Определение границ 'схватывания' и устойчивого детектирования сигнала";

            // 2 min + 36 s, i.e. 156 s in total.
            EstimatedTime = TimeSpan.FromMinutes(2).Add(TimeSpan.FromSeconds(36));

            IsNeedConfiguration = true;

            // Built once here; GetConfigureViewModel hands out this same instance every time.
            _confWidget = CreateConfigurationWidget();
        }

        #region Конфигурируемые параметры

        private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;

        /// <summary>
        /// Single settings object shared by the widget (which writes into it) and the sweeps (which
        /// read the From/To bounds of both ranges from it).
        /// </summary>
        private MarkerLevelsConfig _config = new MarkerLevelsConfig();

        /// <summary>
        /// These two steps appear only in the progress text; the level loops themselves scale the
        /// level by the factors in IncrementLevel and DecrementLevel.
        /// </summary>
        private double LevelStepRoute = 5;
        private double LevelStepLanding = 10;

        #endregion

        #region Сервисные методы

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every key with dash placeholders so a run that stops early still has an entry for
        /// each key; the sweeps later replace them with one-element arrays.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(RouteFirstRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(RouteStableRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LandingFirstRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LandingStableRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(AttFRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(AttSRKUp, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(SdUp, new[] { Dash, Dash });

            ScriptResultsKeyValue.Add(RouteFirstRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(RouteStableRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LandingFirstRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(LandingStableRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(AttFRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(AttSRKDn, new[] { Dash, Dash });
            ScriptResultsKeyValue.Add(SdDn, new[] { Dash, Dash });
        }

        #endregion

        #region Конфигурирование

        /// <summary>
        /// Builds four text boxes, one per range bound, each from a getter/setter pair of
        /// MarkerLevelsConfigHalper; each is synced with _config right away and again on every
        /// change, so values typed in reach the object the sweeps read.
        /// </summary>
        private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
        {
            var result = new ControlsGroupViewModel<MarkerLevelsConfig> { DisplayName = "Настройка уровня" };

            var routeLevelFrom = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут). Начало",
                MarkerLevelsConfigHalper.RouteLevelFromGetter,
                MarkerLevelsConfigHalper.RouteLevelFromSetter);

            routeLevelFrom.Update(_config);
            routeLevelFrom.WriteChanges(_config);

            // Every edit is written straight into _config; the subscription goes on _subscriptions
            // so Dispose can end it.
            _subscriptions.Push(routeLevelFrom.OnChanged.Subscribe(_ => routeLevelFrom.WriteChanges(_config)));

            var routeLevelTo = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут). Конец",
                MarkerLevelsConfigHalper.RouteLevelToGetter,
                MarkerLevelsConfigHalper.RouteLevelToSetter);

            routeLevelTo.Update(_config);
            routeLevelTo.WriteChanges(_config);

            _subscriptions.Push(routeLevelTo.OnChanged.Subscribe(_ => routeLevelTo.WriteChanges(_config)));

            var landingLevelFrom = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Посадка). Начало",
                MarkerLevelsConfigHalper.LandingLevelFromGetter,
                MarkerLevelsConfigHalper.LandingLevelFromSetter);

            landingLevelFrom.Update(_config);
            landingLevelFrom.WriteChanges(_config);

            _subscriptions.Push(landingLevelFrom.OnChanged.Subscribe(_ => landingLevelFrom.WriteChanges(_config)));

            var landingLevelTo = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Посадка). Конец",
                MarkerLevelsConfigHalper.LandingLevelToGetter,
                MarkerLevelsConfigHalper.LandingLevelToSetter);

            landingLevelTo.Update(_config);
            landingLevelTo.WriteChanges(_config);

            _subscriptions.Push(landingLevelTo.OnChanged.Subscribe(_ => landingLevelTo.WriteChanges(_config)));

            // Boxes are activated in this order, route bounds before landing bounds.
            result.ActivateItem(routeLevelFrom);
            result.ActivateItem(routeLevelTo);
            result.ActivateItem(landingLevelFrom);
            result.ActivateItem(landingLevelTo);

            return result;
        }

        /// <summary>
        /// Refreshes the cached widget from _config and writes it back before returning it, so the
        /// view starts from the current settings.
        /// </summary>
        public override IScreen GetConfigureViewModel()
        {
            _confWidget.Update(_config);
            _confWidget.WriteChanges(_config);
            return _confWidget;
        }

        #endregion

        #region Жизненный цикл

        public override void Dispose()
        {
            // Nulls in the stack are skipped; the subscriptions are released before base.Dispose
            // runs.
            _subscriptions.ForEach(a => a?.Dispose());

            base.Dispose();
        }

        #endregion


        /// <summary>
        /// Runs the full check: a baseline read with the marker off, then the up sweep and the down
        /// sweep, then one combined verdict stored under ResultKey and returned.
        /// </summary>
        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            await Gspn1AscdHelper.SetDefaults(Generator.Driver, Net.Services.Gspn1.Cuba.CurrDevTypeEnum.Рпм_3000, progress, PublishGeneratorData);

            // With the marker set to Нет, every modulation indicator should read Нет; any other
            // value means the receiver reports modulation that is not being sent, so the run ends
            // with Error before any sweep.
            await Generator.Driver.SetModeMarker(Net.Services.Gspn1.Cuba.EModeMarkerEnum.Нет);
            SVorInputIndicator state = await Ascd.Driver.VorInputIndicator();

            PrintVorModulationIndicators(state, progress);

            if (state.Modulation.Modulation400Hz != EModulationTypeEnum.Нет
                || state.Modulation.Modulation1300Hz != EModulationTypeEnum.Нет
                || state.Modulation.Modulation3000Hz != EModulationTypeEnum.Нет)
            {
                ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
                await GeneratorOff(progress);
                return ScriptResult.Error;
            }

            // Routes the generator to the device under test and sets a 3000 Hz modulation at 0.5
            // (via SetPowerInuV) as the starting level for both sweeps.
            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.DUT, progress);

            await Generator.Driver.SetFmod(3000);
            await Net.Services.Gspn1.Cuba.Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);

            await ScriptSubBodyUp(cancel, progress);

            // GetMinResult is called while ResultCollection holds only the up sweep's grades; the
            // collection is then cleared so the down sweep's SdDn summary covers only its own
            // grades.
            ScriptResult resultUp = GetMinResult();

            ResultCollection.Clear();

            await ScriptSubBodyDown(cancel, progress);

            // The up summary is added back, so the final GetMinResult reflects both sweeps.
            ResultCollection.Add(resultUp);

            await GeneratorOff(progress);

            var result = GetMinResult();

            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) };

            return result;
        }

        #region Прямой порядок

        /// <summary>
        /// Upward sweep: route setting with weak receiver sensitivity over
        /// RouteLevelFrom..RouteLevelTo, then landing setting with high sensitivity over
        /// LandingLevelFrom..LandingLevelTo, then grading. Each setting finds the first level that
        /// shows modulation and the lowest level at which it holds for a full 5 s window.
        /// </summary>
        private async Task ScriptSubBodyUp(CancellationToken cancel, ProgressCallback progress)
        {
            #region Подготовка тетсируемого оборудования

            // Reads the receiver's current output selector, changes the two fields and writes the
            // whole instance back, so the other selector fields keep their values.
            var selector = await Ascd.Driver.GetVorOutputSelector();

            selector.RpmBan = ERpmBanEnum.Да;
            selector.RpmSensitivity = ERpmSensitivityEnum.Слабый;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");

            await Wait(1, null);

            #endregion
            #region Режим - "Маршрут".

            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevelFrom, progress, PublishGeneratorData);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

            await Wait(3, progress);

            progress($"Проверка чувствительности режиме 'Маршрут'. Повышение уровня [{GetStringValue(_config.RouteLevelFrom, 2)}; {GetStringValue(_config.RouteLevelTo, 2)}] мкВ, шаг {LevelStepRoute}");

            // Coarse search for a level at or just below where detection starts, to 5 of
            // resolution; CheckStatrDetect then steps up from it by ×1.025 until the indicator
            // shows modulation within 1 s.
            double firstDetect = await FindStartLevelUp(_config.RouteLevelFrom, _config.RouteLevelTo, progress);

            double firstDetectR = await CheckStatrDetect(firstDetect, _config.RouteLevelTo, 1, ERpmSensitivityEnum.Слабый, cancel, progress);

            double firstDetectRdBm = double.NaN;
            double stableDetectRdBm = double.NaN;
            double stableDetectR = double.NaN;

            // NaN from the search means no detection up to RouteLevelTo or cancellation; both are
            // reported as Failed here.
            ScriptResultsKeyValue[RouteFirstRKUp] = new[] { !double.IsNaN(firstDetectR)
                ? GetStringValue(firstDetectR, 2) 
                : ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };

            if (!double.IsNaN(firstDetectR) 
                && !cancel.IsCancellationRequested)
            {
                // GetPower reads whatever the search left on the generator, which is the level
                // where detection was seen, one factor below firstDetectR.
                firstDetectRdBm = await Generator.Driver.GetPower();

                // Continues upward from the first-detect level with a 5 s window per level, until
                // a level keeps modulation for the whole window.
                stableDetectR = await CheckStableDetect(firstDetectR, _config.RouteLevelTo, 5, ERpmSensitivityEnum.Слабый, cancel, progress);

                if (!double.IsNaN(stableDetectR))
                {
                    stableDetectRdBm = await Generator.Driver.GetPower();
                    ScriptResultsKeyValue[RouteStableRKUp] = new[] { GetStringValue(stableDetectR, 2) };
                }
                else
                {
                    ScriptResultsKeyValue[RouteStableRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }
            else
            {
                // Unknown marks a stable level that was never searched, because the first level
                // was not found or the run was cancelled.
                ScriptResultsKeyValue[RouteStableRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            #endregion
            #region Режим - "Посадка".

            // RF goes off between settings so the receiver changes sensitivity without a signal
            // present.
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

            await Wait(1, null);

            progress($"Проверка чувствительности режиме 'Посадка'. Повышение уровня [{GetStringValue(_config.LandingLevelFrom, 2)}; {GetStringValue(_config.LandingLevelTo, 2)}] мкВ, шаг {LevelStepLanding}");

            double stableDetectL = double.NaN;
            double firstDetectLdBm = double.NaN;
            double stableDetectLdBm = double.NaN;

            // On cancellation the landing step is skipped and its keys show Unknown, but the
            // finish block below still turns RF off and grades.
            if (cancel.IsCancellationRequested)
            {
                ScriptResultsKeyValue[LandingFirstRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[LandingStableRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }
            else
            {
                // Switches the receiver to high sensitivity for the landing range; IncrementLevel
                // then uses the finer ×1.008 factor.
                selector.RpmSensitivity = ERpmSensitivityEnum.Чувствительный;
                await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
                progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");

                await Wait(1, null);

                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.LandingLevelFrom, progress, PublishGeneratorData);

                await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                await Wait(3, progress);

                firstDetect = await FindStartLevelUp(_config.LandingLevelFrom, _config.LandingLevelTo, progress);

                double firstDetectL = await CheckStatrDetect(firstDetect, _config.LandingLevelTo, 1, ERpmSensitivityEnum.Чувствительный, cancel, progress);

                ScriptResultsKeyValue[LandingFirstRKUp] = new[] { !double.IsNaN(firstDetectL)
                    ? GetStringValue(firstDetectL, 2)
                    : ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };

                if (!double.IsNaN(firstDetectL) 
                    && !cancel.IsCancellationRequested)
                {
                    firstDetectLdBm = await Generator.Driver.GetPower();

                    stableDetectL = await CheckStableDetect(firstDetectL, _config.LandingLevelTo, 5, ERpmSensitivityEnum.Чувствительный, cancel, progress);

                    if (!double.IsNaN(stableDetectL))
                    {
                        stableDetectLdBm = await Generator.Driver.GetPower();
                        ScriptResultsKeyValue[LandingStableRKUp] = new[] { GetStringValue(stableDetectL, 2) };
                    }
                    else
                    {
                        ScriptResultsKeyValue[LandingStableRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                    }
                }
                else
                {
                    ScriptResultsKeyValue[LandingStableRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                }
            }

            #endregion
            #region Завершение теста.

            // Returns the generator to 0.5 and RF off so the down sweep starts from the same state
            // as this one.
            await Net.Services.Gspn1.Cuba.Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(1, null);

            // Pass limits: stable route level at most 300, stable landing level at most 1500, in
            // the units of the progress text; a missing level is a failure.
            if (!double.IsNaN(stableDetectR))
                ResultCollection.Add(stableDetectR <= 300d ? ScriptResult.Passed : ScriptResult.Failed);
            else
                ResultCollection.Add(ScriptResult.Failed);
            if (!double.IsNaN(stableDetectL))
                ResultCollection.Add(stableDetectL <= 1500d ? ScriptResult.Passed : ScriptResult.Failed);
            else
                ResultCollection.Add(ScriptResult.Failed);

            // Difference of the two GetPower readings, landing minus route, at first detection; it
            // is only reported, but a missing reading adds Failed in this sweep.
            if (!double.IsNaN(firstDetectRdBm) && !double.IsNaN(firstDetectLdBm))
            {
                ScriptResultsKeyValue[AttFRKUp] = new[] { GetStringValue(firstDetectLdBm - firstDetectRdBm, 2) };
                progress($"Ослабление (при первом детектировании): {GetStringValue(firstDetectLdBm - firstDetectRdBm, 2)} дБм");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                ScriptResultsKeyValue[AttFRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            if (!double.IsNaN(stableDetectRdBm) && !double.IsNaN(stableDetectLdBm))
            {
                ScriptResultsKeyValue[AttSRKUp] = new[] { GetStringValue(stableDetectLdBm - stableDetectRdBm, 2) };

                // Stable difference must lie in 14..23 inclusive: e.g. readings of -90 (route) and
                // -72 (landing) give 18 and pass, while 24 or 13 fail.
                ResultCollection.Add(stableDetectLdBm - stableDetectRdBm <= 23 && stableDetectLdBm - stableDetectRdBm >= 14
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

                progress($"Ослабление (при стабильном детектировании): {GetStringValue(stableDetectLdBm - stableDetectRdBm, 2)} дБм");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                ScriptResultsKeyValue[AttSRKUp] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            // Sweep summary over ResultCollection, which at this point holds this sweep's grades
            // plus anything added before ScriptBody cleared it.
            ScriptResultsKeyValue[SdUp] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            #endregion
        }

        #endregion

        #region Обратный порядок

        /// <summary>
        /// Downward sweep: same two settings, but the level starts high and is lowered until
        /// modulation is lost, giving the level where detection stops and the lowest level at which
        /// modulation is still seen at all.
        /// </summary>
        private async Task ScriptSubBodyDown(CancellationToken cancel, ProgressCallback progress)
        {
            #region Подготовка тетсируемого оборудования

            var selector = await Ascd.Driver.GetVorOutputSelector();

            selector.RpmBan = ERpmBanEnum.Да;
            selector.RpmSensitivity = ERpmSensitivityEnum.Слабый;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
            progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");

            await Wait(1, null);

            #endregion
            #region Режим - "Маршрут".

            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevelFrom, progress, PublishGeneratorData);

            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

            await Wait(3, progress);

            progress($"Проверка чувствительности режиме 'Маршрут'. Понижение уровня [{GetStringValue(_config.RouteLevelTo, 2)}; {GetStringValue(_config.RouteLevelFrom, 2)}] мкВ, шаг {LevelStepRoute}");

            // Halving search over the route range that keeps only steady detection as success,
            // returning a level where detection held or RouteLevelTo; CheckStatrUnDetect then
            // steps down to the first level where modulation is absent.
            double firstUnDetect = await FindStartLevelDown(_config.RouteLevelFrom, _config.RouteLevelTo, _config.RouteLevelTo, progress);

            // The floor is RouteLevelFrom; below it the step loop gives up and returns NaN.
            double firstDetectR = await CheckStatrUnDetect(firstUnDetect, _config.RouteLevelFrom, 1, ERpmSensitivityEnum.Слабый, cancel, progress);

            double firstDetectRdBm = double.NaN;
            double stableDetectRdBm = double.NaN;
            double stableDetectR = double.NaN;

            ScriptResultsKeyValue[RouteFirstRKDn] = new[] { !double.IsNaN(firstDetectR)
                ? GetStringValue(firstDetectR, 2)
                : ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };

            if (!double.IsNaN(firstDetectR)
                && !cancel.IsCancellationRequested)
            {
                // The step searches can leave the generator one factor off the returned level, so
                // the power is set to that level before GetPower reads it.
                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, firstDetectR);
                firstDetectRdBm = await Generator.Driver.GetPower();

                // From the loss level, steps down with 5 s windows while any modulation still
                // appears; the result is the lowest level with some detection before a fully quiet
                // window.
                stableDetectR = await CheckUnStableDetect(firstDetectR, _config.RouteLevelFrom, 5, ERpmSensitivityEnum.Слабый, cancel, progress);

                if (!double.IsNaN(stableDetectR))
                {
                    await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, stableDetectR);
                    stableDetectRdBm = await Generator.Driver.GetPower();
                    ScriptResultsKeyValue[RouteStableRKDn] = new[] { GetStringValue(stableDetectR, 2) };
                }
                else
                {
                    ScriptResultsKeyValue[RouteStableRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                }
            }
            else
            {
                ScriptResultsKeyValue[RouteStableRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            #endregion
            #region Режим - "Посадка".

            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);

            await Wait(1, null);

            progress($"Проверка чувствительности режиме 'Посадка'. Понижение уровня [{GetStringValue(_config.LandingLevelTo, 2)}; {GetStringValue(_config.LandingLevelFrom, 2)}] мкВ, шаг {LevelStepLanding}");

            double stableDetectL = double.NaN;
            double firstDetectLdBm = double.NaN;
            double stableDetectLdBm = double.NaN;

            if (cancel.IsCancellationRequested)
            {
                ScriptResultsKeyValue[LandingFirstRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                ScriptResultsKeyValue[LandingStableRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }
            else
            {
                selector.RpmSensitivity = ERpmSensitivityEnum.Чувствительный;
                await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));
                progress($"{selector.RpmBanItemProxyType().Title}: {selector.RpmBanGetInstance().GetBitfieldStringValue()}");

                await Wait(1, null);

                // Unlike the route setting, the landing step starts at the top of its range before
                // the search.
                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.LandingLevelTo, progress, PublishGeneratorData);

                await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

                await Wait(3, progress);

                // levelStop equals the upper bound, so after each failed midpoint the search goes
                // back to the top of the range before trying again.
                firstUnDetect = await FindStartLevelDown(_config.LandingLevelFrom, _config.LandingLevelTo, _config.LandingLevelTo, progress);

                double firstDetectL = await CheckStatrUnDetect(firstUnDetect, _config.LandingLevelFrom, 1, ERpmSensitivityEnum.Чувствительный, cancel, progress);

                ScriptResultsKeyValue[LandingFirstRKDn] = new[] { !double.IsNaN(firstDetectL)
                    ? GetStringValue(firstDetectL, 2)
                    : ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };

                if (!double.IsNaN(firstDetectL)
                    && !cancel.IsCancellationRequested)
                {
                    await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, firstDetectL);
                    firstDetectLdBm = await Generator.Driver.GetPower();

                    stableDetectL = await CheckUnStableDetect(firstDetectL, _config.LandingLevelFrom, 5, ERpmSensitivityEnum.Чувствительный, cancel, progress);

                    if (!double.IsNaN(stableDetectL))
                    {
                        await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, stableDetectL);
                        stableDetectLdBm = await Generator.Driver.GetPower();
                        ScriptResultsKeyValue[LandingStableRKDn] = new[] { GetStringValue(stableDetectL, 2) };
                    }
                    else
                    {
                        ScriptResultsKeyValue[LandingStableRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Failed) };
                    }
                }
                else
                {
                    ScriptResultsKeyValue[LandingStableRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
                }
            }

            #endregion
            #region Завершение теста.

            await Net.Services.Gspn1.Cuba.Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
            await Wait(1, null);

            if (!double.IsNaN(stableDetectR))
                ResultCollection.Add(stableDetectR <= 300d ? ScriptResult.Passed : ScriptResult.Failed);
            else
                ResultCollection.Add(ScriptResult.Failed);
            if (!double.IsNaN(stableDetectL))
                ResultCollection.Add(stableDetectL <= 1500d ? ScriptResult.Passed : ScriptResult.Failed);
            else
                ResultCollection.Add(ScriptResult.Failed);

            // Reported only; unlike the up sweep, a missing reading here adds no Failed grade.
            if (!double.IsNaN(firstDetectRdBm) && !double.IsNaN(firstDetectLdBm))
            {
                ScriptResultsKeyValue[AttFRKDn] = new[] { GetStringValue(firstDetectLdBm - firstDetectRdBm, 2) };
                progress($"Ослабление (при первом детектировании): {GetStringValue(firstDetectLdBm - firstDetectRdBm, 2)} дБм");
            }
            else
            {
                ScriptResultsKeyValue[AttFRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            if (!double.IsNaN(stableDetectRdBm) && !double.IsNaN(stableDetectLdBm))
            {
                ScriptResultsKeyValue[AttSRKDn] = new[] { GetStringValue(stableDetectLdBm - stableDetectRdBm, 2) };

                ResultCollection.Add(stableDetectLdBm - stableDetectRdBm <= 23 && stableDetectLdBm - stableDetectRdBm >= 14
                    ? ScriptResult.Passed
                    : ScriptResult.Failed);

                progress($"Ослабление (при стабильном детектировании): {GetStringValue(stableDetectLdBm - stableDetectRdBm, 2)} дБм");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Failed);
                ScriptResultsKeyValue[AttSRKDn] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Unknown) };
            }

            ScriptResultsKeyValue[SdDn] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

            #endregion
        }

        #endregion

        #region Дополнительные методы

        /// <summary>
        /// Steps down from start by DecrementLevel until a 1 s window contains a reading of Нет at
        /// 3000 Hz, or the level drops below stop. The decrement after the hit is undone
        /// afterwards, so the returned level is the one where modulation was lost: weak, start 200,
        /// lost at 195.12 → decremented to 190.36 → restored to 195.12. NaN on cancellation or when
        /// no loss is seen down to stop.
        /// </summary>
        private async Task<double> CheckStatrUnDetect(double start, double stop, double time, ERpmSensitivityEnum sens, CancellationToken cancel, ProgressCallback progress)
        {
            var level = start;

            var exist = false;

            while (!exist && level >= stop)
            {
                if (cancel.IsCancellationRequested) 
                    return double.NaN;

                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(1);

                var exitTime = DateTime.Now + TimeSpan.FromSeconds(time);

                // Busy-polls the indicator for the whole window; only one Нет reading is needed to
                // count as a loss.
                while (exitTime >= DateTime.Now)
                {
                    var state = await Ascd.Driver.VorInputIndicator();

                    if (state.Modulation.Modulation3000Hz == EModulationTypeEnum.Нет)
                    {
                        exist = true;
                        break;
                    }
                }

                DecrementLevel(ref level, sens);

            }

            IncrementLevel(ref level, sens);

            progress(exist
                ? $"Уровень стабильного детектирования: {GetStringValue(level, 2)} мкВ"
                : "Отсутствует стабильное детектирование сигнала РПМ.");

            return exist ? level : double.NaN;
        }

        /// <summary>
        /// Steps down from start with a time-length window per level; any reading other than Нет at
        /// 3000 Hz moves one step lower and repeats. It stops at the first level whose whole window
        /// reads Нет, then steps back up one factor: start 195.12 with detection seen → 190.36
        /// quiet for 5 s → returns 195.12. NaN on cancellation or if detection still appears below
        /// stop.
        /// </summary>
        private async Task<double> CheckUnStableDetect(double start, double stop, double time, ERpmSensitivityEnum sens, CancellationToken cancel, ProgressCallback progress)
        {
            var level = start;

            var exist = true;

            while (exist && level >= stop)
            {
                if (cancel.IsCancellationRequested) 
                    return double.NaN;

                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(1);

                var exitTime = DateTime.Now + TimeSpan.FromSeconds(time);

                // Assume the level is quiet until a reading proves otherwise; a quiet full window
                // leaves this false and ends the outer loop.
                exist = false;

                while (exitTime >= DateTime.Now)
                {
                    var state = await Ascd.Driver.VorInputIndicator();

                    if (state.Modulation.Modulation3000Hz != EModulationTypeEnum.Нет)
                    {
                        DecrementLevel(ref level, sens);
                        exist = true;
                        break;
                    }
                }
            }

            IncrementLevel(ref level, sens);

            progress(!exist
                ? $"Уровень начала детектирования: {GetStringValue(level, 2)} мкВ"
                : "Отсутствует детектирование сигнала РПМ.");

            return !exist ? level : double.NaN;
        }

        /// <summary>
        /// Steps up from start until a time-length window contains a reading equal to
        /// Модуляция_3000_Гц, or the level passes stop. The level is incremented after the
        /// detecting step too, so the result is one factor above where detection was seen: weak,
        /// detected at 100 → returns 102.5, while the generator stays at 100. NaN on cancellation
        /// or no detection up to stop.
        /// </summary>
        private async Task<double> CheckStatrDetect(double start, double stop, double time, ERpmSensitivityEnum sens, CancellationToken cancel, ProgressCallback progress)
        {
            var level = start;

            var exist = false;

            while (!exist && level <= stop)
            {
                if (cancel.IsCancellationRequested)
                    return double.NaN;

                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(1);

                var exitTime = DateTime.Now + TimeSpan.FromSeconds(time);

                while (exitTime >= DateTime.Now)
                {
                    var state = await Ascd.Driver.VorInputIndicator();

                    // Detection here requires exactly Модуляция_3000_Гц; the down-sweep methods
                    // instead accept any value other than Нет.
                    if (state.Modulation.Modulation3000Hz == EModulationTypeEnum.Модуляция_3000_Гц)
                    {
                        exist = true;
                        break;
                    }
                }

                IncrementLevel(ref level, sens);

            }

            progress(exist
                ? $"Уровень начала детектирования: {GetStringValue(level, 2)} мкВ"
                : "Отсутствует детектирование сигнала РПМ.");

            return exist ? level : double.NaN;
        }

        /// <summary>
        /// Steps up from start with a time-length window per level; a single reading other than
        /// Модуляция_3000_Гц moves one step higher and repeats. It stops at the first level whose
        /// whole window shows the modulation and returns that level, which is also the generator's
        /// setting. NaN on cancellation or if no level up to stop stays steady.
        /// </summary>
        private async Task<double> CheckStableDetect(double start, double stop, double time, ERpmSensitivityEnum sens, CancellationToken cancel, ProgressCallback progress)
        {
            var level = start;

            var exist = true;

            while (exist && level <= stop)
            {
                if (cancel.IsCancellationRequested)
                    return double.NaN;

                await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress, PublishGeneratorData);
                await Wait(1);

                var exitTime = DateTime.Now + TimeSpan.FromSeconds(time);

                // Cleared before polling; a steady full window leaves it false, which ends the
                // loop and marks the result as found.
                exist = false;

                while (exitTime >= DateTime.Now)
                {
                    var state = await Ascd.Driver.VorInputIndicator();

                    if (state.Modulation.Modulation3000Hz != EModulationTypeEnum.Модуляция_3000_Гц)
                    {
                        IncrementLevel(ref level, sens);
                        exist = true;
                        break;
                    }
                }
            }

            progress(!exist
                ? $"Уровень стабильного детектирования: {GetStringValue(level, 2)} мкВ"
                : "Отсутствует стабильное детектирование сигнала РПМ.");

            return !exist ? level : double.NaN;
        }

        /// <summary>
        /// Raises the level by 2.5% for weak sensitivity (100 → 102.5) or 0.8% for high (100 →
        /// 100.8); any other value leaves it unchanged, and callers here pass only these two.
        /// </summary>
        private void IncrementLevel(ref double level, ERpmSensitivityEnum sens)
        {
            if (sens == ERpmSensitivityEnum.Слабый)
                level *= 1.025;

            if (sens == ERpmSensitivityEnum.Чувствительный)
                level *= 1.008;
        }

        /// <summary>
        /// Inverse of IncrementLevel: 100 → about 97.56 (weak) or 99.21 (high).
        /// </summary>
        private void DecrementLevel(ref double level, ERpmSensitivityEnum sens)
        {
            if (sens == ERpmSensitivityEnum.Слабый)
                level /= 1.025;

            if (sens == ERpmSensitivityEnum.Чувствительный)
                level /= 1.008;
        }

        /// <summary>
        /// Writes the title and bitfield text of the 400, 1300 and 3000 Hz indicators to the
        /// progress log.
        /// </summary>
        private void PrintVorModulationIndicators(SVorInputIndicator indicator, ProgressCallback progress)
        {
            progress($"{indicator.Modulation.Modulation400HzItemProxyType().Title}: {indicator.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()}");
            progress($"{indicator.Modulation.Modulation1300HzItemProxyType().Title}: {indicator.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()}");
            progress($"{indicator.Modulation.Modulation3000HzItemProxyType().Title}: {indicator.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()}");
        }

        /// <summary>
        /// Result of CheckDetect: Unknown when the window steadily read Нет, UnStableDetect when
        /// the reading changed, Detect when it stayed at a value other than Нет.
        /// </summary>
        private enum DetectSignalEnum
        {
            Unknown,
            UnStableDetect,
            Detect
        }

        /// <summary>
        /// Recursive halving over [levelFrom, levelTo] using a 1 s CheckDetect at the midpoint; any
        /// outcome other than Unknown (steady or flickering) counts as detected. With 10..20:
        /// midpoint 15; if detected, 15-10 ≤ 5 returns 10; if not, 20-15 ≤ 5 returns 15. The result
        /// sits at or below where detection begins.
        /// </summary>
        private async Task<double> FindStartLevelUp(double levelFrom, double levelTo, ProgressCallback progress)
        {
            var level = levelFrom + (levelTo - levelFrom)/2;

            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress);
            await Wait(2);

            var detSignal = await CheckDetect(1);

            if (detSignal != DetectSignalEnum.Unknown)
            {
                if (level - levelFrom <= MinDiffLvl)
                    return levelFrom;

                // Before a lower half is tried, power drops to 0.5 and RF is off for a while, so
                // the next midpoint is reached from low power rather than straight down from a
                // detected level.
                await Net.Services.Gspn1.Cuba.Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
                await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
                await Wait(5);
                await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
                return await FindStartLevelUp(levelFrom, level, progress);
            }
            // No detection and the upper half is 5 or less wide: the midpoint itself is returned
            // as the start level.
            if (levelTo - level <= MinDiffLvl)
                return level;
            return await FindStartLevelUp(level, levelTo, progress);
        }

        /// <summary>
        /// Recursive halving over [levelFrom, levelTo] using a 5 s CheckDetect; only steady Detect
        /// counts as success, so a flickering midpoint is treated like no signal. With 10..20:
        /// midpoint 15; Detect returns 15, otherwise 20 is returned. The result is a level with
        /// steady detection or levelTo.
        /// </summary>
        private async Task<double> FindStartLevelDown(double levelFrom, double levelTo, double levelStop, ProgressCallback progress)
        {
            var level = levelFrom + (levelTo - levelFrom) / 2;

            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, level, progress);
            await Wait(2);

            var detSignal = await CheckDetect(5);

            if (detSignal == DetectSignalEnum.Detect)
            {
                if (level - levelFrom <= MinDiffLvl)
                    return level;
                return await FindStartLevelDown(levelFrom, level, levelStop, progress);
            }
            if (levelTo - level <= MinDiffLvl)
                return levelTo;

            // After a miss, the generator goes back up to levelStop before the higher midpoint is
            // set, so each test point is approached from above.
            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, levelStop, progress);
            await Wait(2);
            return await FindStartLevelDown(level, levelTo, levelStop, progress);
        }

        /// <summary>
        /// Classifies the 3000 Hz indicator over timeout seconds: the first reading is kept, and
        /// any later poll that differs returns UnStableDetect at once. If the first driver call
        /// takes longer than timeout, the loop never runs and the single first reading decides.
        /// </summary>
        private async Task<DetectSignalEnum> CheckDetect(double timeout)
        {
            var timeExit = DateTime.Now + TimeSpan.FromSeconds(timeout);

            var state = await Ascd.Driver.VorInputIndicator();

            EModulationTypeEnum mod = state.Modulation.Modulation3000Hz;

            while (DateTime.Now <= timeExit)
            {
                // Each poll is compared with the first reading, not with the one before it.
                EModulationTypeEnum m = mod;
                state = await Ascd.Driver.VorInputIndicator();

                if (m != state.Modulation.Modulation3000Hz)
                    return DetectSignalEnum.UnStableDetect;
            }

            // No change within the window: the first reading decides between Detect and Unknown.
            return mod != EModulationTypeEnum.Нет ? DetectSignalEnum.Detect : DetectSignalEnum.Unknown;
        }

        #endregion
    }
}

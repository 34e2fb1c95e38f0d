/*
 * Checks how word 222, read from the selected output channel, reports the span marker while the
 * generator's marker modulation steps through 3000, 1300 and 400 Hz. It first applies generator
 * defaults, return marker mode and an output selector with the ban set and minimum sensitivity. It
 * stops with Error if word 222 is absent, no output channel is set, or the marker does not already
 * read None. Each tone step waits, publishes generator state, rereads word 222, appends Passed or
 * Error to ResultCollection and copies that outcome into the tone's own result key. It then raises
 * sensitivity, restores normal marker mode, switches the generator off and reports the result of
 * GetMinResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Marks itself as needing configuration, and its only setting is the route level, which later
    /// sets the marker power.
    /// </summary>
    public class OperateMarkerWord222Indication : ScriptBase
    {
        /// <summary>
        /// Holds the overall verdict: Dash by default, Error on either early exit, otherwise the
        /// display name of the minimum result.
        /// </summary>
        private const string ResultKey = @"wordIndw_r";

        /// <summary>
        /// Per-tone keys, each filled from the matching step's ResultCollection entry.
        /// </summary>
        private const string SpanMarker400 = @"w400work";
        private const string SpanMarker1300 = @"w1300work";
        private const string SpanMarker3000 = @"w3000work";

        private const string SpanMarkerC400 = @"w400self";
        private const string SpanMarkerC1300 = @"w1300self";
        private const string SpanMarkerC3000 = @"w3000self";

        /// <summary>
        /// Shared by the configuration widget, which writes into it, and ScriptBody, which reads
        /// RouteLevel when setting marker power.
        /// </summary>
        private readonly MarkerLevelsConfig _config = new MarkerLevelsConfig();
        private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
        /// <summary>
        /// Kept so Dispose can detach the text box change handler.
        /// </summary>
        private System.IDisposable _subscription;

        public OperateMarkerWord222Indication(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber,
            IEnumerable<IScript> myDependencies)
            : base(service, lib, sequenceNumber, myDependencies, true)
        {
            Name = @"Режим 'Работа'. Marker. Индикация пролета МРМ в слове 222";
            Description = @"Проверка индикации пролета МРМ в слове 222 в режиме 'Работа'";

            EstimatedTime = 25.Seconds();

            IsNeedConfiguration = true;
            _confWidget = CreateConfigurationWidget();
        }

        /// <summary>
        /// Builds a group with a single text box bound to the route level through the helper getter
        /// and setter.
        /// </summary>
        private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
        {
            var ret = new ControlsGroupViewModel<MarkerLevelsConfig> { DisplayName = @"Настройка уровня" };

            var routeLevel = new TextBoxViewModel<MarkerLevelsConfig>(_ => @"Уровень (Маршрут)",
                MarkerLevelsConfigHalper.RouteLevelGetter, MarkerLevelsConfigHalper.RouteLevelSetter);
            // Update loads the current config into the box, and the immediate WriteChanges pushes
            // it back so _config already holds the box's value before any edit.
            routeLevel.Update(_config);
            routeLevel.WriteChanges(_config);
            // Every later edit is written straight into _config, so nothing has to be saved when
            // the dialog closes.
            _subscription = routeLevel.OnChanged.Subscribe(_ =>
            {
                routeLevel.WriteChanges(_config);
            });
            ret.ActivateItem(routeLevel);

            return ret;
        }

        /// <summary>
        /// Returns the same widget instance each time, refreshed from _config and written back
        /// first, so it shows the values the script will use.
        /// </summary>
        public override Caliburn.Micro.IScreen GetConfigureViewModel()
        {
            _confWidget.Update(_config);
            _confWidget.WriteChanges(_config);
            return _confWidget;
        }

        public override void Dispose()
        {
            // The subscription is released before the base cleanup and may be null, hence the
            // null-conditional call.
            _subscription?.Dispose();
            base.Dispose();
        }

        public override void WriteChanges(OutputParameters value)
        {
        }

        /// <summary>
        /// Seeds every result key with Dash so that each key already exists when ScriptBody later
        /// assigns through the indexer.
        /// </summary>
        protected override void MakeDefautlScriptResult()
        {
            ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });

            ScriptResultsKeyValue.Add(SpanMarker400, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarker1300, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarker3000, new[] { Dash });

            ScriptResultsKeyValue.Add(SpanMarkerC400, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarkerC1300, new[] { Dash });
            ScriptResultsKeyValue.Add(SpanMarkerC3000, new[] { Dash });
        }

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
        {
            //--- Подготовка

            await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.MarkR, progress, PublishGeneratorData);

            // Return mode holds for the whole test, and each exit path below puts the generator
            // back into Normal mode before returning.
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.Return);

            // The selector read here is kept in inipSelector and changed again at the end, so only
            // sensitivity is altered later while the ban stays as set here.
            var inipSelector = await Ascd.Driver.GetVorOutputSelector();
            inipSelector.RpmBan = ERpmBanEnum.GdAndZpm;
            inipSelector.RpmSensitivity = ERpmSensitivityEnum.Minimum;
            // The change is applied by copying the local instance into the driver's selector
            // object.
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(inipSelector.GetInstance()));

            progress($"{inipSelector.RpmBanItemProxyType().Title}: {inipSelector.RpmBanGetInstance().GetBitfieldStringValue()}");
            progress($"{inipSelector.RpmSensitivityItemProxyType().Title}: {inipSelector.RpmSensitivityGetInstance().GetBitfieldStringValue()}");

            await Wait(1, null);

            //--- Проверяем наличие слова 222

            if (!await IsWordUpdatedVor(a => a.Word222.Exist, progress) || Param.RruOutputChannel == null)
            {
                ScriptResultsKeyValue[ResultKey] = new[]
               {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Error)
                };
                progress("Нет входного слова 222");
                await Generator.Driver.SetModeMarker(EModeMarkerEnum.Normal);
                return ScriptResult.Error;
            }

            // Any value other than Channel1 reads Channel2, and only the chosen branch performs
            // the read.
            var words = (Param.RruOutputChannel == RruOutputChannel.Channel1)
                ? (await Ascd.Driver.ArincWordsVor()).Channel1
                : (await Ascd.Driver.ArincWordsVor()).Channel2;
            var asdWord222 = words.Word222.Word;

            progress($"{asdWord222.SpanMarkerItemProxyType().Title}: {asdWord222.SpanMarkerGetInstance().GetBitfieldStringValue()}");

            // Before RF is switched on, the marker must read None; any other value ends the test
            // with Error, and unlike the missing-word path no message is sent.
            if (asdWord222.SpanMarker != ESpanMarkerEnum.None)
            {
                ScriptResultsKeyValue[ResultKey] = new[]
               {
                    ScriptResultHalper.GetDisplayName(ScriptResult.Error)
                };
                await Generator.Driver.SetModeMarker(EModeMarkerEnum.Normal);
                return ScriptResult.Error;
            }

            //--- Настраиваем генератор и коммутацию

            await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Маркер, progress);

            // Power comes from the configured route level, and 3000 Hz is the first tone tested.
            await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress, PublishGeneratorData);
            await Generator.Driver.SetFmod(3000);
            await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

            //--- Читаем статистику ДМЗ и проверяем пролет

            await Wait(3, progress);

            // The power flag in the pack is true only when the generator config reports TurnPower
            // On.
            PublishGeneratorData(new GeneratorPack(Generator.Driver.BeaconType, await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));
            await Wait(3, null);

            //--- Проверка работает?

            if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
            {
                words = (Param.RruOutputChannel == RruOutputChannel.Channel1)
                    ? (await Ascd.Driver.ArincWordsVor()).Channel1
                    : (await Ascd.Driver.ArincWordsVor()).Channel2;
                var word222 = words.Word222.Word;
                // Each tone expects its own marker state: 3000 Hz must read In, 1300 Hz Near, and
                // 400 Hz Out. Step order and these pairings must stay matched.
                ResultCollection.Add((word222.SpanMarker == ESpanMarkerEnum.In)
                    ? ScriptResult.Passed : ScriptResult.Error);
                progress($"{word222.SpanMarkerItemProxyType().Title}: {word222.SpanMarkerGetInstance().GetBitfieldStringValue()}");
            }
            else
            {
                // A missing word still adds one entry, so each step adds exactly one result.
                ResultCollection.Add(ScriptResult.Error);
                progress("Нет входного слова 222");
            }
            // Last() is the entry added just above, so this key reflects only the 3000 Hz step.
            ScriptResultsKeyValue[SpanMarker3000] = new[]
           {
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())
            };

            // Only the modulation changes here; the same wait, publish and read sequence follows.
            await Generator.Driver.SetFmod(1300);

            //--- Читаем статистику ДМЗ и проверяем пролет

            await Wait(3, progress);

            PublishGeneratorData(new GeneratorPack(Generator.Driver.BeaconType, await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));
            await Wait(3, null);

            //--- Проверка работает?

            if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
            {
                words = (Param.RruOutputChannel == RruOutputChannel.Channel1)
                    ? (await Ascd.Driver.ArincWordsVor()).Channel1
                    : (await Ascd.Driver.ArincWordsVor()).Channel2;
                var word222 = words.Word222.Word;
                // The 1300 Hz tone is checked against Near. The generator keeps its power and RF
                // state; only the modulation frequency changed.
                ResultCollection.Add((word222.SpanMarker == ESpanMarkerEnum.Near)
                    ? ScriptResult.Passed : ScriptResult.Error);
                progress($"{word222.SpanMarkerItemProxyType().Title}: {word222.SpanMarkerGetInstance().GetBitfieldStringValue()}");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Error);
                progress("Нет входного слова 222");
            }
            // Written from the 1300 Hz step's entry.
            ScriptResultsKeyValue[SpanMarker1300] = new[]
           {
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())
            };

            // The last tone tested.
            await Generator.Driver.SetFmod(400);

            //--- Читаем статистику ДМЗ и проверяем пролет

            await Wait(3, progress);

            PublishGeneratorData(new GeneratorPack(Generator.Driver.BeaconType, await Generator.Driver.GetModulation(),
                (await Generator.Driver.GetConfig()).TurnPower == ETurnOnOffEnum.On));
            await Wait(3, null);

            //--- Проверка работает?

            if (await IsWordUpdatedVor(a => a.Word222.Exist, progress))
            {
                words = (Param.RruOutputChannel == RruOutputChannel.Channel1)
                    ? (await Ascd.Driver.ArincWordsVor()).Channel1
                    : (await Ascd.Driver.ArincWordsVor()).Channel2;
                var word222 = words.Word222.Word;
                // The 400 Hz tone is checked against Out.
                ResultCollection.Add((word222.SpanMarker == (ESpanMarkerEnum.Out))
                    ? ScriptResult.Passed : ScriptResult.Error);
                progress($"{word222.SpanMarkerItemProxyType().Title}: {word222.SpanMarkerGetInstance().GetBitfieldStringValue()}");
            }
            else
            {
                ResultCollection.Add(ScriptResult.Error);
                progress("'Запрет РПМ'. Нет входного слова 222");
            }
            // Written from the 400 Hz step's entry.
            ScriptResultsKeyValue[SpanMarker400] = new[]
           {
                ScriptResultHalper.GetDisplayName(ResultCollection.Last())
            };

            // Only sensitivity changes; the ban value set during preparation is written back
            // unchanged.
            inipSelector.RpmSensitivity = ERpmSensitivityEnum.МаксимальнаяРПМ;
            await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(inipSelector.GetInstance()));
            progress($"{inipSelector.RpmSensitivityItemProxyType().Title}: {inipSelector.RpmSensitivityGetInstance().GetBitfieldStringValue()}");

            // Marker mode is restored before the generator is switched off.
            await Generator.Driver.SetModeMarker(EModeMarkerEnum.Normal);
            await GeneratorOff(progress);

            // GetMinResult is called twice, once for the stored display name and once for the
            // returned value.
            ScriptResultsKeyValue[ResultKey] = new[]
           {
                ScriptResultHalper.GetDisplayName(GetMinResult())
            };

            return GetMinResult();
        }
    }
}

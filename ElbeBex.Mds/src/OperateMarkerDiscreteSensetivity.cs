/*
 * Runs a device check of the discrete 'RPM sensitivity' input: the generator is set to 3000 Hz
 * modulation, the output selector's RpmSensitivity is switched on and off, and the three VOR
 * modulation indicators are read after each step. ScriptBody walks a fixed sequence. With
 * sensitivity on and commutation off, all channels must read Fault. With standby commutation,
 * route-level power and RF on, only 3000 Hz must read Synthesized15dDDM. With sensitivity off, all
 * channels must read Fault again. At landing level, 3000 Hz must again read Synthesized15dDDM.
 * Both power levels come from _config, which the configuration widget edits through subscriptions
 * released in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
	public class OperateMarkerDiscreteSensetivity : ScriptBase
	{
		#region Константы

		private const string ResultKey = "sdRPM_r";
		private const string RouteResultKey = "rpm_route";
		private const string LandingResultKey = "rpm_landing";

		#endregion

		#region Поля

		private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
		/// <summary>
		/// Shared by the widget, which writes edits into it, and by ScriptBody, which reads
		/// RouteLevel and LandingLevel from it.
		/// </summary>
		private MarkerLevelsConfig _config = new MarkerLevelsConfig();

		/// <summary>
		/// Holds the widget change subscriptions so Dispose can release them.
		/// </summary>
		public Stack<IDisposable> _subscriptions = new Stack<IDisposable>();

		#endregion

		#region Конструктор

		/// <summary>
		/// The base is asked for a generator but no oscilloscope. The widget is built here, after
		/// the _config initializer has run, so it binds to that instance.
		/// </summary>
		public OperateMarkerDiscreteSensetivity(
			Drivers.IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber)
			: base(service, lib, sequenceNumber, needGenerator: true, needOscilloscope: false)
		{
			Name = "Режим 'Работа'. Marker. Проверка дискретного входа 'Чувствительность РПМ'";
			Description = "Проверка дискретного входа 'Чувствительность РПМ' в режиме 'Работа'.";
			// The explicit waits in ScriptBody add up to 17.5 s (0.5+0.5+4+0.5+4+4+4), not
			// counting device calls.
			EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(17));
			IsNeedConfiguration = true;
			_confWidget = CreateConfigurationWidget();
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

		/// <summary>
		/// Any key that a path through ScriptBody does not overwrite keeps this dash.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
			ScriptResultsKeyValue.Add(RouteResultKey, new[] {Dash});
			ScriptResultsKeyValue.Add(LandingResultKey, new[] {Dash});
		}

		/// <summary>
		/// Writes one progress line per modulation channel (400, 1300 and 3000 Hz), giving its
		/// title and bitfield text.
		/// </summary>
		private void PrintVorModulationIndicators(SVorInputIndicator indicator, ProgressCallback progress)
		{
			progress($"{indicator.Modulation.Modulation400HzItemProxyType().Title}: {indicator.Modulation.Modulation400HzGetInstance().GetBitfieldStringValue()}");
			progress($"{indicator.Modulation.Modulation1300HzItemProxyType().Title}: {indicator.Modulation.Modulation1300HzGetInstance().GetBitfieldStringValue()}");
			progress($"{indicator.Modulation.Modulation3000HzItemProxyType().Title}: {indicator.Modulation.Modulation3000HzGetInstance().GetBitfieldStringValue()}");
		}

		/// <summary>
		/// Each text box is loaded from _config and written straight back, then subscribed so every
		/// later edit is copied into _config.
		/// </summary>
		private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
		{
			var group = new ControlsGroupViewModel<MarkerLevelsConfig>
			{
				DisplayName = "Настройка уровня"
			};
			var routeLevel = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут)", MarkerLevelsConfigHalper.RouteLevelGetter,
				MarkerLevelsConfigHalper.RouteLevelSetter);
			routeLevel.Update(_config);
			routeLevel.WriteChanges(_config);
			_subscriptions.Push(routeLevel.OnChanged.Subscribe(_ => { routeLevel.WriteChanges(_config); }));
			var landingLevel = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Посадка)",
				MarkerLevelsConfigHalper.LandingLevelGetter, MarkerLevelsConfigHalper.LandingLevelSetter);
			landingLevel.Update(_config);
			landingLevel.WriteChanges(_config);
			_subscriptions.Push(landingLevel.OnChanged.Subscribe(_ => { landingLevel.WriteChanges(_config); }));
			group.ActivateItem(routeLevel);
			group.ActivateItem(landingLevel);
			return group;
		}

		#endregion

		#region Переопределения

		/// <summary>
		/// Reloads the widget from the current _config before showing it, so it reflects the values
		/// ScriptBody will use.
		/// </summary>
		public override Caliburn.Micro.IScreen GetConfigureViewModel()
		{
			_confWidget.Update(_config);
			_confWidget.WriteChanges(_config);
			return _confWidget;
		}

		/// <summary>
		/// Disposes each stored subscription, skipping null entries, before the base cleanup.
		/// </summary>
		public override void Dispose()
		{
			_subscriptions.ForEach(a => { a?.Dispose(); });
			base.Dispose();
		}

		/// <summary>
		/// Every exit path, including each failure branch, resets the generator to defaults and
		/// turns it off before recording results. Route and landing outcomes are kept separately
		/// from the overall ResultKey.
		/// </summary>
		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);

			await Wait(0.5);
			// Commutation is off for the first check, so no signal should reach the indicators
			// yet.
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Off, progress);

			await Wait(0.5);
			await Generator.Driver.SetFmod(3000);

			// The current selector is read and only RpmSensitivity is changed, then the whole
			// instance is copied back. This keeps its other settings as they were.
			var selector = await Ascd.Driver.GetVorOutputSelector();
			selector.RpmSensitivity = ERpmSensitivityEnum.On;
			await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

			// Each indicator read is preceded by a 4 s wait after the change.
			await Wait(4);
			var indicator = await Ascd.Driver.VorInputIndicator();
			PrintVorModulationIndicators(indicator, progress);
			// Any channel other than Fault fails this step. Route is marked Error and landing
			// Unknown, because the landing step is never reached.
			if (indicator.Modulation.Modulation400Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation1300Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation3000Hz != EModulationTypeEnum.Fault)
			{
				await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);
				await GeneratorOff(progress);
				ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
				ScriptResultsKeyValue[RouteResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
				ScriptResultsKeyValue[LandingResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)};
				return ScriptResult.Error;
			}

			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);

			// Power is set to the route level before RF is switched on.
			await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress, PublishGeneratorData);
			await Wait(0.5);
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

			await Wait(4);
			indicator = await Ascd.Driver.VorInputIndicator();
			PrintVorModulationIndicators(indicator, progress);
			if (indicator.Modulation.Modulation3000Hz != EModulationTypeEnum.Synthesized15dDDM ||
				indicator.Modulation.Modulation1300Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation400Hz != EModulationTypeEnum.Fault)
			{
				await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);
				await GeneratorOff(progress);
				ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
				// A wrong reading at route level records the route as Failed, while the overall
				// result is still Error.
				ScriptResultsKeyValue[RouteResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)};
				ScriptResultsKeyValue[LandingResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Unknown)};
				return ScriptResult.Error;
			}

			// Route is recorded as Passed here, so a later landing failure leaves this entry
			// intact.
			ScriptResultsKeyValue[RouteResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)};

			// Reuses the selector object read earlier, so only the sensitivity bit differs from
			// the first write.
			selector.RpmSensitivity = ERpmSensitivityEnum.Off;
			await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

			await Wait(4);
			indicator = await Ascd.Driver.VorInputIndicator();
			PrintVorModulationIndicators(indicator, progress);
			// RF is still on at route level, yet with sensitivity off all three channels must read
			// Fault.
			if (indicator.Modulation.Modulation400Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation1300Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation3000Hz != EModulationTypeEnum.Fault)
			{
				await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);
				await GeneratorOff(progress);
				ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
				ScriptResultsKeyValue[LandingResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
				return ScriptResult.Error;
			}

			// Only the power changes to the landing level. RF and commutation stay as they were.
			await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.LandingLevel, progress, PublishGeneratorData);
			await Wait(4);
			indicator = await Ascd.Driver.VorInputIndicator();
			PrintVorModulationIndicators(indicator, progress);
			if (indicator.Modulation.Modulation3000Hz != EModulationTypeEnum.Synthesized15dDDM ||
				indicator.Modulation.Modulation1300Hz != EModulationTypeEnum.Fault ||
				indicator.Modulation.Modulation400Hz != EModulationTypeEnum.Fault)
			{
				await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);
				await GeneratorOff(progress);
				// A wrong reading here is the only path that returns Failed rather than Error.
				ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)};
				ScriptResultsKeyValue[LandingResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Failed)};
				return ScriptResult.Failed;
			}

			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Generator, progress, PublishGeneratorData);
			await GeneratorOff(progress);
			ScriptResultsKeyValue[ResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)};
			ScriptResultsKeyValue[LandingResultKey] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Passed)};
			return ScriptResult.Passed;
		}

		#endregion
	}
}

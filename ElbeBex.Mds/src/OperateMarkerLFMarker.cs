/*
 * Checks an analog output with an oscilloscope, first with the generator RF off and then with RF
 * on at a configured marker power and tone frequencies of 3000, 1300 and 400 Hz. The RF-off phase
 * takes a DC mean and an AC peak-to-peak. Each tone is then checked for peak-to-peak and
 * frequency. Every check appends a verdict to ResultCollection and overwrites its two-cell [value,
 * verdict] placeholder in ScriptResultsKeyValue. A single text box in the configuration widget
 * writes into _config, whose RouteLevel later sets the generator's marker power. The overall
 * verdict comes from GetMinResult over all collected verdicts.
 */
namespace ElbeBex.Mds
{
	using Drivers;
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using Caliburn.Micro;
	using Net.Services.ASCD;
	using Net.Services.Gspn1.Cuba;
	using CommonKit;
	using Wizard;

	public class OperateMarkerLFMarker : ScriptBase
	{
		/// <summary>
		/// Measurement keys hold a formatted value and its verdict name, while ResultKey holds only
		/// the overall verdict.
		/// </summary>
		const string ResultKey = "LFMw_r";
		const string AOffResultKey = "LFMw_aoff";
		const string LOffResultKey = "LFMw_loff";
		const string A30ResultKey = "LFMw_a3.0";
		const string F30ResultKey = "LFMw_f3.0";
		const string A13ResultKey = "LFMw_a1.3";
		const string F13ResultKey = "LFMw_f1.3";
		const string A04ResultKey = "LFMw_a0.4";
		const string F04ResultKey = "LFMw_f0.4";
		/// <summary>
		/// These keys get a single Dash placeholder and are also passed to PublishWaveData as the
		/// names of captured waveforms.
		/// </summary>
		const string OperateMarkerOff = "Operate_Marker_OFF";
		const string OperateMarkerDcOff = "Operate_Marker_DCOFF";
		const string OperateMarker400 = "Operate_Marker_400";
		const string OperateMarker1300 = "Operate_Marker_1300";
		const string OperateMarker3000 = "Operate_Marker_3000";
		/// <summary>
		/// This instance is shared by the configuration widget, which writes into it, and by
		/// ScriptBody, which reads RouteLevel from it.
		/// </summary>
		readonly MarkerLevelsConfig _config = new MarkerLevelsConfig();
		readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
		/// <summary>
		/// The subscription is kept so Dispose can stop the widget from writing edits into _config.
		/// </summary>
		IDisposable _subscription;

		public OperateMarkerLFMarker(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber) : base(service, lib, sequenceNumber)
		{
			Name = "Режим 'Работа'. Marker. Аналоговый выход 'НЧ маркерный'";
			Description = "Проверка наличия сигнала 'НЧ маркерный' в режиме 'Работа'";
			// The estimate is 62 seconds, close to the explicit waits in ScriptBody (1 + 0.5 + 3 +
			// 3 × 3 = 13.5 s) plus instrument setup and measurement time.
			this.EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(2));
			this.IsNeedConfiguration = true;
			_confWidget = CreateConfigurationWidget();
		}

		public override void WriteChanges(OutputParameters value) {}

		/// <summary>
		/// The placeholders have the same shape as the final entries, so ScriptBody can replace
		/// them by indexer: one cell for the overall and waveform keys, two for each measurement
		/// key.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			ScriptResultsKeyValue.Add(AOffResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(LOffResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(A30ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(F30ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(A13ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(F13ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(A04ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(F04ResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(OperateMarkerOff, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateMarkerDcOff, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateMarker400, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateMarker1300, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateMarker3000, new[] { Dash });
		}

		ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
		{
			var result = new ControlsGroupViewModel<MarkerLevelsConfig> { DisplayName = "Настройка уровня" };

			// The label lambda ignores its argument, and reading and writing the level goes
			// through the helper's getter and setter.
			var routeLevel = new TextBoxViewModel<MarkerLevelsConfig>(_ => "Уровень (Маршрут)",
				MarkerLevelsConfigHalper.RouteLevelGetter, MarkerLevelsConfigHalper.RouteLevelSetter);
			// Update loads the current config into the box and WriteChanges pushes it straight
			// back, so _config matches what the box shows from the start.
			routeLevel.Update(_config);
			routeLevel.WriteChanges(_config);
			// Each edit is written into _config at once, so the level used by ScriptBody is
			// current without any separate confirm step.
			_subscription = routeLevel.OnChanged.Subscribe(_ =>
			{
				routeLevel.WriteChanges(_config);
			});

			result.ActivateItem(routeLevel);

			return result;
		}

		public override IScreen GetConfigureViewModel()
		{
			// The same widget instance is returned on every call, refreshed from _config first so
			// it shows the stored level.
			_confWidget.Update(_config);
			_confWidget.WriteChanges(_config);
			return _confWidget;

		}

		public override void Dispose()
		{
			_subscription?.Dispose();
			base.Dispose();
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			// Every oscilloscope setting and measurement in this body targets this one channel.
			var channel = ChannelEnum.Ch1;
			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.NAV, progress, e => PublishGeneratorData(e));

			// Read-modify-write: the current selector is fetched, only its sensitivity is changed,
			// and it is copied into the driver's instance so the other selector fields keep their
			// values.
			var selector = await Ascd.Driver.GetVorOutputSelector();
			selector.RpmSensitivity = ERpmSensitivityEnum.R05;
			await Ascd.Driver.SetVorOutputSelector(a => a.GetInstance().copyFrom(selector.GetInstance()));

			// DC coupling with auto trigger at level 0 lets the first reading capture the DC level
			// before RF is switched on.
			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Dc, TriggerMode.Auto, 0);
			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.001, 0, 0.1, 0);
			await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.VOR, progress);

			// RF is still off here, so the mean must be below 0.25 V. A reading of 0.12 passes and
			// 0.30 fails.
			var Low_Result = await Oscilloscope.Driver.GetMean(channel, true);
			ResultCollection.Add(Low_Result < 0.25 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[LOffResultKey] = new[] { GetStringValue(Low_Result, 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Уровень, генератор отключен: {GetStringValue(Low_Result, 2)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			// This capture is taken while the scope is still DC-coupled, so it is published under
			// the DC-off name.
			var wfLOff = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wfLOff, OperateMarkerDcOff);
			// AC coupling removes the DC offset, so the peak-to-peak reflects only ripple, which
			// must stay under 0.5 V.
			await Oscilloscope.Driver.SetCoupling(channel, CouplingEnum.Ac);
			var Low_Amp = await Oscilloscope.Driver.GetPkPk(channel, true);
			ResultCollection.Add(Low_Amp < 0.5 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[AOffResultKey] = new[] { GetStringValue(Low_Amp, 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Амплитуда, генератор отключен: {GetStringValue(Low_Amp, 2)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			var wfAOff = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wfAOff, OperateMarkerOff);
			// The vertical scale, trigger and position are reset for the modulated measurements,
			// and the pause gives the scope time to settle.
			await Oscilloscope.Driver.SetVerticalScale(channel, 0.2);
			await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Auto);
			await Oscilloscope.Driver.SetTriggerLevel(0);
			await Oscilloscope.Driver.SetHorizontalPosition(0);
			await Wait(1, progress);

			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Izm3, progress);
			// The power comes from the user-edited level in _config, so a wrong entry there
			// changes every measurement that follows.
			await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress, e => PublishGeneratorData(e));
			await Wait(0.5, null);

			// The 3-second wait after RF on lets the output settle before the first tone is set.
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, e => PublishGeneratorData(e));
			await Wait(3, progress);

			// Each tone block sets the modulation frequency and reads back the type, waveform and
			// power state. It publishes them so the displayed generator data matches the real
			// state, then adjusts the timebase and waits before measuring.
			await ((IModulation)Generator.Driver).SetFmod(3000);
			var modType = ((IModulation)Generator.Driver).BeaconType;
			var waveForm = await ((IModulation)Generator.Driver).GetModulation();
			var cfg = await Generator.Driver.GetConfig();
			var genpack = new GeneratorPack(modType, waveForm, cfg.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(genpack);
			// The horizontal scale doubles as the tone frequency drops (0.00025, 0.0005, 0.001),
			// so a similar number of periods stays on screen.
			await Oscilloscope.Driver.SetHorizontalScale(0.00025);
			await Wait(3, null);
			var breakingMeasresult = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);
			// The amplitude window is inclusive and the same for all three tones: 1.0 V and 1.5 V
			// pass, while 1.52 V fails.
			ResultCollection.Add(breakingMeasresult[MeasType.PK2PK] <= 1.5 && breakingMeasresult[MeasType.PK2PK] >= 1.0 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A30ResultKey] = new[] { GetStringValue(breakingMeasresult[MeasType.PK2PK], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Амплитуда 3000 Гц: {GetStringValue(breakingMeasresult[MeasType.PK2PK], 2)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			// The frequency band is ±150 Hz around 3000 Hz, so 2850 and 3150 pass and 3160 fails.
			// The 1300 Hz and 400 Hz tones use ±100 Hz and ±50 Hz.
			ResultCollection.Add(breakingMeasresult[MeasType.FREQUENCY] >= 2850 && breakingMeasresult[MeasType.FREQUENCY] <= 3150 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F30ResultKey] = new[] { GetStringValue(breakingMeasresult[MeasType.FREQUENCY], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Частота 3000 Гц: {GetStringValue(breakingMeasresult[MeasType.FREQUENCY], 2)} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			// The waveform is captured after the measurements, so the published trace shows the
			// same settled signal.
			var wfDepr3 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wfDepr3, OperateMarker3000);

			await ((IModulation)Generator.Driver).SetFmod(1300);
			modType = ((IModulation)Generator.Driver).BeaconType;
			waveForm = await ((IModulation)Generator.Driver).GetModulation();
			cfg = await Generator.Driver.GetConfig();
			genpack = new GeneratorPack(modType, waveForm, cfg.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(genpack);
			await Oscilloscope.Driver.SetHorizontalScale(0.0005);
			await Wait(3, null);
			var modulatMeasresult = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);
			ResultCollection.Add(modulatMeasresult[MeasType.PK2PK] <= 1.5 && modulatMeasresult[MeasType.PK2PK] >= 1.0 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A13ResultKey] = new[] { GetStringValue(modulatMeasresult[MeasType.PK2PK], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Амплитуда 1300 Гц: {GetStringValue(modulatMeasresult[MeasType.PK2PK], 2)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			ResultCollection.Add(modulatMeasresult[MeasType.FREQUENCY] >= 1200 && modulatMeasresult[MeasType.FREQUENCY] <= 1400 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F13ResultKey] = new[] { GetStringValue(modulatMeasresult[MeasType.FREQUENCY], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Частота 1300 Гц: {GetStringValue(modulatMeasresult[MeasType.FREQUENCY], 2)} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			var wfDepr13 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wfDepr13, OperateMarker1300);

			await ((IModulation)Generator.Driver).SetFmod(400);
			modType = ((IModulation)Generator.Driver).BeaconType;
			waveForm = await ((IModulation)Generator.Driver).GetModulation();
			cfg = await Generator.Driver.GetConfig();
			genpack = new GeneratorPack(modType, waveForm, cfg.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(genpack);
			await Oscilloscope.Driver.SetHorizontalScale(0.001);
			await Wait(3, null);

			var voiceMeasresult = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);
			ResultCollection.Add(voiceMeasresult[MeasType.PK2PK] <= 1.5 && voiceMeasresult[MeasType.PK2PK] >= 1.0 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A04ResultKey] = new[] { GetStringValue(voiceMeasresult[MeasType.PK2PK], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Амплитуда 400 Гц: {GetStringValue(voiceMeasresult[MeasType.PK2PK], 2)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			ResultCollection.Add(voiceMeasresult[MeasType.FREQUENCY] >= 350 && voiceMeasresult[MeasType.FREQUENCY] <= 450 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F04ResultKey] = new[] { GetStringValue(voiceMeasresult[MeasType.FREQUENCY], 2), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			progress($"'НЧ Маркерный'. Частота 400 Гц: {GetStringValue(voiceMeasresult[MeasType.FREQUENCY], 2)} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			var wfModul = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wfModul, OperateMarker400);

			// The generator is switched off before the verdict is computed, so it does not stay on
			// after this script ends.
			await GeneratorOff(progress);

			// GetMinResult is evaluated twice over the same collection, once for the stored
			// display name and once for the return value.
			ScriptResultsKeyValue[ResultKey] = new List<string>() { ScriptResultHalper.GetDisplayName(GetMinResult()) };
			return GetMinResult();
		}
	}
}

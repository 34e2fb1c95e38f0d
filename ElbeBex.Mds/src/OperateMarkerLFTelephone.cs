/*
 * Runs one check of the 'Телефон РПМ' analog output of a Marker device. It measures the output
 * with the generator RF still off, then with RF on at the configured route level while the
 * modulation tone steps through 3000, 1300 and 400 Hz. Each reading is compared with a fixed
 * window, and its value and verdict go into ScriptResultsKeyValue under keys that
 * MakeDefautlScriptResult seeds with dashes. A configuration widget built in the constructor
 * writes the route level into _config, and ScriptBody reads it back when it sets marker power.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;
using Tormeno.Net.Desc;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
	public class OperateMarkerLFTelephone : ScriptBase
	{
		/// <summary>
		/// Each A…/F… key and the LOff key holds a two-element pair of the reading as text and its
		/// verdict name; ResultKey holds only the overall verdict.
		/// </summary>
		private const string ResultKey = "TLFMw_r";
		private const string AOffResultKey = "TLFMw_aoff";
		private const string LOffResultKey = "TLFMw_loff";
		private const string A30ResultKey = "TLFMw_a3.0";
		private const string F30ResultKey = "TLFMw_f3.0";
		private const string A13ResultKey = "TLFMw_a1.3";
		private const string F13ResultKey = "TLFMw_f1.3";
		private const string A04ResultKey = "TLFMw_a0.4";
		private const string F04ResultKey = "TLFMw_f0.4";

		/// <summary>
		/// These keys carry waveforms captured through PublishWaveData, one per measured state.
		/// </summary>
		private const string OperateTelMarkerOff = "Operate_Tel_Marker_OFF";
		private const string OperateTelMarkerDcOff = "Operate_Tel_Marker_DCOFF";
		private const string OperateTelMarker400 = "Operate_Tel_Marker_400";
		private const string OperateTelMarker1300 = "Operate_Tel_Marker_1300";
		private const string OperateTelMarker3000 = "Operate_Tel_Marker_3000";

		/// <summary>
		/// Shared between the configuration widget, which writes RouteLevel into it, and
		/// ScriptBody, which reads RouteLevel when it sets marker power.
		/// </summary>
		private readonly MarkerLevelsConfig _config = new MarkerLevelsConfig();
		private readonly ControlsGroupViewModel<MarkerLevelsConfig> _confWidget;
		/// <summary>
		/// Kept so Dispose can end the OnChanged subscription created in CreateConfigurationWidget.
		/// </summary>
		private IDisposable _subscription;
		
		public OperateMarkerLFTelephone(Drivers.IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber) : base(service, lib, sequenceNumber)
		{
			Name = "Режим 'Работа'. Marker. Аналоговый выход 'Телефон РПМ'";
			Description = "Проверка наличия сигнала 'Телефон РПМ' в режиме 'Работа'";
			// The declared estimate is 58 seconds; the explicit waits in ScriptBody add up to 10.5
			// s of that (1 + 0.5 + 3 + 3 + 3).
			EstimatedTime = TimeSpan.FromMinutes(00).Add(TimeSpan.FromSeconds(58));
			IsNeedConfiguration = true;

			_confWidget = CreateConfigurationWidget();
		}

		private ControlsGroupViewModel<MarkerLevelsConfig> CreateConfigurationWidget()
		{
			var controlsGroupViewModel = new ControlsGroupViewModel<MarkerLevelsConfig> {DisplayName = "Настройка уровня"};

			// The label lambda ignores its argument, so the caption is the same for any config.
			var routeLevel = new TextBoxViewModel<MarkerLevelsConfig>(_=>"Уровень (Маршрут)",
				MarkerLevelsConfigHalper.RouteLevelGetter, MarkerLevelsConfigHalper.RouteLevelSetter);

			// Loading and then writing back makes the textbox and _config agree before any edit;
			// the subscription below then copies every later change into _config at once.
			routeLevel.Update(_config);
			routeLevel.WriteChanges(_config);

			_subscription = routeLevel.OnChanged.Subscribe(_ => routeLevel.WriteChanges(_config));

			controlsGroupViewModel.ActivateItem(routeLevel);
			return controlsGroupViewModel;
		}

		/// <summary>
		/// Returns the same widget instance each time, first refreshed from and written back to
		/// _config.
		/// </summary>
		public override IScreen GetConfigureViewModel()
		{
			_confWidget.Update(_config);
			_confWidget.WriteChanges(_config);
			return _confWidget;
		}

		public override void Dispose()
		{
			_subscription?.Dispose();
			base.Dispose();
		}

		/// <summary>
		/// Left empty: this script takes its setting through _config, not through output
		/// parameters.
		/// </summary>
		public override void WriteChanges(OutputParameters value)
		{
		}

		protected override void MakeDefautlScriptResult()
		{
			// Keys that ScriptBody does not overwrite, for example when it stops early, keep these
			// dash placeholders; value/verdict keys get two dashes to match their pair shape.
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			ScriptResultsKeyValue.Add(AOffResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(LOffResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(A30ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F30ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(A13ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F13ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(A04ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F04ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(OperateTelMarkerOff, new[] { Dash});
			ScriptResultsKeyValue.Add(OperateTelMarkerDcOff, new[] { Dash});
			ScriptResultsKeyValue.Add(OperateTelMarker400, new[] { Dash});
			ScriptResultsKeyValue.Add(OperateTelMarker1300, new[] { Dash});
			ScriptResultsKeyValue.Add(OperateTelMarker3000, new[] { Dash});
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Marker, progress, PublishGeneratorData);

			// Reads the current selector and changes only RPM sensitivity, so copying it into the
			// target keeps every other selector field as it was.
			BVorOutputSelector selector = await Ascd.Driver.GetVorOutputSelector();
			selector.RpmSensitivity = ERpmSensitivityEnum.t4mkV;
			await Ascd.Driver.SetVorOutputSelector(target => target.GetInstance().copyFrom(selector.GetInstance()));

			ChannelEnum channel = ChannelEnum.Ch1;
			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver,
				channel,
				CouplingEnum.Dc,
				TriggerMode.Auto,
				0);

			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver,
				channel,
				0.01,
				0,
				1,
				0);

			await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.Dvor90, progress);

			
			// RF has not been switched on yet (RfOn comes later), so this DC mean is the output's
			// idle level; it passes only strictly inside ±0.1 V, e.g. 0.05 passes and exactly 0.1
			// fails.
			double u0RouteDCOffvalue = await Oscilloscope.Driver.GetMean(channel, true);
			// Results are Passed (3) or Failed (1). GetMinResult at the end picks the
			// lowest, so one failing measurement fails the whole script.
			ResultCollection.Add((u0RouteDCOffvalue < 0.1) && (u0RouteDCOffvalue > -0.1) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[LOffResultKey] = new[] { GetStringValue(u0RouteDCOffvalue), ScriptResultHalper.GetDisplayName(ResultCollection.Last())};
			
			progress($"'Телефон РПМ'. Уровень, генератор отключен: {GetStringValue(u0RouteDCOffvalue)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			var arg = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(arg, OperateTelMarkerDcOff);



			// AC coupling drops the DC component, so the following peak-to-peak reading sees only
			// what rides on it; below 4.5 V passes, exactly 4.5 fails.
			await Oscilloscope.Driver.SetCoupling(channel, CouplingEnum.Ac);

			var u0RouteACValueoff = await Oscilloscope.Driver.GetPkPk(channel, true);

			ResultCollection.Add(u0RouteACValueoff < 4.5 ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[AOffResultKey] = new[] { GetStringValue(u0RouteACValueoff), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Амплитуда, генератор отключен: {GetStringValue(u0RouteACValueoff)} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");
			var arg1 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(arg1, OperateTelMarkerOff);

			// At 2 V per division the 9–15 V pass window spans 4.5 to 7.5 divisions.
			await Oscilloscope.Driver.SetVerticalScale(channel, 2);
            await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Auto);
            await Oscilloscope.Driver.SetTriggerLevel(0);
            await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
            await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.AC);
			await Oscilloscope.Driver.SetHorizontalPosition(0.00);
			// 250 µs per division is 0.75 of a 3000 Hz period (about 333 µs); the later 500 µs and
			// 2500 µs scales give about 0.65 and exactly 1 period per division for 1300 and 400
			// Hz.
			await Oscilloscope.Driver.SetHorizontalScale(250.0E-6);
			await Wait(1, progress);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.DpmOff, progress);
			// The power level comes from the route level the user entered in the configuration
			// widget.
			await Gspn1AscdHelper.SetMarkerPower(Generator.Driver, _config.RouteLevel, progress, PublishGeneratorData);
			await Wait(0.5, null);
			// The tone is set before RfOn so the first signal that appears is already the 3000 Hz
			// case.
			await Generator.Driver.SetFmod(3000);

			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);

			// Reads beacon type, modulation and power state back from the generator so the
			// published snapshot shows its actual state; the same read-back follows each SetFmod
			// below.
			var belwof = Generator.Driver.BeaconType;
			var belwvof = await Generator.Driver.GetModulation();
			var belrfonof = await Generator.Driver.GetConfig();
			var belppdevof = new GeneratorPack(belwof, belwvof, belrfonof.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(belppdevof);

			// A 3-second settle precedes each measurement so the scope sees the new tone, not the
			// change-over.
			await Wait(3, null);

			// One call returns both peak-to-peak and frequency, keyed by MeasType, from the same
			// acquisition.
			var u0RouteACValue0 = await Oscilloscope.Driver.GetMeasurment(channel,
				new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);

			// Amplitude bounds are inclusive: 9 V and 15 V both pass; the same 9–15 V window is
			// used for all three tones.
			ResultCollection.Add((u0RouteACValue0[MeasType.PK2PK] <= 15) && (u0RouteACValue0[MeasType.PK2PK] >= 9) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[A30ResultKey] = new[] { GetStringValue(u0RouteACValue0[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Амплитуда 3000 Гц: {GetStringValue(u0RouteACValue0[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			// Frequency passes within 3000 ± 150 Hz inclusive; the later windows are 1300 ± 100 Hz
			// and 400 ± 50 Hz.
			ResultCollection.Add((u0RouteACValue0[MeasType.FREQUENCY] >= 2850) && (u0RouteACValue0[MeasType.FREQUENCY] <= 3150) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[F30ResultKey] = new[] { GetStringValue(u0RouteACValue0[MeasType.FREQUENCY]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Частота 3000 Гц: {GetStringValue(u0RouteACValue0[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			var tmarkeru0route0gen = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(tmarkeru0route0gen, OperateTelMarker3000);

			



			await Oscilloscope.Driver.SetHorizontalScale(500.0E-6);
			
			// Only the modulation frequency changes here; RF power and commutation set for the
			// 3000 Hz case stay as they are.
			await Generator.Driver.SetFmod(1300);
			var belw = Generator.Driver.BeaconType;
			var belwv = await Generator.Driver.GetModulation();
			var belrfon = await Generator.Driver.GetConfig();
			var beg13ppdev = new GeneratorPack(belw, belwv, belrfon.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(beg13ppdev);

			await Wait(3, null);

			var u0RouteACValue13 = await Oscilloscope.Driver.GetMeasurment(channel,
				new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);

			ResultCollection.Add((u0RouteACValue13[MeasType.PK2PK] <= 15) && (u0RouteACValue13[MeasType.PK2PK] >= 9) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[A13ResultKey] = new[] { GetStringValue(u0RouteACValue13[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Амплитуда 1300 Гц: {GetStringValue(u0RouteACValue13[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			ResultCollection.Add((u0RouteACValue13[MeasType.FREQUENCY] >= 1200) && (u0RouteACValue13[MeasType.FREQUENCY] <= 1400) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[F13ResultKey] = new[] { GetStringValue(u0RouteACValue13[MeasType.FREQUENCY]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Частота 1300 Гц: {GetStringValue(u0RouteACValue13[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			var tmarkeru0route13gen = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(tmarkeru0route13gen, OperateTelMarker1300);

			

			await Oscilloscope.Driver.SetHorizontalScale(2500.0E-6);




			// The 400 Hz step reuses the same 9–15 V amplitude window, with the frequency window
			// narrowed to 350–450 Hz.
			await Generator.Driver.SetFmod(400);
			var belw4 = Generator.Driver.BeaconType;
			var belwv4 = await Generator.Driver.GetModulation();
			var belrfon4 = await Generator.Driver.GetConfig();
			var beg04ppdev = new GeneratorPack(belw4, belwv4, belrfon4.TurnPower == ETurnOnOffEnum.On);
			PublishGeneratorData(beg04ppdev);

			await Wait(3, null);

			var u0RouteACValue04 = await Oscilloscope.Driver.GetMeasurment(channel,
				new[] { MeasType.PK2PK, MeasType.FREQUENCY }, true);

			ResultCollection.Add((u0RouteACValue04[MeasType.PK2PK] <= 15) && (u0RouteACValue04[MeasType.PK2PK] >= 9) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[A04ResultKey] = new[] { GetStringValue(u0RouteACValue04[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Амплитуда 400 Гц: {GetStringValue(u0RouteACValue04[MeasType.PK2PK])} В ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			ResultCollection.Add((u0RouteACValue04[MeasType.FREQUENCY] >= 350) && (u0RouteACValue04[MeasType.FREQUENCY] <= 450) ? ScriptResult.Passed : ScriptResult.Failed);
            ScriptResultsKeyValue[F04ResultKey] = new[] { GetStringValue(u0RouteACValue04[MeasType.FREQUENCY]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($"'Телефон РПМ'. Частота 400 Гц: {GetStringValue(u0RouteACValue04[MeasType.FREQUENCY])} Гц ({ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			var tmarkeru0route04gen = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(tmarkeru0route04gen, OperateTelMarker400);

			// RF is turned off only after the last waveform is captured.
			await GeneratorOff(progress);


            // The overall verdict comes from GetMinResult over the collected verdicts, including
            // the eight added in this method.
            ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

			return GetMinResult();
		}
	}
}

/*
 * Checks one analog output on an oscilloscope channel while the device is switched between standby
 * and self-test modes. ScriptBody first measures the output with the signal off, then runs three
 * pulse-triggered stages whose frequency windows are centred on 3000, 1300 and 400 Hz. Each stage
 * retries up to three times before its verdicts are recorded. Every verdict is appended to
 * ResultCollection, and its formatted value and verdict overwrite the dash placeholders that
 * MakeDefautlScriptResult seeds into ScriptResultsKeyValue. The overall result is the minimum of
 * all collected verdicts.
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


namespace ElbeBex.Mds
{
	public class CheckingLFMarkerControl : AnalogControlScriptBase
	{
		/// <summary>
		/// The measurement keys hold two-element arrays of value text and verdict name. ResultKey
		/// and the Test_Marker keys hold one element; the Test_Marker keys also label the published
		/// waveforms.
		/// </summary>
		const string ResultKey = "LFMt_r";
		const string AOffResultKey = "LFMt_aoff";
		const string LOffResultKey = "LFMt_loff";
		const string A30ResultKey = "LFMt_a3.0";
		const string F30ResultKey = "LFMt_f3.0";
		const string A13ResultKey = "LFMt_a1.3";
		const string F13ResultKey = "LFMt_f1.3";
		const string A04ResultKey = "LFMt_a0.4";
		const string F04ResultKey = "LFMt_f0.4";
		const string TestMarkerOff = "Test_Marker_OFF";
		const string TestMarkerFull = "Test_Marker_Full";
		const string TestMarker400 = "Test_Marker_400";
		const string TestMarker1300 = "Test_Marker_1300";
		const string TestMarker3000 = "Test_Marker_3000";

		/// <summary>
		/// This value is compared against an int loop counter, so each retry loop runs at most
		/// three times (attempts 0, 1 and 2).
		/// </summary>
		const double MaxAttemptCount = 3;


		public CheckingLFMarkerControl(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, false, true)
		{
			Name = "Режим 'Контроль'. Marker. Аналоговый выход 'НЧ маркерный'";
			Description = "Проверка наличия сигнала 'НЧ маркерный' в режиме 'Контроль'";
			EstimatedTime = TimeSpan.FromSeconds(60 + 41);
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

		/// <summary>
		/// The defaults must exist before ScriptBody runs, because ScriptBody assigns through the
		/// indexer. Any key that ScriptBody has not reached yet still shows a dash.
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
			ScriptResultsKeyValue.Add(TestMarkerOff, new[] { Dash });
			ScriptResultsKeyValue.Add(TestMarkerFull, new[] { Dash });
			ScriptResultsKeyValue.Add(TestMarker400, new[] { Dash });
			ScriptResultsKeyValue.Add(TestMarker1300, new[] { Dash });
			ScriptResultsKeyValue.Add(TestMarker3000, new[] { Dash });
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			// Every setup call, measurement and trigger in the script uses this single channel.
			var channel = ChannelEnum.Ch1;

			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Dc, TriggerMode.Auto);
			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 1*Math.Pow(10, -3), 0, 0.1, 0);
			await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.C4, progress);
			// Standby is set before the first readings, so the following mean and peak-to-peak are
			// taken with the signal expected to be absent.
			await SetStandbyMode(progress);

			var lVoltageDc = await Oscilloscope.Driver.GetMean(channel);
			// Passes only when the DC mean is below 0.25 V; for example, 0.31 V fails.
			ResultCollection.Add(lVoltageDc < 0.25 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[LOffResultKey] = new[]
			{
				GetStringValue(lVoltageDc, 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Уровень, КГ отключен: {0} В ({1})",
				GetStringValue(lVoltageDc, 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			var wf = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wf);

			// AC coupling removes the DC offset before peak-to-peak is read, so only the residual
			// swing is tested against 0.5 V.
			await Oscilloscope.Driver.SetCoupling(channel, CouplingEnum.Ac);
			var amplitude = await Oscilloscope.Driver.GetPkPk(channel);
			ResultCollection.Add(amplitude < 0.5 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[AOffResultKey] = new[]
			{
				GetStringValue(amplitude, 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Амплитуда, КГ отключен: {0} В ({1})",
				GetStringValue(amplitude, 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			var w1 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(w1, TestMarkerOff);

			// Sets normal edge triggering at 0.25 V, so the scope captures only when the signal
			// crosses that level. This captures the full self-test waveform that follows.
			await Oscilloscope.Driver.SetVerticalScale(channel, 0.2);
			await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
			await Oscilloscope.Driver.SetTriggerLevel(0.25);
			await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
			await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.NOISErej);
			await Oscilloscope.Driver.SetHorizontalScale(0.5);
			await Oscilloscope.Driver.SetHorizontalPosition(1 * 2);
			await Wait(1);
			await SetSelfTestMode(progress);
			await Wait(0.5);
			await Oscilloscope.Driver.GetPkPk(channel);

			var w = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(w, TestMarkerFull);

			// From here on, triggering is on a negative pulse of equal width. The width is set to
			// about half the period of each stage's centre frequency: 1/3000 s ≈ 333 µs, half ≈
			// 166 µs.
			await SetStandbyMode(progress);
			await Oscilloscope.Driver.SetTriggerType(TriggerType.PULse);
			await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.PULse);
			await Oscilloscope.Driver.SetTriggerPulseWhen(TriggerWhen.EQual);
			await Oscilloscope.Driver.SetTriggerPulsePolarity(TriggerPolarity.NEGAtive);
			await Oscilloscope.Driver.SetTriggerPulseWidth(166 * Math.Pow(10, -6));
			await Oscilloscope.Driver.SetHorizontalScale(0.25 * Math.Pow(10, -3));
			await Oscilloscope.Driver.SetHorizontalPosition(0.015);
			await Wait(1);
			// measOn is never read as null, because the loop below always runs at least once and
			// assigns it.
			IDictionary<MeasType, double> measOn = null;

			// Each attempt enters self-test, waits 0.5 s, reads peak-to-peak and frequency, then
			// returns to standby. The loop stops at the first attempt where both values lie inside
			// the window. If every attempt misses, the last reading is the one judged. Example:
			// 2800 Hz on attempt 0 retries, then 2990 Hz and 2.1 V on attempt 1 breaks.
			for (int attempt = 0; attempt < MaxAttemptCount; ++attempt)
			{
				await SetSelfTestMode(progress);
				await Wait(0.5);
				var wf1 = await Oscilloscope.Driver.GetMeasurment(channel, new MeasType[]
				{
					MeasType.PK2PK,
					MeasType.FREQUENCY
				});
				measOn = wf1;
				await SetStandbyMode(progress);

				if (measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 &&
					measOn[MeasType.FREQUENCY] >= 2850 && measOn[MeasType.FREQUENCY] <= 3150)
				{
					break;
				}
			}

			// Amplitude and frequency are judged separately, so one can pass while the other
			// fails. Both use the same ranges as the retry condition: 1 to 3.5 V and 2850 to 3150
			// Hz.
			ResultCollection.Add(measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A30ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Амплитуда 3000 Гц: {0} В (({1}))",
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			ResultCollection.Add(measOn[MeasType.FREQUENCY] >= 2850 && measOn[MeasType.FREQUENCY] <= 3150 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F30ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Частота 3000 Гц: {0} Гц ({1})",
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			var wf3 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wf3, TestMarker3000);

			// The pulse width is 384 µs, about half of 1/1300 s ≈ 769 µs. The horizontal scale
			// works out to 0.00128 / 2.56 = 0.5 ms.
			await Oscilloscope.Driver.SetTriggerPulseWidth(0.000384);
			await Oscilloscope.Driver.SetHorizontalScale(0.00128 / 2.56);
			await Oscilloscope.Driver.SetHorizontalPosition(0.015);
			await Wait(1);

			for (int attempt = 0; attempt < MaxAttemptCount; ++attempt)
			{
				await SetSelfTestMode(progress);
				await Wait(0.5);
				var wf1 = await Oscilloscope.Driver.GetMeasurment(channel, new MeasType[]
				{
					MeasType.PK2PK,
					MeasType.FREQUENCY
				});
				measOn = wf1;
				await SetStandbyMode(progress);

				// The retry window here is 1250 to 1350 Hz. That is narrower than the 1200 to 1400
				// Hz pass range applied afterwards, so a reading of 1380 Hz triggers another
				// attempt yet still passes if it is the last one.
				if (measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 &&
				   measOn[MeasType.FREQUENCY] >= 1250 && measOn[MeasType.FREQUENCY] <= 1350)
				{
					break;
				}
			}
			ResultCollection.Add(measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A13ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Амплитуда 1300 Гц: {0} В ({1})",
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			// This uses the wider frequency range, not the retry window above.
			ResultCollection.Add(measOn[MeasType.FREQUENCY] >= 1200 && measOn[MeasType.FREQUENCY] <= 1400 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F13ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Частота 1300 Гц: {0} Гц ({1})",
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			var wf2 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wf2, TestMarker1300);

			// The pulse width is 1.25 ms, half of 1/400 s = 2.5 ms. The horizontal scale is 0.4 /
			// 400 = 1 ms.
			await Oscilloscope.Driver.SetTriggerPulseWidth(0.00125);
			await Oscilloscope.Driver.SetHorizontalScale(0.4 / 400);
			await Oscilloscope.Driver.SetHorizontalPosition(0.1);
			await Wait(1);

			for (int attempt = 0; attempt < MaxAttemptCount; ++attempt)
			{
				await SetSelfTestMode(progress);
				await Wait(0.5);
				var wf1 = await Oscilloscope.Driver.GetMeasurment(channel, new MeasType[]
				{
					MeasType.PK2PK,
					MeasType.FREQUENCY
				});
				measOn = wf1;
				await SetStandbyMode(progress);

				// The retry window is 375 to 425 Hz, while the recorded verdict below accepts 350
				// to 450 Hz.
				if (measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 &&
					measOn[MeasType.FREQUENCY] >= 375 && measOn[MeasType.FREQUENCY] <= 425)
				{
					break;
				}
			}

			ResultCollection.Add(measOn[MeasType.PK2PK] <= 3.5 && measOn[MeasType.PK2PK] >= 1 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A04ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Амплитуда 400 Гц: {0} В ({1})",
				GetStringValue(measOn[MeasType.PK2PK], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			// For example, 440 Hz keeps retrying but passes if it is the final reading.
			ResultCollection.Add(measOn[MeasType.FREQUENCY] >= 350 && measOn[MeasType.FREQUENCY] <= 450 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F04ResultKey] = new[]
			{
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())
			};
			progress(string.Format("'НЧ Маркерный'. Частота 400 Гц: {0} Гц ({1})",
				GetStringValue(measOn[MeasType.FREQUENCY], 2),
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())));

			var wf5 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wf5, TestMarker400);

			// The overall verdict is the lowest entry in ResultCollection. It is stored as display
			// text under ResultKey and also returned as the script's result.
			ScriptResultsKeyValue[ResultKey] = new[]
			{
				ScriptResultHalper.GetDisplayName(GetMinResult())
            };

			return GetMinResult();
		}
	}
}

/*
 * Checks the analog phone output of a device under test with an oscilloscope on channel 1. With
 * the test signal off, it checks the DC level and AC peak-to-peak. It then switches the device
 * into self-test and measures three tone bursts near 3000, 1300 and 400 Hz, using pulse-width
 * triggering. For each tone it retries across a table of trigger levels until amplitude and
 * frequency fall in range. Every measured value is written into the result map as a [value,
 * verdict] pair, and captured waveforms are published under their waveform keys. The overall
 * verdict is then stored and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
	public class CheckingLFMarkerTelephoneControl : AnalogControlScriptBase
	{
		#region ScriptResult Key Settings

		/// <summary>
		/// Each of these keys maps to a two-slot array of measured value and verdict text, except
		/// ResultKey, which holds only the overall verdict.
		/// </summary>
		private const string ResultKey = "TLFMt_r";
		private const string AOffResultKey = "TLFMt_aoff";
		private const string LOffResultKey = "TLFMt_loff";
		private const string A30ResultKey = "TLFMt_a3.0";
		private const string F30ResultKey = "TLFMt_f3.0";
		private const string A13ResultKey = "TLFMt_a1.3";
		private const string F13ResultKey = "TLFMt_f1.3";
		private const string A04ResultKey = "TLFMt_a0.4";
		private const string F04ResultKey = "TLFMt_f0.4";

		#endregion

		#region Color Waveform Keys Settings

		/// <summary>
		/// These keys serve both as one-slot entries in the result map and as tags passed to
		/// PublishWaveData for the captured waveforms.
		/// </summary>
		private const string TestTelMarkerOff = "Test_Tel_Marker_OFF";
		private const string TestTelMarkerFull = "Test_Tel_Marker_Full";
		private const string TestTelMarker400 = "Test_Tel_Marker_400";
		private const string TestTelMarker1300 = "Test_Tel_Marker_1300";
		private const string TestTelMarker3000 = "Test_Tel_Marker_3000";

		#endregion

		private const double MaxAttemptCount = 3;

		/// <summary>
		/// Sets the display name, description and an estimated run time of 1 minute 56 seconds; the
		/// two trailing flags are passed straight to the base constructor.
		/// </summary>
		public CheckingLFMarkerTelephoneControl(ElbeBex.Mds.Drivers.IAscdComplexService service, iDeviceLibrary lib,
			int sequenceNumber, IEnumerable<IScript> myDependencies) : base(service, lib, sequenceNumber, myDependencies, false, true)
		{
			Name = "Режим 'Контроль'. VOR. Аналоговый выход 'Телефон РПМ'";
			Description = "Проверка наличия сигнала 'Телефон РПМ' в режиме 'Контроль'";
			EstimatedTime = new TimeSpan(0, 1, 56);
		}

		/// <summary>
		/// Intentionally empty: this script writes no output parameters back.
		/// </summary>
		public override void WriteChanges(OutputParameters value)
		{}

		/// <summary>
		/// Seeds every key with Dash placeholders so a report has an entry for each measurement
		/// even if ScriptBody stops early; ScriptBody later overwrites these slots by index.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			ScriptResultsKeyValue.Add(AOffResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(LOffResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(A30ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F30ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(A13ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F13ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(A04ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(F04ResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(TestTelMarkerOff, new[] { Dash });
			ScriptResultsKeyValue.Add(TestTelMarkerFull, new[] { Dash });
			ScriptResultsKeyValue.Add(TestTelMarker400, new[] { Dash });
			ScriptResultsKeyValue.Add(TestTelMarker1300, new[] { Dash });
			ScriptResultsKeyValue.Add(TestTelMarker3000, new[] { Dash });
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			// All scope settings and measurements below use this one channel.
			const ChannelEnum channel = ChannelEnum.Ch1;

			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Dc, TriggerMode.Auto, 0);
			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.01, 0, 1, 0);
			// Routes the scope input, then puts the device in standby so the first two readings
			// are taken with the test signal off.
			await Ascd.Driver.SetOscilloscopeVor(EVorCommutationEnum.Dme, progress);
			await SetStandbyMode(progress);

			var lOff = await Oscilloscope.Driver.GetMean(channel);
			// The DC mean must lie strictly inside ±0.1 V; exactly 0.1 or -0.1 fails.
			ResultCollection.Add((lOff < 0.1) && (lOff > -0.1) ? ScriptResult.Passed : ScriptResult.Failed);
			// ResultCollection.Last() is the verdict added just above, so the value and its
			// verdict stay paired.
			ScriptResultsKeyValue[LOffResultKey] = new[] { GetStringValue(lOff, 2), ResultCollection.Last().GetDisplayName()};
			progress(string.Format("'Телефон РПМ'. Уровень, КГ отключен: {0} В ({1})", GetStringValue(lOff, 2), ResultCollection.Last().GetDisplayName()));
			var dataArgsLoff = await Oscilloscope.Driver.GetWaveFormData();
			// This waveform is published with a null key, so it is not tied to any waveform entry
			// in the result map.
			PublishWaveData(dataArgsLoff, null);

			// AC coupling removes the DC level, so peak-to-peak reflects only the residual swing;
			// below 4.5 V passes.
			await Oscilloscope.Driver.SetCoupling(channel, CouplingEnum.Ac);
			var aOff = await Oscilloscope.Driver.GetPkPk(channel);
			ResultCollection.Add(aOff < 4.5 ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[AOffResultKey] = new[] { GetStringValue(aOff, 2), ResultCollection.Last().GetDisplayName()};
			progress(string.Format("'Телефон РПМ'. Амплитуда, КГ отключен: {0} В ({1})", GetStringValue(aOff, 2), ResultCollection.Last().GetDisplayName()));
			var dataArgsAoff = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(dataArgsAoff, TestTelMarkerOff);

			// Sets up a 2 V/div, edge-triggered capture at 2.5 V with a 0.5 s/div timebase, sized
			// to hold the whole self-test burst.
			await Oscilloscope.Driver.SetVerticalScale(channel, 2);
			await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
			await Oscilloscope.Driver.SetTriggerLevel(2.5);
			await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
			await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.NOISErej);
			await Oscilloscope.Driver.SetHorizontalScale(0.5);
			await Oscilloscope.Driver.SetHorizontalPosition(2);
			await Wait(1, progress);

			await SetSelfTestMode(progress);
			await Wait(0.5);
			// This peak-to-peak reading is discarded; only the waveform captured after it is
			// published.
			await Oscilloscope.Driver.GetPkPk(channel);
			var dataArgsFull = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(dataArgsFull, TestTelMarkerFull);
			// Returns the device to standby so the signal is off while the trigger is
			// reconfigured.
			await SetStandbyMode(progress);

			await Oscilloscope.Driver.SetTriggerEdgeCoupling(TriggerCoupling.LFRej);
			// Switches to a negative-pulse trigger of 0.000166 s width with a 0.25 ms/div
			// timebase, set up for the 3000 Hz tone.
			await Oscilloscope.Driver.SetTriggerType(TriggerType.PULse);
			await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.PULse);
			await Oscilloscope.Driver.SetTriggerPulseWhen(TriggerWhen.EQual);
			await Oscilloscope.Driver.SetTriggerPulsePolarity(TriggerPolarity.NEGAtive);
			await Oscilloscope.Driver.SetTriggerLevel(0.16);
			await Oscilloscope.Driver.SetTriggerPulseWidth(0.000166);
			await Oscilloscope.Driver.SetHorizontalScale(0.00025);
			await Oscilloscope.Driver.SetHorizontalPosition(0.01);
			await Wait(1);
	
			// Thirteen trigger levels spread outward from 0 in 0.05 V steps, alternating sign, up
			// to ±0.3 V.
			double[] triggerLevels = { 0, 0.05, -0.05, 0.1, -0.1, 0.15, -0.15, 0.2, -0.2, 0.25, -0.25, 0.3, - 0.3 };
			var attempt = 0;
			IDictionary<MeasType, double> measOn = null;
			// Each pass sets a level, enables self-test, waits 0.5 s, reads PK2PK and FREQUENCY,
			// then returns to standby. Because the array is non-empty, measOn is never null after
			// the loop.
			foreach (var iTrigLev in triggerLevels)
			{
				await Oscilloscope.Driver.SetTriggerLevel(iTrigLev);
				await SetSelfTestMode(progress);
				await Wait(0.5);

				measOn = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY });
				await SetStandbyMode(progress);

				// Stops early only when both readings fit. For example, 10 V at 2900 Hz stops the
				// loop; 10 V at 2800 Hz tries the next level. If no level fits, measOn keeps the
				// reading taken at -0.3 V.
				if (measOn[MeasType.PK2PK] <= 17 && measOn[MeasType.PK2PK] >= 6 && measOn[MeasType.FREQUENCY] >= (3000 - 150) &&
				    measOn[MeasType.FREQUENCY] <= (3000 + 150))
					break;
				++attempt;
			}
			
			// Amplitude and frequency get separate verdicts, both taken from whichever reading
			// ended the loop.
			ResultCollection.Add(((measOn[MeasType.PK2PK] <= 17) && (measOn[MeasType.PK2PK] >= 6)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A30ResultKey] = new[] { GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Амплитуда 3000 Гц: {0} В ({1})", GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName()));

			ResultCollection.Add((measOn[MeasType.FREQUENCY] >= (3000 - 150)) && (measOn[MeasType.FREQUENCY] <= (3000 + 150)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F30ResultKey] = new[] { GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Частота 3000 Гц: {0} Гц ({1})", GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName()));

			var dataArgsAode3 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(dataArgsAode3, TestTelMarker3000);

			// Reconfigures for the 1300 Hz tone with a 0.000384 s pulse width and 0.5 ms/div.
			await Oscilloscope.Driver.SetTriggerPulseWidth(0.000384);
			await Oscilloscope.Driver.SetHorizontalScale(0.0005);
			await Oscilloscope.Driver.SetHorizontalPosition(0.01);
			await Wait(1);

			attempt = 0;
			foreach (var iTrigLev in triggerLevels)
			{
				await Oscilloscope.Driver.SetTriggerLevel(iTrigLev);
			
				await SetSelfTestMode(progress);
				await Wait(0.5);

				measOn = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY });
				await SetStandbyMode(progress);

				// The loop accepts 1250–1350 Hz together with 6–17 V.
				if (measOn[MeasType.PK2PK] <= 17 && measOn[MeasType.PK2PK] >= 6 && measOn[MeasType.FREQUENCY] >= (1300 - 50) &&
				    measOn[MeasType.FREQUENCY] <= (1300 + 50))
					break;
				++attempt;
			}

			ResultCollection.Add(((measOn[MeasType.PK2PK] <= 17) && (measOn[MeasType.PK2PK] >= 6)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A13ResultKey] = new[] { GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Амплитуда 1300 Гц: {0} В ({1})", GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName()));

			// This verdict window is 1200–1400 Hz, wider than the loop's. A final reading of 1380
			// Hz, taken after every level failed, still passes here.
			ResultCollection.Add((measOn[MeasType.FREQUENCY] >= (1300 - 100)) && (measOn[MeasType.FREQUENCY] <= (1300 + 100)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F13ResultKey] = new[] { GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Частота 1300 Гц: {0} Гц ({1})", GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName()));
			
			var dataArgsAode = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(dataArgsAode, TestTelMarker1300);

			// Reconfigures for the 400 Hz tone with a 0.00125 s pulse width, 2.5 ms/div and a 0.02
			// s horizontal position.
			await Oscilloscope.Driver.SetTriggerPulseWidth(0.00125);
			await Oscilloscope.Driver.SetHorizontalScale(0.0025);
			await Oscilloscope.Driver.SetHorizontalPosition(0.02);
			await Wait(1);

			attempt = 0;
			foreach (var iTrigLev in triggerLevels)
			{
				await Oscilloscope.Driver.SetTriggerLevel(iTrigLev);

				await SetSelfTestMode(progress);
				await Wait(0.5);

				measOn = await Oscilloscope.Driver.GetMeasurment(channel, new[] { MeasType.PK2PK, MeasType.FREQUENCY });
				await SetStandbyMode(progress);

				// The loop accepts 375–425 Hz together with 6–17 V.
				if (measOn[MeasType.PK2PK] <= 17 && measOn[MeasType.PK2PK] >= 6 && measOn[MeasType.FREQUENCY] >= (400 - 25) &&
				    measOn[MeasType.FREQUENCY] <= (400 + 25))
					break;
				++attempt;
			}

			ResultCollection.Add(((measOn[MeasType.PK2PK] <= 17) && (measOn[MeasType.PK2PK] >= 6)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[A04ResultKey] = new[] { GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Амплитуда 400 Гц: {0} В ({1})", GetStringValue(measOn[MeasType.PK2PK], 2), ResultCollection.Last().GetDisplayName()));

			// This verdict window is 350–450 Hz, so for example 440 Hz passes here even though it
			// could not stop the loop.
			ResultCollection.Add((measOn[MeasType.FREQUENCY] >= (400 - 50)) && (measOn[MeasType.FREQUENCY] <= (400 + 50)) ? ScriptResult.Passed : ScriptResult.Failed);
			ScriptResultsKeyValue[F04ResultKey] = new[] { GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName() };
			progress(string.Format("'Телефон РПМ'. Частота 400 Гц: {0} Гц ({1})", GetStringValue(measOn[MeasType.FREQUENCY], 2), ResultCollection.Last().GetDisplayName()));
			
			var dataArgsAode7 = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(dataArgsAode7, TestTelMarker400);
			
			// GetMinResult combines the accumulated verdicts: its display name is stored under
			// ResultKey, and the same value is returned as the script result.
			ScriptResultsKeyValue[ResultKey] = new[] {GetMinResult().GetDisplayName()};
			return GetMinResult();
		}
	}
}

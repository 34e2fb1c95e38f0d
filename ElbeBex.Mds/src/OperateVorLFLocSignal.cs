/*
 * Runs a two-phase oscilloscope check on channel 1: first with the generator on local commutation,
 * where the signal should be small, then with the generator on lines at a set frequency and power
 * with RF on, where a signal must fall inside given bands. In each phase it reads a peak-to-peak
 * value from the oscilloscope, fetches the waveform, smooths it with MathHelper.Averaging and
 * takes the samples' max minus min as a second amplitude. The second phase also takes a frequency
 * from the smoothed waveform. Each check appends a verdict to ResultCollection and stores a
 * value/verdict pair under keys that MakeDefautlScriptResult first fills with dashes. The overall
 * verdict is GetMinResult, and the device is put back into standby at the end.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Drivers;

namespace ElbeBex.Mds
{
	public class OperateVorLFLocSignal : ScriptBase
	{
		/// <summary>
		/// ResultKey holds one overall verdict; each of the five keys below it holds a two-element
		/// array of formatted value and verdict.
		/// </summary>
		const string ResultKey = "LFLw_r";
		const string LFLNResultKey = "LFLw_n";
		const string LFLNMResultKey = "LFLw_nm";
		const string LFLSResultKey = "LFLw_s";
		const string LFLSMResultKey = "LFLw_sm";
		const string LFLFMResultKey = "LFLw_fm";

		/// <summary>
		/// These names serve both as one-element result entries and as the labels passed to
		/// PublishWaveData for the raw and averaged traces of each phase.
		/// </summary>
		const string OperateLocOff = "Operate_Loc_OFF";
		const string OperateLocOffAvg = "Operate_Loc_OFF_AVG";
		const string OperateLocOn = "Operate_Loc_ON";
		const string OperateLocOnAvg = "Operate_Loc_ON_AVG";

		public OperateVorLFLocSignal(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
			IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, true)
		{
			Name = "Режим 'Работа'. VOR. Аналоговый выход 'НЧ Курсовой'";
			Description = "Проверка наличия сигнала 'НЧ Курсовой' в режиме 'Работа'";
			EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(30));
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

		/// <summary>
		/// Every key gets dashes up front, so a run that stops early still reports something under
		/// each key. The array lengths match what ScriptBody assigns later.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			ScriptResultsKeyValue.Add(LFLNResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(LFLNMResultKey, new[] { Dash, Dash});
			ScriptResultsKeyValue.Add(LFLSResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(LFLSMResultKey, new[] { Dash, Dash });
			ScriptResultsKeyValue.Add(LFLFMResultKey, new[] { Dash, Dash });

			ScriptResultsKeyValue.Add(OperateLocOff, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateLocOffAvg, new[] { Dash });
			ScriptResultsKeyValue.Add(OperateLocOn, new[] { Dash});
			ScriptResultsKeyValue.Add(OperateLocOnAvg, new[] { Dash });
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			var channel = ChannelEnum.Ch1;
			// Both values are read with .Value further down, so if either is missing the run ends
			// with Error before any instrument is set up.
			if ((Param.SourceID == null) || (Param.AscdOutputSelection == null))
			{
				ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
				progress(@"Нет рабочих выходом АСКД или нарушено назначение комплектов");
				return ScriptResult.Error;
			}

            //Подготовка 
			if (!await SetStandbyMode(progress, CurrDevTypeEnum.Cuba))
			{
				// If standby cannot be set, only the overall key is overwritten and the run stops
				// before any setup.
				ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(ScriptResult.Error) };
				return ScriptResult.Error;
			}

			//Запускаем цикл 034 слова
			var value = new ArincWord034(Lib) { Frequence = 108.0 };

			value.SourceId = Param.SourceID.Value;
			var arinc034 = value;
			// Cyclic sending of the 034 word, with Frequence 108.0 and the configured source id,
			// starts before the generator and oscilloscope are configured.
			await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, arinc034,
				Param.AscdOutputSelection.Value, progress);

			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Vor,
				progress, PublishGeneratorData);

			// Local commutation is used for the first phase; the second phase switches to Lines.
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, 
			EGeneratorCommutationEnum.Local, progress);

			// Channel 1 uses AC coupling and auto trigger; both phases read this same channel.
			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel,
				CouplingEnum.Ac, TriggerMode.Auto, 0.0);

			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel,
				0.01, 0.0, 0.2, 0.0);

			await SkipCtrlSignal(channel, progress);

			await MdsHelper.SetOscilloscopeVor(Ascd.Driver, EVorCommutationEnum.Off, progress);

			await Wait(1, null);

			// НЧ Курсовой. Без модуляции
			var pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
			// pkpk is the oscilloscope's own reading. pkpkAver below is computed from the fetched
			// samples, so the two can differ.
			var wave = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(wave, OperateLocOff);

			await Wait(3, null);

			// The return value is not used. pkpkAver is the span of WaveFormData after the call:
			// for example, samples from -0.3 to 0.2 give 0.5, which still counts as no signal
			// further down.
			MathHelper.Averaging(wave.WaveFormData, 5, 10);
			var pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();

			// If the smoothed span is above 0.5, both readings are taken once more after a wait,
			// and those replace the first values. There is no further retry.
			if (pkpkAver > 0.5)
			{
				await Wait(3, progress);
				pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
				wave = await Oscilloscope.Driver.GetWaveFormData();

				MathHelper.Averaging(wave.WaveFormData, 5, 10);
				pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
			}

			// This trace is published after the possible retake, so it matches the pkpkAver used
			// for the verdict. The raw trace published earlier comes from the first read.
			PublishWaveData(wave, OperateLocOffAvg);

			await Wait(3, null);

			// A raw peak-to-peak below 1.7 passes. Otherwise the result is Error, not Failed: 1.69
			// passes, 1.70 does not.
			ResultCollection.Add(pkpk < 1.7 ? ScriptResult.Passed : ScriptResult.Error);
			progress($@"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString(@"F2", CultureInfo.InvariantCulture)} В ({
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

			// ResultCollection.Last() is the verdict just added, so each stored pair holds a value
			// and its own verdict.
			ScriptResultsKeyValue[LFLNResultKey] = new[] { Math.Round(pkpk, 2)
				.ToString(@"F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			// A smoothed span of at most 0.5 means no signal was detected and passes; above 0.5
			// gives Failed.
			if (pkpkAver <= 0.5)
			{
				progress($@"'НЧ Курсовой': сигнал не обнаружен");
				ResultCollection.Add(ScriptResult.Passed);
			}
			else
			{
				progress($@"'НЧ Курсовой': обнаружен сигнал. ");
				ResultCollection.Add(ScriptResult.Failed);
			}

			progress($@"'НЧ Курсовой': амплитуда (усреднение) {Math.Round(pkpkAver, 2).ToString(@"F2", CultureInfo.InvariantCulture)} В ({
				ScriptResultHalper.GetDisplayName(ResultCollection.Last())})");

            ScriptResultsKeyValue[LFLNMResultKey] = new[] { Math.Round(pkpkAver, 2)
				.ToString(@"F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

            //Включаем линии
            await Gspn1AscdHelper.SetFrequency(Generator.Driver, 108.0, progress, PublishGeneratorData);
			// Frequency and power are set before commutation moves to Lines and RF is switched on.
			// Measuring starts 5 seconds after RF on.
			await Gspn1AscdHelper.SetVorPower(Generator.Driver, 1000.0, progress, PublishGeneratorData);
			await SkipCtrlSignal(channel, progress);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Lines, progress);
			await Wait(1, progress);
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
			await Wait(5, progress);

            //НЧ Курсовой. С модуляцией
            pkpk = await Oscilloscope.Driver.GetPkPk(channel, true);
			wave = await Oscilloscope.Driver.GetWaveFormData();

			PublishWaveData(wave, OperateLocOn);

			await Wait(3, null);

			// Here the second argument is 7, where the first phase uses 5. The averaged trace is
			// published right after the call.
			MathHelper.Averaging(wave.WaveFormData, 7, 10);

			PublishWaveData(wave, OperateLocOnAvg);
			pkpkAver = wave.WaveFormData.Max() - wave.WaveFormData.Min();
			// The frequency is taken from the waveform after averaging, not from the raw trace.
			var fm = MathHelper.GetFrequence(wave);

			// The smoothed span must lie between 0.4 and 0.8 inclusive. For example, 0.39 or 0.81
			// gives Failed.
			if (pkpkAver >= 0.4 && pkpkAver <= 0.8)
			{
				ResultCollection.Add(ScriptResult.Passed);
				progress($@"'НЧ Курсовой': обнаружен сигнал.");
			}
			else
			{
				ResultCollection.Add(ScriptResult.Failed);
				progress($@"'НЧ Курсовой': низкая амплитуда сигнала или сигнал отсутствует.");
			}

			ScriptResultsKeyValue[LFLSMResultKey] = new[] { Math.Round(pkpkAver, 2)
				.ToString(@"F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			progress($@"'НЧ Курсовой': амплитуда {Math.Round(pkpk, 2).ToString(@"F2", CultureInfo.InvariantCulture)} В");
			progress($@"'НЧ Курсовой': амплитуда модулирующего сигнала {Math.Round(pkpkAver, 2).ToString(@"F2", CultureInfo.InvariantCulture)} В");
            progress($@"'НЧ Курсовой': частота модулирующего сигнала: {Math.Round(fm, 2).ToString(@"F2", CultureInfo.InvariantCulture)} Гц");

			// The raw peak-to-peak must lie between 0.7 and 1.6 inclusive; anything outside gives
			// Error.
			ResultCollection.Add((pkpk >= 0.7 && pkpk <= 1.6) ? ScriptResult.Passed : ScriptResult.Error);
			ScriptResultsKeyValue[LFLSResultKey] = new[] { Math.Round(pkpk, 2)
				.ToString(@"F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			// The frequency must lie between 28.5 and 31.5 inclusive: 30.0 passes, 32.0 gives
			// Error.
			ResultCollection.Add((fm <= 31.5) && (fm >= 28.5) ? ScriptResult.Passed : ScriptResult.Error);
			ScriptResultsKeyValue[LFLFMResultKey] = new[] { Math.Round(fm, 2)
				.ToString(@"F2", CultureInfo.InvariantCulture), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };

			// Завершение теста
			await Generator.Driver.SetPowerInuV(0.5);
			// Power is lowered before RF is turned off, and commutation goes back to Local before
			// the verdict is written.
			await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
			await Wait(1, progress);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Local, progress);

			// The combined GetMinResult goes to the overall key and is returned. The result of the
			// final SetStandbyMode call is not checked.
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult()) };

			await SetStandbyMode(progress, CurrDevTypeEnum.Cuba);
			return GetMinResult();
		}
	}




}

/*
 * Runs an ILS "operate" mode check of the analog 'Телефон' output using the signal generator, the
 * ASCD switching driver and a Tektronix oscilloscope on channel 1. It first measures the output
 * with the generator's ID setting off, then turns that setting on and measures amplitude and
 * frequency. Each measurement adds one verdict to ResultCollection and writes a value/verdict pair
 * into ScriptResultsKeyValue. The two captured waveforms are published under their own keys. The
 * overall verdict from GetMinResult is stored under ResultKey and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Mds.Drivers;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using Net.Services.Mds;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
	public class OperateIlsTelephone : ScriptBase
	{
		public OperateIlsTelephone(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, true)
		{
			Name = "Режим 'Работа'. ILS. Аналоговый выход 'Телефон'";
			Description = "Проверка наличия сигнала 'Телефон' в режиме 'Работа'";
			EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(41));
		}

		public override void WriteChanges(OutputParameters value)
		{
		}



		/// <summary>
		/// Seeds every report key with Dash placeholders so a run that stops early still reports
		/// each key; measured keys hold a value/verdict pair, the others a single entry.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
			ScriptResultsKeyValue.Add(TLFOffResultKey, new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(TLFAmpResultKey, new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(TLFFreqResultKey, new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(OperateTelOff, new[] {Dash});
			ScriptResultsKeyValue.Add(OperateTelOn, new[] {Dash});
		}


		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			var channel = ChannelEnum.Ch1;
			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Loc, progress, PublishGeneratorData);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);
			// Channel 1 uses AC coupling and auto trigger so the first, near-silent reading still
			// gets a trace without a trigger edge.
			await TektronixDriverHelper.SetCommonParameters(Oscilloscope.Driver, channel, CouplingEnum.Ac, TriggerMode.Auto, 0);
			await TektronixDriverHelper.SetPositionParameters(Oscilloscope.Driver, channel, 0.5e-3, 0, 0.1, 0);
			await MdsHelper.SetOscilloscopeIls(Ascd.Driver, EIlsCommutationEnum.Bit55, progress);
			await SetStandbyMode(progress, CurrDevTypeEnum.Ils);
			await Gspn1AscdHelper.SetFrequency(Generator.Driver, new ArincWord033(Lib).Frequence, progress, PublishGeneratorData);
			await Gspn1AscdHelper.SetLocPower(Generator.Driver, 1000, progress, PublishGeneratorData);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Loc, progress);
			await Wait(0.5);
			// RF goes on only after the frequency, power and Loc routing are set; the 3 s wait
			// lets the output settle before the peak-to-peak reading.
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
			await Wait(3);
			var res = await Oscilloscope.Driver.GetPkPk(channel, true);
			progress(String.Format("Телефон. Генерация кода СО отключена. Амплитуда, В: {0}", GetStringValue(res)));
			// With the ID setting off the output must stay below 3 (e.g. 0.8 passes, 3.0 fails);
			// this is the first of three verdicts added in order.
			ResultCollection.Add(res < 3 ? ScriptResult.Passed : ScriptResult.Error);
			// Reads ResultCollection.Last(), so it must follow the Add just above it.
			ScriptResultsKeyValue[TLFOffResultKey] = new[] { GetStringValue(res), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			var waveFormDataArgs = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(waveFormDataArgs, OperateTelOff);
			// Before the second measurement the scale is raised to 5 and the trigger moves to
			// normal edge mode at level 2, matching the larger signal expected with ID on.
			await Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);
			await Oscilloscope.Driver.SetHorizontalPosition(0);
			await Oscilloscope.Driver.SetTriggerMode(TriggerMode.Normal);
			await Oscilloscope.Driver.SetTriggerSource(channel, TriggerType.EDGE);
			await Oscilloscope.Driver.SetTriggerType(TriggerType.EDGE);
			await Oscilloscope.Driver.SetTriggerLevel(2);
			// Frequency and power are sent again before the ID setting is changed.
			await Gspn1AscdHelper.SetFrequency(Generator.Driver, new ArincWord033(Lib).Frequence, progress, PublishGeneratorData);
			await Gspn1AscdHelper.SetLocPower(Generator.Driver, 1000, progress, PublishGeneratorData);
            // Read-modify-write: the current ID settings are fetched and only the ID flag is
            // changed before writing them back.
            var workId = await Generator.Driver.GetId();
            workId.ID = ETurnOnOffEnum.On;
            await Generator.Driver.SetId(workId);
            progress("Вкючена генерация кода СО");
			await Wait(3, progress);
			var measres = await Oscilloscope.Driver.GetMeasurment(channel,
				new[] {MeasType.PK2PK, MeasType.FREQUENCY}, true);
			progress(String.Format("Телефон. Амплитуда: {0}", GetStringValue(measres[MeasType.PK2PK])));
			progress(String.Format("Телефон. Частота: {0}", GetStringValue(measres[MeasType.FREQUENCY])));
			// Amplitude passes only within 10 to 25 inclusive; e.g. 12 passes, 26 fails.
			ResultCollection.Add(measres[MeasType.PK2PK] <= 25 && measres[MeasType.PK2PK] >= 10 ? ScriptResult.Passed : ScriptResult.Error);
			ScriptResultsKeyValue[TLFAmpResultKey] = new[] { GetStringValue(measres[MeasType.PK2PK]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			// Frequency passes only within 1000 to 1040 inclusive; e.g. 1045 gives Error.
			ResultCollection.Add(measres[MeasType.FREQUENCY] <= 1040 && measres[MeasType.FREQUENCY] >= 1000 ? ScriptResult.Passed : ScriptResult.Error);
			ScriptResultsKeyValue[TLFFreqResultKey] = new[] { GetStringValue(measres[MeasType.FREQUENCY]), ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
			var waveFormDataArgsOn = await Oscilloscope.Driver.GetWaveFormData();
			PublishWaveData(waveFormDataArgsOn, OperateTelOn);
			// Reuses the object read earlier to switch the ID flag back off before the generator
			// is turned off.
			workId.ID = ETurnOnOffEnum.Off;
		    await Generator.Driver.SetId(workId);
			await GeneratorOff(progress);
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(GetMinResult())};
			return GetMinResult();
		}

		/// <summary>
		/// Report keys; the last two label the published waveforms rather than verdict pairs.
		/// </summary>
		private const string ResultKey = "TLFw_r";
		private const string TLFOffResultKey = "TLFw_off";
		private const string TLFAmpResultKey = "TLFw_on";
		private const string TLFFreqResultKey = "TLFw_frq";
		private const string OperateTelOff = "Operate_Tel_OFF";
		private const string OperateTelOn = "Operate_Tel_ON";
	}
}

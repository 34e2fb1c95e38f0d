/*
 * Checks that, in Loc "operate" mode, the ready attribute read over ARINC-429 appears only when an
 * RF signal is present, for two channels and two levels. Missing output-channel parameters end the
 * script with Error before any hardware is touched. Each of the four frequency/level pairs sends
 * an ARINC word carrying the frequency, then reads the RRU state with RF off, expecting Standby,
 * and with RF on, expecting Triggered. KeysLocHelper maps each pair to its report key.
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
	public class OperateLocReadyAttr : ScriptBase
	{
		public OperateLocReadyAttr(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, false)
		{
			Name = "Режим 'Работа'. Loc. Формирование признака готовности";
			Description = "Проверка готовности БРП к работе. Каналы: 108.10 МГц и 111.95 МГц. Уровни: 10 мкВ и 1000 мкВ";
			EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(55));
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

		private const string ResultKey = "readyLoc_r";

		/// <summary>
		/// Each frequency/level key starts as a pair of Dash placeholders and is later overwritten
		/// with a single verdict.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
			ScriptResultsKeyValue.Add((ResLocKey.L1_01mV).GetStringValue(), new[] { Dash, Dash});
			ScriptResultsKeyValue.Add((ResLocKey.L1_20mV).GetStringValue(), new[] { Dash, Dash });
			ScriptResultsKeyValue.Add((ResLocKey.L2_01mV).GetStringValue(), new[] { Dash, Dash});
			ScriptResultsKeyValue.Add((ResLocKey.L2_20mV).GetStringValue(), new[] { Dash, Dash});
		}


		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			var freqs = new[] {108.1, 111.95};
			var lvls = new[] {10.0, 1000.0};
			// All three parameters are needed: the RRU channel for reading state, and the source
			// ID and output selection for the cyclic ARINC word.
			if (!(Param.RruOutputChannel.HasValue && Param.SourceID.HasValue && Param.AscdOutputSelection.HasValue))
			{
				progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
				return ScriptResult.Error;
			}
			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Loc, progress, PublishGeneratorData);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);
			await SetStandbyMode(progress, CurrDevTypeEnum.Loc);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Loc, progress);
			await Wait(0.5);

			// Outer loop over frequency, inner over level: 108.1/10, 108.1/1000, 111.95/10,
			// 111.95/1000.
			foreach (var freq in freqs)
			{
				foreach (var lvl in lvls)
				{
					// The cyclic word tells the unit which frequency to tune to; the 2 s wait
					// follows the start of sending.
					var writeWord = new ArincWord033(Lib) {SourceId = Param.SourceID.Value, Frequence = freq};
					await
						Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, writeWord, Param.AscdOutputSelection.Value,
							progress);
					await Wait(2, progress);
					await Gspn1AscdHelper.SetFrequency(Generator.Driver, freq, progress, PublishGeneratorData);
					await Gspn1AscdHelper.SetLocPower(Generator.Driver, lvl, progress, PublishGeneratorData);
					// Before RF is turned on the state must be Standby; any other state means the
					// attribute is already present and this pair fails.
					var start = await CheckRruState(Param.RruOutputChannel.Value, 3,
						null, CurrDevTypeEnum.Loc);
					if (start != RruState.Standby)
					{
						ResultCollection.Add(ScriptResult.Error);
						ScriptResultsKeyValue[(KeysLocHelper.GetKey(freq, lvl).GetStringValue())] = new[] {ScriptResultHalper.GetDisplayName(ScriptResult.Error)};
						progress("Признак готовности вычислительных данных: присутствует. Ошибка выполнения теста.");
						// Skips the RF step for this pair only; the remaining pairs still run.
						continue;					
					}
					else
					{
						progress("Признак готовности вычислительных данных: отсутствует.");
						await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
						await Wait(3, progress);
						var sigres = await CheckRruState(Param.RruOutputChannel.Value, 3,
						null, CurrDevTypeEnum.Loc);
						// With RF on, only Triggered counts as a pass.
						ResultCollection.Add(sigres != RruState.Triggered ? ScriptResult.Error : ScriptResult.Passed);						
						ScriptResultsKeyValue[(KeysLocHelper.GetKey(freq, lvl).GetStringValue())] = new[] { ScriptResultHalper.GetDisplayName(ResultCollection.Last()) };
						progress(String.Format("Признак готовности вычислительных данных: {0}.",
							sigres != RruState.Triggered ? "отсутствует" : "присутствует"));
						// RF is turned off so the next pair's Standby check starts without a
						// signal.
						await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
						await Wait(0.5);
					}
				}
			}

			// Routing returns to Standby once all pairs are done; an early error return skips this
			// step.
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Standby, progress);
			var result = GetMinResult();
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result)};
		    return result;
		}
	}

	internal static class KeysLocHelper
	{
		/// <summary>
		/// Picks the channel digit by closeness to 108.1 and the level suffix by closeness to 10;
		/// anything else maps to "2"/"20". E.g. (111.95, 1000) gives "L2_20mV". The enum names are
		/// matched ignoring case, and the enum's default value is used when none match.
		/// </summary>
		public static ResLocKey GetKey(double freq, double lvl)
		{
			var keyStr = String.Format("L{0}_{1}mV", Math.Abs(freq - 108.1) < 0.001 ? "1" : "2", Math.Abs(lvl - 10) < 0.001 ? "01" : "20");
			return Enum.GetValues(typeof (ResLocKey)).Cast<ResLocKey>().FirstOrDefault(a => a.ToString("G").Equals(keyStr, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Maps each key to the text used in the report; values not listed fall back to the enum
		/// name.
		/// </summary>
		public static string GetStringValue(this ResLocKey key)
		{
			switch (key)
			{
				case ResLocKey.L1_01mV:
					return "LL1_0.1mV";
				case ResLocKey.L1_20mV:
					return "LL1_20mV";
				case ResLocKey.L2_01mV:
					return "LL2_0.1mV";
				case ResLocKey.L2_20mV:
					return "LL2_20mV";
				default:
					return key.ToString("G");
			}
		}
	}

	/// <summary>
	/// Defaults cover the full grid from 108.1 to 111.95, the same two channels used in
	/// OperateLocReadyAttr.
	/// </summary>
	public class LocSensitivityThresholdDownFreqGrid
	{
		public bool IsFullFreqGrid { get; set; } = true;
		public double FreqFrom { get; set; } = 108.1;
		public double FreqTo { get; set; } = 111.95;
	}
}

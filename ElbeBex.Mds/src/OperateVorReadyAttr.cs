/*
 * Checks a ready state read from the receiver for every pair of two frequencies and two generator
 * levels. For each frequency it starts cyclic sending of a 034 word carrying that frequency. For
 * each level it then sets VOR power and requires CheckRruState to report Standby before RF is
 * switched on and Triggered after. KeysVorHelper turns each frequency/level pair into a ResVorKey,
 * and that key into the string under which the pair's verdict is stored. Each pair adds one
 * verdict to ResultCollection, and GetMinResult gives the overall result.
 */
using System;
using System.Collections.Generic;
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
	internal static class KeysVorHelper
	{
		/// <summary>
		/// Builds the enum name from the pair. 111.85 gives L1 and any other frequency gives L2;
		/// 100.0 gives 01 and any other level gives 20. So 117.95 with 20000.0 gives L2_20mV.
		/// Values within 0.001 count as equal. The name is matched case-insensitively against
		/// ResVorKey members, and with no match FirstOrDefault returns default(ResVorKey).
		/// </summary>
		public static ResVorKey GetKey(double freq, double lvl)
		{
			var keyStr = $@"L{(Math.Abs(freq - 111.85) < 0.001 ? @"1" : @"2")}_{(Math.Abs(lvl - 100.0) < 0.001 ? @"01" : @"20")}mV";

			return
				Enum.GetValues(typeof(ResVorKey)).Cast<ResVorKey>()
					.FirstOrDefault(a => a.ToString(@"G").Equals(keyStr, StringComparison.CurrentCultureIgnoreCase));
		}

		/// <summary>
		/// Extension that turns a key into the result-table label, writing 0.1 for the 01 members.
		/// Any other value falls back to the enum name.
		/// </summary>
		public static string GetStringValue(this ResVorKey key)
		{
			switch (key)
			{
				case ResVorKey.L1_01mV:
					return @"L1_0.1mV";
				case ResVorKey.L1_20mV:
					return @"L1_20mV";
				case ResVorKey.L2_01mV:
					return @"L2_0.1mV";
				case ResVorKey.L2_20mV:
					return @"L2_20mV";
				default:
					return key.ToString(@"G");
			}
		}
	}

	public class OperateVorReadyAttr : ScriptBase
	{
		const string ResultKey = "0.1/20mV_r";

		public OperateVorReadyAttr(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber,
			IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, false)
		{
			Name = "Режим 'Работа'. VOR. Формирование признака готовности";
			Description = "Проверка готовности БРП к работе. Каналы: 111.85 МГц и 117.95 МГц. Уровни: 100 мкВ и 20000 мкВ";
			EstimatedTime = TimeSpan.FromMinutes(0).Add(TimeSpan.FromSeconds(49));
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

		/// <summary>
		/// Seeds the overall key and one two-dash entry per frequency/level pair. ScriptBody later
		/// replaces each pair entry with a one-element array.
		/// </summary>
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] {Dash});
			ScriptResultsKeyValue.Add(KeysVorHelper.GetStringValue(ResVorKey.L1_01mV), new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(KeysVorHelper.GetStringValue(ResVorKey.L1_20mV), new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(KeysVorHelper.GetStringValue(ResVorKey.L2_01mV), new[] {Dash, Dash});
			ScriptResultsKeyValue.Add(KeysVorHelper.GetStringValue(ResVorKey.L2_20mV), new[] {Dash, Dash});
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			var freqs = new[] { 111.85, 117.95 };
			var lvls = new[] { 100.0, 20000.0 };

			// All three parameters are read with .Value in the loop, so the run stops with Error
			// before any setup if one is missing.
			if ((Param.RruOutputChannel == null) || (null == Param.SourceID) || (null == Param.AscdOutputSelection))
			{
				progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
				return ScriptResult.Error;
			}

			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.Vor, progress, PublishGeneratorData);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Local, progress);
			// The result of SetStandbyMode is not checked. Commutation is Local before the call
			// and Lines after it.
			await SetStandbyMode(progress, CurrDevTypeEnum.Cuba);

			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Lines, progress);

			await Wait(0.5, null);

			foreach (var freq in freqs)
			{
				await Gspn1AscdHelper.SetFrequency(Generator.Driver, freq, progress, PublishGeneratorData);

				// The 034 word is rebuilt for each frequency so that it carries the frequency
				// currently set on the generator.
				var arinc034 = new ArincWord034(Lib) { SourceId = Param.SourceID.Value, Frequence = freq };
				await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, arinc034, Param.AscdOutputSelection.Value, progress);

				await Wait(2, progress);
				foreach (var lvl in lvls)
				{
					await Gspn1AscdHelper.SetVorPower(Generator.Driver, lvl, progress, PublishGeneratorData);
					await Wait(3, null);

					// The state must be Standby before RF is switched on. Any other state records
					// Error for this pair and skips the RF steps.
					var checkstateBefore = await CheckRruState(Param.RruOutputChannel.Value, 3, null, CurrDevTypeEnum.Cuba);
					if (checkstateBefore != RruState.Standby)
					{
						ResultCollection.Add(ScriptResult.Error);
						ScriptResultsKeyValue[KeysVorHelper.GetStringValue(KeysVorHelper.GetKey(freq, lvl))] = new[]
						{
							ScriptResultHalper.GetDisplayName(ScriptResult.Error)
						};
						progress("Признак готовности вычислительных данных: присутствует. Ошибка выполнения теста.");
					}
					else
					{
						progress("Признак готовности вычислительных данных: отсутствует.");
						await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
						await Wait(3, progress);

						var checkstateAfter = await CheckRruState(Param.RruOutputChannel.Value, 3, null, CurrDevTypeEnum.Cuba);

						// Any state other than Triggered after RF is on counts as Failed.
						ResultCollection.Add(checkstateAfter != RruState.Triggered ? ScriptResult.Failed : ScriptResult.Passed);

						ScriptResultsKeyValue[KeysVorHelper.GetStringValue(KeysVorHelper.GetKey(freq, lvl))] = new[]
						{
							ScriptResultHalper.GetDisplayName(ResultCollection.Last())
						};

					progress($@"Признак готовности вычислительных данных: {
							(checkstateAfter != RruState.Triggered ? @"отсутствует" : @"присутствует")}.");

						// RF is switched off only in this branch, after the state has been read
						// with RF on.
						await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
					}
					
				}
			}
			// Commutation goes back to Local. This script does not call SetStandbyMode at the end.
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Local, progress);
			var res = GetMinResult();
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(res) };
			return res;
		}
	}
}

namespace ElbeBex.Mds
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using System.Threading.Tasks;
	using CommonKit;
	using global::Tormeno.Net.Desc;
	using Drivers;
	using Net.Services;
	using Net.Services.ASCD;
	using Net.Services.Gspn1.Cuba;
	using Net.Services.Mds;
	using Wizard;

	/// <summary> Определение погрешности измерения РГМ на входе БПРЗ в режиме «Работа». </summary>
	public class OperateLocDdmAccuracy : ScriptBase
	{
		#region Nested Classes

		/// <summary>
		/// Figures for one DDM point, all in percent. Ddm is the value set on the generator, and
		/// Min and Max are the extremes of word 173. MinRel and MaxRel are those extremes minus
		/// Ddm. Diff is Max minus Min. MaxErr is whichever of MinRel or MaxRel has the larger
		/// magnitude, with its sign kept.
		/// </summary>
		private class Stats
		{
			public double Ddm;
			public double Min;
			public double Max;
			public double MinRel;
			public double MaxRel;
			public double Diff;
			public double MaxErr;
			public ScriptResult Result;
		}

		#endregion

		#region Keys

		/// <summary> Шаг РГМ. </summary>
		private const int ddmStep = 5;

		/// <summary> Ключ хранения общего результата. </summary>
		private const string ResultKey = "errLoc_r";

		/// <summary> Ключ хранения минимально измеренного РГМ. </summary>
		private const string DdmMin = "dmL_mn";

		/// <summary> Ключ хранения максимально измеренного РГМ. </summary>
		private const string DdmMax = "dmL_mx";

		/// <summary> Ключ хранения ошибки с учетом знака измеренного РГМ по левой границе. </summary>
		private const string DdmLeft = "dmL_lt";

		/// <summary> Ключ хранения ошибки с учетом знака измеренного РГМ по правой границе. </summary>
		private const string DdmRight = "dmL_rt";

		/// <summary> Ключ хранения разброса измеренных значений РГМ. </summary>
		private const string DdmDiff = "dmL_diff";

		/// <summary> Ключ хранения максимальной ошибки измеренного РГМ. </summary>
		private const string DdmMaxErr = "dmL_mxerr";

		/// <summary> Ключ хранения результатов проверки РГМ. </summary>
		private const string DdmRezult = "dmL_r";

		/// <summary> Ключ хранения максимальной ошибки в выборке. </summary>
		private const string DdmMaxErrMax = "dmL_mxerrmx";

		#endregion

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="OperateLocDdmAccuracy"/>.
		/// </summary>
		/// <param name="service">Сервис для работы с АСКД.</param>
		/// <param name="lib">Библиотека для работы с устройствами.</param>
		/// <param name="sequenceNumber">Порядковый номер теста.</param>
		/// <param name="myDependencies">Зависимости.</param>
		public OperateLocDdmAccuracy(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, false)
		{
			Name = "Режим 'Работа'. Loc. Определение погрешности измерения РГМ";

			Description = "Определение погрешности измерения РГМ в режиме 'Работа'";

			EstimatedTime = TimeSpan.FromMinutes(4).Add(TimeSpan.FromSeconds(15));
		}

		/// <inheritdoc />
		public override void WriteChanges(OutputParameters value)
		{
		}

		/// <inheritdoc />
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			ScriptResultsKeyValue.Add(DdmMaxErrMax, new[] { Dash, Dash });

			// Seventeen slots, one per DDM point of the sweep in ScriptBody.
			string[] min = new string[17];
			string[] max = new string[17];
			string[] left = new string[17];
			string[] right = new string[17];
			string[] diff = new string[17];
			string[] maxErr = new string[17];
			string[] result = new string[17];

			for (int i = 0; i < 17; i++)
			{
				min[i] = Dash;
				max[i] = Dash;
				left[i] = Dash;
				right[i] = Dash;
				diff[i] = Dash;
				maxErr[i] = Dash;
				result[i] = Dash;
			}

			ScriptResultsKeyValue.Add(DdmMin, min);
			ScriptResultsKeyValue.Add(DdmMax, max);
			ScriptResultsKeyValue.Add(DdmLeft, left);
			ScriptResultsKeyValue.Add(DdmRight, right);
			ScriptResultsKeyValue.Add(DdmDiff, diff);
			ScriptResultsKeyValue.Add(DdmMaxErr, maxErr);
			ScriptResultsKeyValue.Add(DdmRezult, result);
		}

		/// <inheritdoc />
		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			// The RRU channel is needed to read word 173 back, and the source id and output
			// selection are needed to send word 033. Without any of them no measurement is
			// possible.
			if (!Param.RruOutputChannel.HasValue || Param.SourceID == null || !Param.AscdOutputSelection.HasValue)
			{
				progress("Нет исправных выходных каналов ARINC-429. Невозможно считать состояние БРП");
				return ScriptResult.Error;
			}

			// Starts from a known state: generator defaults, generator disconnected, unit in
			// standby.
			await Gspn1AscdHelper.SetDefaults(
				Generator.Driver, CurrDevTypeEnum.EIls, progress, PublishGeneratorData);
			await ElbeBex.Mds.Drivers.MdsHelper.SetGeneratorCommutation(
				Ascd.Driver, EGeneratorCommutationEnum.EGeneratorNull, progress);
			await SetStandbyMode(progress, CurrDevTypeEnum.EIls);

			double maxFrequency;
			double minFrequency;

			var word = new ArincWord033(Lib) { SourceId = Param.SourceID.Value };

			// Sends word 033 cyclically so the unit tunes to the word's frequency; the two-second
			// wait lets it take effect.
			await Presettings.AscdStartCyclicSending(
				Ascd.Driver, Lib, word, Param.AscdOutputSelection.Value, progress);
			await Wait(2, progress);

			// The generator is tuned to the same frequency carried in the word, so the receiver
			// sees the test signal on its channel.
			await Gspn1AscdHelper.SetFrequency(Generator.Driver, word.Frequence, progress, PublishGeneratorData);

			await Gspn1AscdHelper.SetLocPower(Generator.Driver, 1000, progress, PublishGeneratorData);
			// Switches the commutation to generator 1 only after frequency and level are set.
			await ElbeBex.Mds.Drivers.MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.EGenerator1, progress);

			// время помекнять источника сигнала
			await Wait(0.5);
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
			// Lets the receiver settle on the signal before the first DDM point.
			await Wait(5); // 2 - время одного там цикла, но на всякий случай добавим еще.

			// Holds statistics only for points that passed both checks, so failed points do not
			// affect the overall extreme error.
			var stateRru = new List<Stats>();
			var ddmMin = ScriptResultsKeyValue[DdmMin].ToArray();
			var ddmMax = ScriptResultsKeyValue[DdmMax].ToArray();
			var ddmLeft = ScriptResultsKeyValue[DdmLeft].ToArray();
			var ddmRight = ScriptResultsKeyValue[DdmRight].ToArray();
			var ddmDiff = ScriptResultsKeyValue[DdmDiff].ToArray();
			var ddmMaxErr = ScriptResultsKeyValue[DdmMaxErr].ToArray();
			var ddmResult = ScriptResultsKeyValue[DdmRezult].ToArray();

			// The DDM set on the generator is i * 5 - 40: i = 0 gives -40, i = 8 gives 0, i = 16
			// gives 40. Cancellation uses break rather than return, so the columns are still
			// stored and RF off and disconnection still run.
			for (int i = 0; i < 17; i++)
			{
				if (cancel.IsCancellationRequested)
				{
					break;
				}

				await Generator.Driver.SetDdm(i * ddmStep - 40);
				progress(string.Format("Генератор. РГМ: {0} %", i * ddmStep - 40));

				// Reads back the generator's type, modulation and RF state and publishes them, so
				// the displayed generator data matches the new DDM.
				var type = Generator.Driver.BeaconType;
				var mod = await Generator.Driver.GetModulation();
				var config = await Generator.Driver.GetConfig();
				var rfPower = config.TurnPower == ETurnOnOffEnum.EOn;
				var beacon = new GeneratorPack(type, mod, rfPower);
				PublishGeneratorData(beacon);

				await Wait(3, progress);

				// Проверка, что устройство выдает информацию на интерфейс Arinc-429
				var chSetOnline = await CheckRruState(Param.RruOutputChannel.Value, 3, progress, CurrDevTypeEnum.EIls);

				// If the unit is not producing data on the RRU channel, the point counts as Failed
				// and its columns stay dashes.
				if (RruState.Triggered != chSetOnline)
				{
					ResultCollection.Add(ScriptResult.Failed);
					continue;
				}

				// A null result means word 173 was not updated during the window, which counts as
				// Error rather than Failed.
				var stat = await GetStat(Param.RruOutputChannel.Value, i * ddmStep - 40, progress: progress);
				if (stat == null)
				{
					ResultCollection.Add(ScriptResult.Error);
					continue;
				}

				progress(
					string.Format(
						"Ожидаемый РГМ: {0}, Мин/Макс [{1};{2}] Флуктуации: [{3}/{4}] Разброс: {5} Макс ошибка: {6}",
						GetStringValue(stat.Ddm, 2),
						GetStringValue(stat.Min, 2),
						GetStringValue(stat.Max, 2),
						GetStringValue(stat.MinRel, 2),
						GetStringValue(stat.MaxRel, 2),
						GetStringValue(stat.Diff, 2),
						GetStringValue(stat.MaxErr, 2)));

				stateRru.Add(stat);

				ddmMin[i] = GetStringValue(stat.Min, 2);
				ddmMax[i] = GetStringValue(stat.Max, 2);
				ddmLeft[i] = GetStringValue(stat.MinRel, 2);
				ddmRight[i] = GetStringValue(stat.MaxRel, 2);
				ddmDiff[i] = GetStringValue(stat.Diff, 2);
				ddmMaxErr[i] = GetStringValue(stat.MaxErr, 2);

				// A point passes when its signed worst error is within ±0.77 percent DDM. Example:
				// expected 20, measured 19.5 to 20.9 gives MinRel -0.5 and MaxRel 0.9, so MaxErr
				// is 0.9 and the point fails.
				ResultCollection.Add(Math.Abs(stat.MaxErr) <= 0.77 ? ScriptResult.Passed : ScriptResult.Failed);
				// Last() is the result just added for this point, shown in the point's result
				// column.
				ddmResult[i] = ScriptResultHalper.GetDisplayName(ResultCollection.Last());
			}

			ScriptResultsKeyValue[DdmMin] = ddmMin;
			ScriptResultsKeyValue[DdmMax] = ddmMax;
			ScriptResultsKeyValue[DdmLeft] = ddmLeft;
			ScriptResultsKeyValue[DdmRight] = ddmRight;
			ScriptResultsKeyValue[DdmDiff] = ddmDiff;
			ScriptResultsKeyValue[DdmMaxErr] = ddmMaxErr;
			ScriptResultsKeyValue[DdmRezult] = ddmResult;

			// The signal is removed and the generator disconnected before the summary is computed,
			// so equipment is left off even after a cancelled sweep.
			await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
			await Wait(0.5);
			await ElbeBex.Mds.Drivers.MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.EGeneratorNull, progress);

			// Picks the signed value of largest magnitude among the per-point MaxErr values.
			// Example: a maximum of 0.3 and a minimum of -0.6 give -0.6. If no point produced
			// statistics, the result is 0.
			maxFrequency = stateRru.Any() ? stateRru.Max(a => a.MaxErr) : 0;
			minFrequency = stateRru.Any() ? stateRru.Min(a => a.MaxErr) : 0;
			maxFrequency = Math.Abs(maxFrequency) >= Math.Abs(minFrequency) ? maxFrequency : minFrequency;

			var result = GetMinResult();
			ScriptResultsKeyValue[DdmMaxErrMax] = new[] { GetStringValue(maxFrequency, 2) };
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) };
			return result;
		}

		/// <summary>
		/// Получить статистику.
		/// </summary>
		/// <param name="channel">Выходной канал РРУ для опроса БРП.</param>
		/// <param name="ddm">Канал 2 - ожидаемый РГМ.</param>
		/// <param name="period">Продолжительность получения статистики.</param>
		/// <param name="progress">Shows progress of script execution.</param>
		/// <returns>Результат.</returns>
		private async Task<Stats> GetStat(
			RruOutputChannel channel, double ddm, double period = 10, ProgressCallback progress = null)
		{
			// Statistics are reset and then collected for the whole period (10 s by default). The
			// figures therefore cover only the current DDM point and not the settling after the
			// previous one.
			await Ascd.Driver.ResetStatistics();
			await Wait(period);

			// Проверка, что слово обновлялось во статистике.
			if (!await IsWordUpdatedIls(a => a.Word173.Exist, progress))
			{
				return null;
			}

			// Takes the word 173 statistics from whichever ARINC channel the RRU output is
			// configured on.
			var value = channel == RruOutputChannel.Channel1
				? (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word173
				: (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word173;

			// Word values are scaled by 100 to match the percent scale of ddm. Example: MinValue
			// 0.195, MaxValue 0.205 and ddm 20 give Min 19.5, Max 20.5, MinRel -0.5, MaxRel 0.5
			// and Diff 1.0.
			var stat = new Stats
				{
					Ddm = ddm,
					Max = value.MaxValue * 100,
					Min = value.MinValue * 100,
					MaxRel = (value.MaxValue * 100) - ddm,
					MinRel = (value.MinValue * 100) - ddm,
					Diff = (value.MaxValue - value.MinValue) * 100
				};

			// Requires a strictly larger magnitude to pick MinRel, so on a tie such as -0.5 and
			// 0.5 the positive MaxRel is reported.
			stat.MaxErr = Math.Abs(stat.MinRel) > Math.Abs(stat.MaxRel) ? stat.MinRel : stat.MaxRel;
			return stat;
		}
	}
}

/*
 * Checks the ready flags of both synthesizers across the work-mode frequency grid. ArincWord033
 * supplies the number of grid channels and steps from one frequency to the next. For each channel,
 * ScriptBody restarts cyclic sending of the word and reads the ILS input indicator. It records
 * SchkReady and SchgReady as one pass/fail result each and as per-channel text.
 * MakeDefautlScriptResult must run first, because ScriptBody copies the dash-filled column arrays
 * it created and sizes its loop by the same frequency count.
 */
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

	/// <summary> Перестроение курсового и глиссадного синтезаторов в сетке частот. </summary>
	public class OperateIlsSynthReadyFreqGrid : ScriptBase
	{
		#region Keys

		/// <summary> Ключ хранения общего результата. </summary>
		private const string ResultKey = "synth_r";

		/// <summary> Ключ хранения результата проверки каждого отдельного курсового канала. </summary>
		private const string ColumnLocKey = "synthRD";

		/// <summary> Ключ хранения результата проверки каждого глиссадного канала. </summary>
		private const string ColumnGPKey = "synthgRD";

		#endregion

		/// <summary>
		/// Инициализирует новый экземпляр класса <see cref="OperateIlsSynthReadyFreqGrid"/>.
		/// </summary>
		/// <param name="service">Сервис АСКД.</param>
		/// <param name="lib">Библиотека устройств.</param>
		/// <param name="sequenceNumber">Порядковый номер теста.</param>
		/// <param name="myDependencies">Зависимости.</param>
		public OperateIlsSynthReadyFreqGrid(
			IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, false, false)
		{
			Name = "Режим 'Работа'. Дискретный выход 'Готов СЧК', 'Готов СЧГ'";
			Description = "Проверка перестройки курсового и глиссадного синтезаторов в сетке частот. Дискретный выход 'Готов СЧК', 'Готов СЧГ'";

			EstimatedTime = TimeSpan.FromMinutes(1).Add(TimeSpan.FromSeconds(15));
		}

		/// <inheritdoc />
		public override void WriteChanges(OutputParameters value) { }

		/// <inheritdoc />
		protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Clear();

			// The adapter here has no SourceId set; it is only used for the channel count, so each
			// column gets exactly one slot per grid frequency.
			var adapter = new ArincWord033(Lib);
			ScriptResultsKeyValue.Add(ResultKey, new[] { Dash });
			var freqCount = adapter.GetAvailableFreqCount(EIlsWorkModeEnum.EWorkMode);
			var values = new string[freqCount];
			for (int i = 0; i < freqCount; i++)
			{
				values[i] = Dash;
			}

			// Both keys receive the same array instance, but ScriptBody takes a ToArray copy of
			// each before writing, so the two columns are filled independently.
			ScriptResultsKeyValue.Add(ColumnLocKey, values);
			ScriptResultsKeyValue.Add(ColumnGPKey, values);
		}

		/// <inheritdoc />
		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			// Without a source id or an output selection, word 033 cannot be addressed or sent.
			// The script fails with Error before touching the hardware.
			if (Param.SourceID == null || !Param.AscdOutputSelection.HasValue)
			{
				return ScriptResult.Error;
			}

			await SetStandbyMode(progress);

			var word33 = new ArincWord033(Lib) { SourceId = Param.SourceID.Value };
			var freqCount = word33.GetAvailableFreqCount(EIlsWorkModeEnum.EWorkMode);
			var schkVal = ScriptResultsKeyValue[ColumnLocKey].ToArray();
			var schgVal = ScriptResultsKeyValue[ColumnGPKey].ToArray();
			for (int i = 0; i < freqCount; i++)
			{
				if (cancel.IsCancellationRequested)
				{
					return ScriptResult.Unknown;
				}

				await Presettings.AscdStartCyclicSending(
					Ascd.Driver, Lib, word33, Param.AscdOutputSelection.Value, progress);
				// Gives the unit half a second to take the newly sent frequency before the
				// indicator is read.
				await Wait(0.5);

				SIlsInputIndicator answerFromServer;
				// Polls for about one second and breaks as soon as SchkReady reads false, so a
				// single not-ready reading is kept. If it stays ready, the last reading is used.
				// SchgReady is not polled; it comes from whichever reading ends the loop.
				var endTime = DateTime.Now + TimeSpan.FromSeconds(1);

				answerFromServer = await Ascd.Driver.IlsInputIndicator();
				while (endTime >= DateTime.Now)
				{
					answerFromServer = await Ascd.Driver.IlsInputIndicator();
					if (!answerFromServer.Other.SchkReady)
					{
						break;
					}
				}

				progress(
					string.Format(
						"Канал {0} МГц. {1}: {2}, {3}: {4}",
						GetStringValue(word33.Frequence, 2),
						answerFromServer.Other.SchkReadyItemProxyType().Title,
						answerFromServer.Other.SchkReady ? "Готов" : "Не готов",
						answerFromServer.Other.SchgReadyItemProxyType().Title,
						answerFromServer.Other.SchgReady ? "Готов" : "Не готов"));

				// Each channel adds two entries, course flag then glide flag, so the collection
				// ends with twice the channel count.
				ResultCollection.Add(answerFromServer.Other.SchkReady ? ScriptResult.Passed : ScriptResult.Failed);
				ResultCollection.Add(answerFromServer.Other.SchgReady ? ScriptResult.Passed : ScriptResult.Failed);

				schkVal[i] = answerFromServer.Other.SchkReady ? "Готов" : "Не готов";
				schgVal[i] = answerFromServer.Other.SchgReady ? "Готов" : "Не готов";

				// Moves the word to the next grid frequency; the next iteration restarts cyclic
				// sending with it.
				word33.IncrementFrequency();
				ScriptResultsKeyValue[ColumnLocKey] = schkVal;
				ScriptResultsKeyValue[ColumnGPKey] = schgVal;
			}

			var result = GetMinResult();
			ScriptResultsKeyValue[ResultKey] = new[] { ScriptResultHalper.GetDisplayName(result) };
			return result;
		}
	}
}

/*
 * Measures, for each frequency of a GP grid, three receiver levels while the generator level is
 * raised: the level at which the receiver's word 174 first reports a FunctionalTest status, the
 * level at which that status holds steadily, and the level at which the received value stays
 * within 1.4 of the set DDM of 75. A configuration widget offers the full grid or a From/To
 * subrange. Its handlers save the choice in user settings, publish the range under two result keys
 * and refresh the estimated run time. MakeDefautlScriptResult fills the result arrays with dashes,
 * and ScriptBody overwrites the cells of each measured frequency by its position in the GP
 * frequency list. A frequency passes when the stable level is at most 3.0 and the accurate level
 * at most 7.5; the overall result comes from GetMinResult unless the run was cancelled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using NLog;
using Net.Services.Gspn1.Cuba;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.Core;
using ElbeBex.Mds.Drivers;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
	public class OperateGPSensitivityThresholdUp : ScriptBase
	{
		/// <summary>
		/// Built once in the constructor and returned by every GetConfigureViewModel call, so all
		/// callers share the same checkbox and combo state.
		/// </summary>
		private readonly IScreen _confWidget;

		/// <summary>
		/// True makes ScriptBody walk the whole GP frequency list; false limits it to normal-grid
		/// frequencies between _freqFrom and _freqTo. It is set from saved settings and by the
		/// checkbox handler.
		/// </summary>
		private bool _isFullRangeFreq = true;
	    
		private const double MinDiffLvl = 1; // мкА
	    #region Параметры сценария

		/// <summary>
		/// Used only as the argument of the Wait after the DDM is set; the level searches start at
		/// LevelStop or at 0.5.
		/// </summary>
		const double LevelStart = 0.5; // мкВ
		/// <summary>
		/// Added once to LevelStop when the receiver does not trigger at full level; later steps
		/// grow by 5% in IncrenentLevel instead.
		/// </summary>
		const double LevelStep = 0.1; // мкВ
		/// <summary>
		/// Level of the first probe on each frequency, upper bound of every search loop, and upper
		/// end of the FindStartLevel bisection.
		/// </summary>
		const double LevelStop = 1000; // мкВ

		/// <summary>
		/// Set on the generator, and used by CheckRruMeasureInRange as the reference for measuring
		/// the error of the received value.
		/// </summary>
		const double Ddm = 75;

		/// <summary>
		/// ResultKey holds the overall verdict. The next three keys hold the per-frequency first,
		/// stable and accurate levels, DURes holds the per-frequency verdict, and the last two keys
		/// hold the chosen range as GP frequencies.
		/// </summary>
		private const string ResultKey = "GPSensUp_r";
		const string FDURes = "fUG";
		const string SDURes = "sUG";
		const string ADURes = "aUG";
	    private const string DURes = "UG_r";
	    private const string FreqFromKey = "GfrStartUp"; 
	    private const string FreqToKey = "GfrStopUp";
	    /// <summary>
	    /// Set while a handler rebuilds the other combo's items. A selection raised by that rebuild
	    /// is then ignored by the other combo's handler, so it does not save settings or rebuild
	    /// the lists again.
	    /// </summary>
	    private bool _isInternalChange;
	    private GpSensitivityThresholdUpFreqGrid _freqPrm;

	    /// <summary>
	    /// Range bounds in MHz on the normal grid; replaced by saved settings when the
	    /// configuration widget is built.
	    /// </summary>
	    private double _freqFrom = 108.1;
	    private double _freqTo = 111.95;
	    /// <summary>
	    /// Subscriptions made in CreateConfigurationWidget, disposed together in Dispose.
	    /// </summary>
	    private readonly Stack<IDisposable> _subscription = new Stack<IDisposable>();

	    #endregion

		public OperateGPSensitivityThresholdUp(IAscdComplexService service, global::Tormeno.Net.Desc.iDeviceLibrary lib,
			int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, true, false)
		{
			Name = "Режим 'Работа'. GP. Чувствительность приемника. Повышение уровня";
			Description =
				"Определение границ 'схватывания', устойчивого детектирования и начала измерения РГМ с заданной точностью в рабочей сетке частот";

			IsNeedConfiguration = true;

			// Building the widget also loads the saved range and, as a side effect, sets
			// EstimatedTime and the range result keys.
			_confWidget = CreateConfigurationWidget();
		}

	    /// <summary>
	    /// Multiplies the per-frequency duration by the number of frequencies to measure. freq
	    /// holds values in Hz; in subrange mode only those whose MHz value lies between _freqFrom
	    /// and _freqTo count. With the 146 s per frequency that callers pass, a range of 3
	    /// frequencies gives 438 s.
	    /// </summary>
	    private TimeSpan CalculateTime(IEnumerable<int> freq, TimeSpan oneFreq)
	    {
	        if (!_isFullRangeFreq)
	        {
	            return TimeSpan.FromSeconds(oneFreq.TotalSeconds*freq.Count(__ => __ / 1000000.0 >= _freqFrom && __ / 1000000.0 <= _freqTo));
	        }
	        return TimeSpan.FromSeconds(oneFreq.TotalSeconds*freq.Count());
	    }


	    private IScreen CreateConfigurationWidget()
		{
			var root = new ControlsGroupViewModel
			{
				DisplayName = "Сетка частот",
			};

			// Saved settings override the field defaults; a null result falls back to a new grid
			// object.
			var settingsProvider = IoC.Get<IUserSettingsProvider>();
			_freqPrm = settingsProvider.GetAllUserSetting<GpSensitivityThresholdUpFreqGrid>() ??
			           new GpSensitivityThresholdUpFreqGrid();
			var cmbFrom = new ComboBoxViewModel
			{
				DisplayName = "Начало",
				IsEnabled = !_freqPrm.IsFullFreqGrid
			};

			var cmbTo = new ComboBoxViewModel
			{
				DisplayName = "Конец",
				IsEnabled = !_freqPrm.IsFullFreqGrid
			};

			var chFullFreqRange = new CheckBoxViewModel
			{
				DisplayName = "Полный диапазон частот",
				IsChecked = _freqPrm.IsFullFreqGrid,
				IsEnabled = true
			};

			// Key is the display text and Value the frequency in Hz; values are divided by 1000000
			// throughout to work in MHz.
			var avFreq = ArincWord033.GetAvailableFrequencies();
			// Enables or disables the combos, saves the flag, and publishes under the range keys
			// either the chosen bounds or the first and last available frequencies, converted to
			// GP frequencies. It then recalculates the time and raises TotalTimeChanged.
			_subscription.Push(chFullFreqRange.OnChecked.Subscribe(a =>
			{
				_isFullRangeFreq = a;
				cmbFrom.IsEnabled = !a;
			    cmbTo.IsEnabled = !a;
                _freqPrm.IsFullFreqGrid = a;
                settingsProvider.SetAllUserSetting(_freqPrm);
			    if (!_isFullRangeFreq)
			    {
			        ScriptResultsKeyValue[FreqFromKey] =
			            new[] {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom))};
                    ScriptResultsKeyValue[FreqToKey] =
			            new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo)) };

			    }
			    else
			    {
			        ScriptResultsKeyValue[FreqFromKey] =
			            new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(avFreq.FirstOrDefault().Value / 1000000.0)) };
			        ScriptResultsKeyValue[FreqToKey] =
			            new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(avFreq.LastOrDefault().Value / 1000000.0)) };
			    }

			    EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(26));
			    Buble(new TotalTimeChanged());
			}));

            // The range keys are published from the saved From/To even when the full grid is
            // selected; MakeDefautlScriptResult later writes the full-grid ends in that case.
            _freqFrom = _freqPrm.FreqFrom;
            _freqTo = _freqPrm.FreqTo;
            _isFullRangeFreq = _freqPrm.IsFullFreqGrid;
            ScriptResultsKeyValue[FreqFromKey] =
                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom)) };
            ScriptResultsKeyValue[FreqToKey] =
                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo)) };

            EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(26));


            // Each combo gets its own item array, since each list is later cleared and refilled on
            // its own.
            var comboFrom = avFreq.Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.Key,
				Tag = a.Value/1000000.0
			}).ToArray();
			var comboTo = avFreq.Select(a => new ComboBoxItemViewModel
			{
				DisplayName = a.Key,
				Tag = a.Value / 1000000.0
			}).ToArray();
			cmbFrom.Items.AddRange(comboFrom);
			cmbTo.Items.AddRange(comboTo);


			// Selection matches the saved MHz value within 0.001; if no item matches, the combo
			// has no selection. Both selections are made before the OnSelected handlers below are
			// subscribed.
			cmbFrom.SelectedItem = comboFrom.FirstOrDefault(a => Math.Abs((double) a.Tag - _freqPrm.FreqFrom) < 0.001);

			cmbTo.SelectedItem = comboTo.FirstOrDefault(a => Math.Abs((double) a.Tag - _freqPrm.FreqTo) < 0.001);


			
			// Stores, saves and publishes the new start, then rebuilds the To list as the comment
			// below describes.
			_subscription.Push(cmbFrom.OnSelected.Subscribe(a =>
			{
				if (_isInternalChange)
				{
					return;
				}
				_freqFrom = (double) a.Tag;
                _freqPrm.FreqFrom = _freqFrom;
                settingsProvider.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqFromKey] =
			        new[] {GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom))};

				// Keeps From <= To: the To list is rebuilt from frequencies at or above the new
				// start, and the previous end is reselected if it is still there; otherwise the
				// end moves to the new start.
				if (_freqTo < _freqFrom)
				{
					_freqTo = _freqFrom;
					_freqPrm.FreqTo = _freqTo;
					settingsProvider.SetAllUserSetting(_freqPrm);
					ScriptResultsKeyValue[FreqToKey] =
						new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo)) };
				}
				_isInternalChange = true;
				cmbTo.Items.Clear();
				cmbTo.Items.AddRange(avFreq.Where(__ => __.Value/1000000.0 >= _freqFrom).Select(__ => new ComboBoxItemViewModel
				{
					DisplayName = __.Key,
					Tag = __.Value / 1000000.0
				}));
				cmbTo.SelectedItem = cmbTo.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqTo) < 0.001);
			    EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(26));
			    Buble(new TotalTimeChanged());

                // Cleared only after the rebuild and the time update, so a selection event raised
                // during the rebuild is ignored.
                _isInternalChange = false;
			}));

			// Mirrors the From handler: a new end below the start pulls the start down to it, and
			// the From list is rebuilt from frequencies at or below the end. Example: with From
			// 110.1 and a new To of 109.5, From becomes 109.5 and the From list stops at 109.5.
			_subscription.Push(cmbTo.OnSelected.Subscribe(a =>
			{
				if (_isInternalChange)
				{
					return;
				}
				_freqTo = (double) a.Tag;
                _freqPrm.FreqTo = _freqTo;
				if (_freqFrom > _freqTo)
				{
					_freqFrom = _freqTo;
					_freqPrm.FreqFrom = _freqFrom;
					ScriptResultsKeyValue[FreqFromKey] =
						new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqFrom)) };
				}
                settingsProvider.SetAllUserSetting(_freqPrm);
                ScriptResultsKeyValue[FreqToKey] =
				new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_freqTo)) };
				_isInternalChange = true;
				cmbFrom.Items.Clear();
				cmbFrom.Items.AddRange(avFreq.Where(__ => __.Value/1000000.0 <= _freqTo).Select(__ => new ComboBoxItemViewModel
				{
					DisplayName = __.Key,
					Tag = __.Value / 1000000.0
				}));
				cmbFrom.SelectedItem = cmbFrom.Items.FirstOrDefault(__ => Math.Abs((double) __.Tag - _freqFrom) < 0.001);
                EstimatedTime = CalculateTime(avFreq.Select(__ => __.Value), TimeSpan.FromMinutes(2) + TimeSpan.FromSeconds(26));
                Buble(new TotalTimeChanged());

                _isInternalChange = false;
			}));

			root.Items.AddRange(new List<IScreen>
			{
				chFullFreqRange,
				cmbFrom,
				cmbTo
			});
			

			return root;
		}


        public override IScreen GetConfigureViewModel()
		{
			return _confWidget;
		}

		/// <summary>
		/// Disposes each stored subscription, skipping null entries, before the base class
		/// disposes, so the widget's events stop reaching this script.
		/// </summary>
		public override void Dispose()
		{
			_subscription.ForEach(a =>
			{
				if (a != null)
				{
					a.Dispose();
				}
			});
			base.Dispose();
		}

		public override void WriteChanges(OutputParameters value)
		{
		}

        /// <summary>
        /// Seeds every result key with a dash: one cell for the overall result and freqCount cells
        /// in each per-frequency array. The range keys get the first and last available frequencies
        /// when the full grid is chosen, otherwise the chosen bounds.
        /// </summary>
        protected override void MakeDefautlScriptResult()
		{
			ScriptResultsKeyValue.Add(ResultKey, new[]
			{
				Dash
			});

			var freqCount = new ArincWord033(Lib).GetAvailableFreqCount();
			
			var r1 = new string[freqCount];
			var r2 = new string[freqCount];
			var r3 = new string[freqCount];
		    var r4 = new string[freqCount];
			for (int i = 0; i < freqCount; i++)
			{
				r1[i] = Dash;
				r2[i] = Dash;
				r3[i] = Dash;
			    r4[i] = Dash;
			}

			ScriptResultsKeyValue.Add(FDURes, r1);
			ScriptResultsKeyValue.Add(SDURes, r2);
			ScriptResultsKeyValue.Add(ADURes, r3);
		    ScriptResultsKeyValue.Add(DURes, r4);

            var avFreq = ArincWord033.GetAvailableFrequencies();
            ScriptResultsKeyValue[FreqFromKey] =
                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.FirstOrDefault().Value / 1000000.0 : _freqFrom)) };
            ScriptResultsKeyValue[FreqToKey] =
                new[] { GetStringValue(ArincWord033.ConvertToGpFrequence(_isFullRangeFreq ? avFreq.LastOrDefault().Value / 1000000.0 : _freqTo)) };

        }

		/// <summary>
		/// Linear search with a 0.001 tolerance; returns the first matching position, or -1 when
		/// nothing matches. ScriptBody uses it to place each measured frequency in the result
		/// arrays by its position in the GP frequency list.
		/// </summary>
		private int GetIndex(IReadOnlyList<double> data, double value)
		{
			for (var i = 0; i < data.Count; i++)
			{
				if (Math.Abs(data[i] - value) < 0.001)
				{
					return i;
				}
			}
			return -1;
		}

        protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
		    // All three parameters are read with .Value below, so a missing one ends the run with
		    // Error before any hardware is touched.
		    if (!Param.RruOutputChannel.HasValue ||
		        !Param.SourceID.HasValue ||
                !Param.AscdOutputSelection.HasValue)
		    {
		        progress("Необходим хотя бы один рабочий выход БРП");
		        return ScriptResult.Error;
		    }

		    var sensGrid = new List<SensData>();
			var word033 = new ArincWord033(Lib)
			{
				SourceId = Param.SourceID.Value
			};
			// Setup order: standby, generator defaults, DDM, a wait, generator commutation, then
			// RF on. The commutation is set back to Auto at the end of the run.
			await SetStandbyMode(progress, CurrDevTypeEnum.RPN_P);
			//  Настраиваем ГСПН по умолчанию
			

			await Gspn1AscdHelper.SetDefaults(Generator.Driver, CurrDevTypeEnum.RPN_P, progress, PublishGeneratorData);
			await Generator.Driver.SetDdm(Ddm);
			await Wait(LevelStart);
			await Ascd.Driver.SetGeneratorCommutation(EGeneratorCommutationEnum.ILS180);
			await Gspn1AscdHelper.RfOn(Generator.Driver, progress);


			// Working copies of the arrays seeded by MakeDefautlScriptResult; they are written
			// back after the loop, even when it ends on cancellation.
			var fdu = ScriptResultsKeyValue[FDURes].ToArray();
			var sdu = ScriptResultsKeyValue[SDURes].ToArray();
			var adu = ScriptResultsKeyValue[ADURes].ToArray();
		    var du = ScriptResultsKeyValue[DURes].ToArray();
            var normGrid = ArincWord033.GetAvailableFrequencies().Select(a => a.Value / 1000000.0).ToArray();

			var fullGpFreq = ArincWord033.GetGpAvailableFrequencies().Select(a => a.Value / 1000000.0).ToArray();

			// Full mode walks the GP frequency list directly. Subrange mode filters the normal
			// grid by the chosen MHz bounds and converts each frequency to its GP value, which
			// GetIndex then finds in fullGpFreq.
			var fGrid = _isFullRangeFreq
				? (IEnumerable<double>) fullGpFreq
				: normGrid.Where(a => a >= _freqFrom && a <= _freqTo).Select(a => ArincWord033.ConvertToGpFrequence(a));

			foreach (var item in fGrid)
			{
				var index = GetIndex(fullGpFreq, item);
				if (cancel.IsCancellationRequested)
				{
					break;
				}

				// Cyclic sending of word 033 starts before the generator is tuned; the generator
				// and SensData use the GPFrequence read back from word033.
				word033.Frequence = item;
				await Presettings.AscdStartCyclicSending(Ascd.Driver, Lib, word033, Param.AscdOutputSelection.Value, progress);
				var sensValue = new SensData
				{
					Freq = word033.GPFrequence
				};

				await Gspn1AscdHelper.SetFrequency(Generator.Driver, word033.GPFrequence, progress);

				//  Начальная установка уровня -> ожидание трека


				var level = LevelStop;
				// First probe at LevelStop. If the receiver does not trigger there, level becomes
				// 1000.1 and fails every loop condition below, so all three values stay -1 and
				// their cells get a leading '>'.
				await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
				await Wait(5);
				if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
				{
					level += LevelStep;
				}
				else
				{
					// Triggered at full level: the level drops to 0.5 µV, RF is cycled off and on,
					// and the receiver is probed again. If 0.5 does not trigger, FindStartLevel
					// bisects 0.5..1000 for a non-triggering start level; if it does trigger, the
					// search starts at 0.5.
					level = 0.5;
					await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
					await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
					await Wait(5);
					await Gspn1AscdHelper.SetGpPower(Generator.Driver, 0.5, progress, PublishGeneratorData);
					await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
					if (!await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
					{
						level = await FindStartLevel(0.5, LevelStop, Param.RruOutputChannel.Value, progress);
					}
				}

				//  Цикл вверх до достижения нужного уровня
				while (level <= LevelStop && !cancel.IsCancellationRequested)
				{
					await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
					await Wait(0.5);

					if (await CheckRruTriggered(Param.RruOutputChannel.Value, 1, progress))
					{
						//  Детектирование
						sensValue.FirstDetectUp = level;
						fdu[index] = GetStringValue(level);
						progress($"Уровень начала детектирования: {GetStringValue(level)} мкВ ({GetStringValue(word033.GPFrequence)} МГц)");
						break;
					}
					else
					{
						IncrenentLevel(ref level);
					}
				}
				// Cancellation between stages leaves this frequency unrecorded: no verdict is
				// added and its cells keep their earlier text.
				if (cancel.IsCancellationRequested) break;
				//  Устойчивое детектирование
				while (level <= LevelStop && !cancel.IsCancellationRequested)
				{
					await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
					await Wait(0.5);

					
					if (!await CheckRruNotTriggered(Param.RruOutputChannel.Value, 5, progress))
					{
						sensValue.StableDetectUp = level;
						sdu[index] = GetStringValue(level);
						progress($"Уровень стабильного детектирования: {GetStringValue(level)} мкВ ({GetStringValue(word033.GPFrequence)} МГц)");
						break;
					}
					else
					{
						IncrenentLevel(ref level);
					}
				}
				if (cancel.IsCancellationRequested) break;
				//  Измерение с гарантированной точностью
				while (level <= LevelStop && !cancel.IsCancellationRequested)
				{
					await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress, PublishGeneratorData);
					await Wait(0.5);

					
					if (await CheckRruMeasureInRange(Param.RruOutputChannel.Value, 5, progress))
					{
						sensValue.AccurateDetectUp = level;
						adu[index] = GetStringValue(level);
						progress($"Уровень детектирования точностью 1.4 %: {GetStringValue(level)} мкВ ({GetStringValue(word033.GPFrequence)} МГц)");
						break;
					}
					else
					{
						IncrenentLevel(ref level);
					}
				}

				// The -1 checks are needed because the sentinel would otherwise satisfy both
				// limits. Example: stable 2.4 with accurate 8.0 gives Failed; stable 2.4 with
				// accurate 6.0 gives Passed.
				sensValue.Result =
					sensValue.StableDetectUp <= 3.0 && sensValue.AccurateDetectUp <= 7.5
					                && Math.Abs(sensValue.StableDetectUp + 1) > 0.001
					                && Math.Abs(sensValue.AccurateDetectUp + 1) > 0.001
						? ScriptResult.Passed
						: ScriptResult.Failed;

				

				// A stage that found no level is shown as '>' followed by the last level reached,
				// which is above LevelStop when that stage ran out of range.
				if (Math.Abs(sensValue.FirstDetectUp + 1) < 0.001)
				{
					fdu[index] = $">{GetStringValue(level)}";
				}

				if (Math.Abs(sensValue.StableDetectUp + 1) < 0.001)
				{
					sdu[index] = $">{GetStringValue(level)}";
				}

				if (Math.Abs(sensValue.AccurateDetectUp + 1) < 0.001)
				{
					adu[index] = $">{GetStringValue(level)}";
				}

			    // Each measured frequency adds one verdict to ResultCollection and writes its text
			    // to the DURes cell.
			    ResultCollection.Add(sensValue.Result);
			    du[index] = ScriptResultHalper.GetDisplayName(sensValue.Result);
                sensGrid.Add(sensValue);
                if (cancel.IsCancellationRequested) break;
			}

			ScriptResultsKeyValue[FDURes] = fdu;
			ScriptResultsKeyValue[SDURes] = sdu;
			ScriptResultsKeyValue[ADURes] = adu;
		    ScriptResultsKeyValue[DURes] = du;

            await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
			await Wait(0.5);
			await MdsHelper.SetGeneratorCommutation(Ascd.Driver, EGeneratorCommutationEnum.Auto, progress);

			// A cancelled run reports Error whatever was measured; otherwise the result comes from
			// GetMinResult.
			var result = !cancel.IsCancellationRequested ? GetMinResult() : ScriptResult.Error;
            ScriptResultsKeyValue[ResultKey] =
			    new[] { ScriptResultHalper.GetDisplayName(result) };

            return result;
		}
		
		#region Logging
		/// <summary>
		/// Polls the channel's word 174 about every 100 ms until period seconds pass, with at least
		/// one poll. Only a FunctionalTest status returns true. Failure, Nd and NoComputedData set
		/// states other than Triggered and give false at the deadline; a missing word gives false
		/// at once, and any other status throws.
		/// </summary>
		protected async Task<bool> CheckRruTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
		{
			// A null callback is replaced with a no-op, so the progress calls below need no
			// checks.
			progress = progress ?? delegate { };
			var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
			RruState state;
			SArincWord174 word174;
			do
			{
				var statistics = await IsWordUpdatedIls(a => a.Word174.Exist, progress);
				if (statistics)
				{

					word174 = channel == RruOutputChannel.Channel1
						? (await Ascd.Driver.ArincWordsIls()).Channel1.Word174
						: (await Ascd.Driver.ArincWordsIls()).Channel2.Word174;

					switch (word174.Word.Ssm)
					{
						case ESsmBNREnum.Failure:
							state = RruState.TestFail;
							break;
						case ESsmBNREnum.Nd:
							state = RruState.Standby;
							break;
						case ESsmBNREnum.NoComputedData:
							state = RruState.TestOk;
							break;
						case ESsmBNREnum.FunctionalTest:
							//очень долгая процедура, не объявляем о результатах
							progress(
								$"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
							return true;
						default:
							throw new ArgumentOutOfRangeException();
					}

					await Task.Delay(100);
				}
				else
				{
					progress($"Состояние БРП: Неизвестно");
					return false;
				}
			} while (outTime >= DateTime.Now);

			// Reached only after the deadline, with state set from Failure, Nd or NoComputedData;
			// none of these is Triggered, so this returns false.
			if (state == RruState.Triggered)
			{
				progress($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
			}
			return state == RruState.Triggered;
		}

		/// <summary>
		/// Inverse check. Failure, Nd or NoComputedData at any poll returns true at once, and so
		/// does a missing word. Only a FunctionalTest SSM held for the whole period gives false.
		/// </summary>
		protected async Task<bool> CheckRruNotTriggered(RruOutputChannel channel, double period = 3, ProgressCallback progress = null)
		{
			progress = progress ?? delegate { };
			var outTime = DateTime.Now + TimeSpan.FromSeconds(period);
			RruState state;
			SArincWord174 word174;
			do
			{
				var statistics = await IsWordUpdatedIls(a => a.Word174.Exist, progress);
				if (statistics)
				{
					word174 = channel == RruOutputChannel.Channel1
						? (await Ascd.Driver.ArincWordsIls()).Channel1.Word174
						: (await Ascd.Driver.ArincWordsIls()).Channel2.Word174;

					switch (word174.Word.Ssm)
					{
						case ESsmBNREnum.Failure:
							progress($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
							return true;
						case ESsmBNREnum.Nd:
							progress($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
							return true;

						case ESsmBNREnum.NoComputedData:
							progress($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
							return true;
						case ESsmBNREnum.FunctionalTest:
							state = RruState.Triggered;
							break;
						default:
							throw new ArgumentOutOfRangeException();
					}

					await Task.Delay(100);
				}
				else
				{
					progress($"Состояние БРП: Неизвестно");
					return true;
				}
			} while (outTime >= DateTime.Now);

			if (state == RruState.Triggered)
			{
				progress($"Состояние БРП: '{word174.Word.SsmGetInstance().GetBitfieldStringValue()}'");
			}
			// Reached only when every poll saw FunctionalTest, so state is Triggered here.
			return state != RruState.Triggered;
		}
		#endregion
		/// <summary>
		/// Bisects between levelFrom and levelTo by probing the midpoint with a 2-second trigger
		/// check. A trigger keeps the lower half; no trigger keeps the upper half. From 0.5..1000
		/// the half-width starts at 499.75 and halves at each probe, so ten probes bring it under 1
		/// µV.
		/// </summary>
		private async Task<double> FindStartLevel(double levelFrom, double levelTo, RruOutputChannel ch,
		                                          ProgressCallback progress)
		{
			var level = levelFrom + (levelTo - levelFrom) / 2;
			await Gspn1AscdHelper.SetGpPower(Generator.Driver, level, progress);
			await Wait(2);
			if (await CheckRruTriggered(ch, 2, progress))
			{
				// After a trigger, the generator goes to 0.5 µV and RF is cycled before the next
				// probe, so each probe starts from a dropped signal.
				await Gspn1Helper.SetPowerInuV(Generator.Driver, 0.5);
				await Gspn1AscdHelper.RfOff(Generator.Driver, progress, PublishGeneratorData);
				await Wait(5);
				await Gspn1AscdHelper.RfOn(Generator.Driver, progress, PublishGeneratorData);
				// The search stops when the kept half is at most 1 µV wide. It returns the half's
				// lower end, which is either the caller's 0.5 (already checked not to trigger) or
				// an earlier probe that did not trigger.
				if (level - levelFrom <= 1)
				{
					return levelFrom;
				}
				return await FindStartLevel(levelFrom, level, ch, progress);
			}
			else
			{
				if (levelTo - level <= 1)
				{
					return level;
				}
				return await FindStartLevel(level, levelTo, ch, progress);
			}
		}

		/// <summary>
		/// Each step is 5% of the current level, so steps grow with it: 0.5 becomes 0.525 and then
		/// about 0.551; 2.0 becomes 2.1.
		/// </summary>
		private void IncrenentLevel(ref double level)
		{
			level = level * 1.05;
		}

		/// <summary>
		/// Resets the receiver statistics, waits, then reads the channel's word 174 min and max
		/// about every 100 ms until period seconds pass. Values are scaled by 100 to compare with
		/// Ddm, and the deviation of larger magnitude is the error. Any poll with an error above
		/// 1.4 returns false at once. Example: min 0.74 and max 0.757 give -1.0 and +0.7, so the
		/// error is -1.0 and the poll passes.
		/// </summary>
		private async Task<bool> CheckRruMeasureInRange(RruOutputChannel channel, double period = 10, ProgressCallback progress = null)
		{
			var exitTime = DateTime.Now + TimeSpan.FromSeconds(period);
			var result = new Stats();
			await Ascd.Driver.ResetStatistics();
			await Wait(0.5);
			// A missing word fails the check without reading any statistics.
			if (!await IsWordUpdatedIls(a => a.Word174.Exist, progress))
			{
				return false;
			}
			while (exitTime >= DateTime.Now)
			{
				var values = channel == RruOutputChannel.Channel1
					? (await Ascd.Driver.ArincWordValueStatistics()).Channel1.Word174

					: (await Ascd.Driver.ArincWordValueStatistics()).Channel2.Word174;
				result = new Stats
				{
					Ddm = Ddm,
					Max = values.MaxValue*100,
					Min = values.MinValue*100,
					MaxRel = values.MaxValue*100 - Ddm,
					MinRel = values.MinValue*100 - Ddm,
					Diff = values.MaxValue - values.MinValue
				};
				result.MaxErr = Math.Abs(result.MinRel) > Math.Abs(result.MaxRel) ? result.MinRel : result.MaxRel;
				if (Math.Abs(result.MaxErr) > 1.4)
				{
					return false;
				}
				await Task.Delay(100);
			}
			return Math.Abs(result.MaxErr) <= 1.4;
		}

	    #region Внутренние типы

        /// <summary>
        /// Per-frequency results; -1 in a level field means that stage found no level.
        /// </summary>
        class SensData
		{
			public double Freq;

			public double FirstDetectUp = -1;
			public double StableDetectUp = -1;
			public double AccurateDetectUp = -1;
			public ScriptResult Result;
		}


		/// <summary>
		/// Values of one statistics poll; only MaxErr decides the outcome.
		/// </summary>
		class Stats
		{
			public double Ddm;
			public double Min;
			public double Max;
			public double MinRel;
			public double MaxRel;
			public double Diff;
			public double MaxErr = 1.0;
			public ScriptResult Result;
		} 

        #endregion
    }
}

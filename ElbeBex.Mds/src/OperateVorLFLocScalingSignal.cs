using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using CommonKit;
using Tormeno.Net.Desc;
using NLog;
using ElbeBex.Mds.Drivers;
using Net.Services.ASCD;
using Net.Services.Gspn1.Cuba;
using ElbeBex.Mds.Wizard;

namespace ElbeBex.Mds
{
	public class OperateVorLFLocScalingSignal : ScriptBase
	{
		private const string ResultKey = "LFnLw_r";
		private const string LFMNResultKey = "LFnLw_mn";
		private const string LFMNPResultKey = "LFnLw_mnp";
		private const string LFMXResultKey = "LFnLw_mx";
		private const string LFMXPResultKey = "LFnLw_mxp";

		private const string OperateLocNOff = "Operate_LocN_OFF";
		private const string OperateLocNOffPuls = "Operate_LocN_OFF_PULS";
		private const string OperateLocNOn = "Operate_LocN_ON";
		private const string OperateLocNOnPuls = "Operate_LocN_ON_PULS";

		public OperateVorLFLocScalingSignal(IAscdComplexService service, iDeviceLibrary lib, int sequenceNumber, IEnumerable<IScript> myDependencies)
			: base(service, lib, sequenceNumber, myDependencies, needGenerator: true, needOscilloscope: true)
		{
			this.Name = "Режим 'Работа'. VOR. Аналоговый выход 'НЧ нормирующий Курсовой'";
			this.Description = "Проверка наличия сигнала 'НЧ нормирующий Курсовой' в режиме 'Работа'";
			// The 50-second estimate covers the fixed waits (2+1+1+5+1+1 s) plus instrument
			// traffic.
			this.EstimatedTime = TimeSpan.FromMinutes(0.0).Add(TimeSpan.FromSeconds(50.0));
		}

		/// <summary>
		/// This script writes no output parameters.
		/// </summary>
		public override void WriteChanges(OutputParameters value)
		{
		}

		protected override void MakeDefautlScriptResult()
		{
			// Every key starts as a dash so the report has an entry for each reading even when the
			// run stops early.
			this.ScriptResultsKeyValue.Add(ResultKey, (IEnumerable<string>)new string[1] { Dash });

			this.ScriptResultsKeyValue.Add(LFMNResultKey, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(LFMNPResultKey, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(LFMXResultKey, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(LFMXPResultKey, (IEnumerable<string>)new string[1] { Dash });

			// Waveform keys match the names passed to PublishWaveData, so each published trace has
			// a default entry.
			this.ScriptResultsKeyValue.Add(OperateLocNOff, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(OperateLocNOffPuls, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(OperateLocNOn, (IEnumerable<string>)new string[1] { Dash });
			this.ScriptResultsKeyValue.Add(OperateLocNOnPuls, (IEnumerable<string>)new string[1] { Dash });
		}

		protected override async Task<ScriptResult> ScriptBody(CancellationToken cancel, ProgressCallback progress)
		{
			//Устанавливаем параметры ГСПН1
			await Gspn1AscdHelper.SetDefaults(this.Generator.Driver, CurrDevTypeEnum.CYBA_MAIN, progress, this.PublishGeneratorData);
			//Устанавливаем параметры АСЦД
			//Устанавливаем внешний вход (основной)
			await MdsHelper.SetGeneratorCommutation(this.Ascd.Driver, EGeneratorCommutationEnum.MAIN, progress);
			//Устанавливаем параметры осцилографа
			//присоединяем канал 1 осцилографа к выходу аналогового сигнала "НЧ нормирующий (Курсовой)"
			await TektronixDriverHelper.SetCommonParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, CouplingEnum.Dc, TriggerMode.Auto, 0);
			await TektronixDriverHelper.SetPositionParameters(this.Oscilloscope.Driver, ChannelEnum.Ch1, 0.01, 0, 5, 0);
			await MdsHelper.SetOscilloscopeVor(this.Ascd.Driver, EVorCommutationEnum.LocCourse, progress);

			//Соединяем ВЫХОД rf ГСПН1 со входом "Внешние Сигналы ВОР" АСЦД
			//Включаем режим ответчика от ВОР маяка. Устанавливаем основной вход 
			//(здесь можно В ПРИНИПЕ НИЧЕГО НЕ НАСТРАИВАТЬ В ГСПН1, просто не трогать его установки)
			//Включаем режим "Работа" в ГСПН1
			if (!await this.SetStandbyMode(progress, CurrDevTypeEnum.CYBA_VOR))
				return ScriptResult.Error;
			// The output settles for two seconds in standby before the no-signal level is read.
			await this.Wait(2, progress);

			//Измеряем значение постоянного напряжения 'НЧ нормирующий Курсовой'
			//Результат - Umin
			var mean_min = await this.Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
			progress(String.Format("НЧ нормирующий Курсовой. Уровень, мин.: {0}", GetStringValue(mean_min)));
			//Графическая форма напряжения с осциллографа
			var wave_mean = await this.Oscilloscope.Driver.GetWaveFormData();
			// Each trace is captured right after its reading, so it shows the same oscilloscope
			// state.
			this.PublishWaveData(wave_mean, OperateLocNOff);

			//Измеряем значение пульсаций постоянного напряжения 'НЧ нормирующий Курсовой'
			//Перезакрываем осц на переменное напряжение
			await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);

			// AC coupling removes the DC level, so the finer 0.20 scale resolves ripple without
			// clipping. Wait one second for the trace to settle.
			await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.20);
			await this.Wait(1);

			//Измеряем размах переменного напряжения
			//Результат - (Ui)uffmin
			var pkpk_min = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
			progress(String.Format("НЧ нормирующий Курсовой. Пульсации, мин.: {0}", GetStringValue(pkpk_min)));
			//Графическая форма напряжения с осциллографа
			var wave_pukpk = await this.Oscilloscope.Driver.GetWaveFormData();
			this.PublishWaveData(wave_pukpk, OperateLocNOffPuls);


			// The channel goes back to DC coupling and 5 per division before the level is measured
			// with the reference signal. Without this, the next mean would be taken on the AC,
			// 0.20 range used for ripple.
			await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Dc);
			await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 5);

			//Подключаем аналоговый сигнал 'НЧ нормирующий (Курсовой)' к источнику сигналов ГСПН1 
			//равным напряжению +4В
			await MdsHelper.SetGeneratorCommutation(this.Ascd.Driver, EGeneratorCommutationEnum.ANALOG, progress);
			// Commutation switches the output to the analog source, and a one-second pause follows
			// before the generator is configured.
			await this.Wait(1, progress);

			//Устанавливаем частоту опорного ВОР сигнала ГСПН1 равной 108 МГц
			await Gspn1AscdHelper.SetFrequency(this.Generator.Driver, 108, progress, this.PublishGeneratorData);

			//Устанавливаем мощность ВЫХОДА rf ГСПН1 равной 1В/ 1000Гц
			await Gspn1AscdHelper.SetVorPower(this.Generator.Driver, 1000, progress, this.PublishGeneratorData);

			//Включаем rf в ГСПН1
			await Gspn1AscdHelper.RfOn(this.Generator.Driver, progress, this.PublishGeneratorData);

			// Allow five seconds after RF is enabled for the output to settle before the level is
			// measured.
			await this.Wait(5, progress);

			//Измеряем значение постоянного напряжения 'НЧ нормирующий Курсовой'
			//Результат - Umax
			var mean_max = await this.Oscilloscope.Driver.GetMean(ChannelEnum.Ch1, true);
			progress(String.Format("НЧ нормирующий Курсовой. Уровень, макс.: {0}", GetStringValue(mean_max)));
			//Графическая форма напряжения с осциллографа
			var wave_mean_max = await this.Oscilloscope.Driver.GetWaveFormData();
			this.PublishWaveData(wave_mean_max, OperateLocNOn);

			//Измеряем значение пульсаций постоянного напряжения 'НЧ нормирующий Курсовой'
			//Перезакрываем осц на переменное напряжение
			await this.Oscilloscope.Driver.SetCoupling(ChannelEnum.Ch1, CouplingEnum.Ac);

			// This repeats the ripple setup for the reading with the signal applied, so both
			// ripple values are taken under the same settings.
			await this.Oscilloscope.Driver.SetVerticalScale(ChannelEnum.Ch1, 0.20);
			await this.Wait(1);

			//Измеряем размах переменного напряжения
			//Результат - Ui)uffmax
			var pkpk_max = await this.Oscilloscope.Driver.GetPkPk(ChannelEnum.Ch1, true);
			progress(String.Format("НЧ нормирующий Курсовой. Пульсации, макс.: {0}", GetStringValue(pkpk_max)));
			//Графическая форма напряжения с осциллографа
			var wave_pukpk_max = await this.Oscilloscope.Driver.GetWaveFormData();
			this.PublishWaveData(wave_pukpk_max, OperateLocNOnPuls);

			//Фиксируем отчетные данные
			this.ScriptResultsKeyValue[LFMNResultKey] = new String[1] { GetStringValue(mean_min) };
			this.ScriptResultsKeyValue[LFMNPResultKey] = new String[1] { GetStringValue(pkpk_min) };
			this.ScriptResultsKeyValue[LFMXResultKey] = new String[1] { GetStringValue(mean_max) };
			this.ScriptResultsKeyValue[LFMXPResultKey] = new String[1] { GetStringValue(pkpk_max) };

			// Output power is lowered before RF is switched off, so the generator is left at a low
			// level for whatever runs next.
			await Gspn1Helper.SetPowerInuV(this.Generator.Driver, 0.5);
			await Gspn1AscdHelper.RfOff(this.Generator.Driver, progress, this.PublishGeneratorData);
			await this.Wait(1, progress);

			// This returns the switch to the main generator input set at the start, so the next
			// script begins from the same commutation state.
			await MdsHelper.SetGeneratorCommutation(this.Ascd.Driver, EGeneratorCommutationEnum.MAIN, progress);

			//ФИКСИРУЕМ РЕЗУЛЬТАТ ТЕСТА
			this.ScriptResultsKeyValue[ResultKey] = new String[1] { ScriptResultHalper.GetDisplayName(ScriptResult.Passed) };


			// Passed is returned only when every step above completes; a failing driver call or
			// cancellation leaves the dash defaults in the report.
			return ScriptResult.Passed;
		}
	}
}

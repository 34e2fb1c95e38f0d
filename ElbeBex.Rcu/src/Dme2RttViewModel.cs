/*
 * A view model for a DME2 kit that shows its live telemetry next to the kit's alarm thresholds,
 * split into three groups of display items. The constructor builds the items, starts a first
 * threshold read, and starts a timer that polls measurements every three seconds. UpdateConfig
 * reads the kit parameters and pushes limits into the items, while UpdateRtt reads measurements
 * from several driver calls and pushes values into the same items. The Edit methods read
 * parameters fresh from the kit, let the user change one pair of limits in a modal dialog, write
 * the whole parameter set back, and then re-read the limits. Two integer flags keep each refresh
 * from running twice at once.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;
using NLog;

namespace ElbeBex.Rcu
{
    public class Dme2RttViewModel : Conductor<GroupViewModel>.Collection.AllActive, IDisposable
    {
        /// <summary>
        /// Driver that every read and write goes through; _kit is passed on each call to pick which
        /// kit the driver talks to.
        /// </summary>
        private readonly IDME2Driver _driver;
        private readonly DME2Kit _kit;
        private readonly ThresholdMinViewModel _powDirect;
        private readonly ThresholdMinViewModel _powPum;
        /// <summary>
        /// Subscription to the polling timer; Dispose releases it to stop further polls.
        /// </summary>
        private readonly IDisposable _rttTimer;
        private readonly SimpleDigitViewModel _delta;
        private readonly SimpleDigitViewModel _vswr;
        private readonly SimpleDigitViewModel _rating;
        private readonly ThresholdMinMaxViewModel _pulsWidth;
        private readonly ThresholdMinMaxViewModel _pulsRating;
        private readonly ThresholdMinMaxViewModel _pulsFaling;
        private readonly ThresholdMinMaxViewModel _spanReply;
        private readonly ThresholdMinMaxViewModel _replyDelay3;
        private readonly ThresholdMinMaxViewModel _replyDelay2;
        private readonly ThresholdMinMaxViewModel _replyDelay1;
        private readonly ThresholdMinViewModel _tdelay3;
        private readonly ThresholdMinViewModel _tdelay2;
        private readonly ThresholdMinViewModel _tdelay1;

        public Dme2RttViewModel(IDME2Driver driver, DME2Kit kit)
        {
            _driver = driver;
            _kit = kit;

            // The conductor is AllActive, so all three groups added here are active together. Each
            // item field below is set from the group's Add call, and the fields are later fed both
            // limits and measurements.
            Items.Add(Transmitter = new GroupViewModel("Передатчик"));
            // The first format string here uses N0, so in an en-US culture a power of 1234.6 is
            // shown as "1,235 Вт".
            _powPum = Transmitter.AddThresholdMin("P пик ПУМ", "P пик ПУМ", EditPowerPumWarErr, "{0:N0} Вт", "{0:N0}");
            _powDirect = Transmitter.AddThresholdMin("P пик Вых", "P пик Вых", EditPowerDirectWarErr, "{0:N0} Вт", "{0:N0}");
            _delta = Transmitter.AddSimpleDigit("Разность в паре", "Разность мощности импульсов", "{0:N2} dB");
            _vswr = Transmitter.AddSimpleDigit("КСВН тракта", "КСВН тракта", "{0:N2}");
            _rating =Transmitter.AddSimpleDigit("Загрузка передатчика", "Загрузка передатчика", "{0:N0} пар/с");

            Items.Add(Impuls = new GroupViewModel("Импульс"));
            _pulsWidth = Impuls.AddThresholdMinMax("Длительность", "Длительность", EditPulsWidthMinMax, "{0:N1} мкс", "{0:N1}");
            _pulsRating = Impuls.AddThresholdMinMax("Фронт", "Фронт", EditRatingMinMax, "{0:N1} мкс", "{0:N1}");
            _pulsFaling = Impuls.AddThresholdMinMax("Спад", "Спад", EditFalingMinMax, "{0:N1} мкс", "{0:N1}");
            _spanReply = Impuls.AddThresholdMinMax("Интервал ответа", "Кодовый интервал ответа", EditSpanReplyMinMax, "{0:N1} мкс", "{0:N1}");

            Items.Add(Delay = new GroupViewModel("Параметры ответа"));
            // All three delay items use the same edit callback and later get the same CmReplyDelay
            // limits, so editing any one of them changes the limits shown on all three.
            _replyDelay3 = Delay.AddThresholdMinMax("Задержка -55 dBW", "Задержка ответа при уровне -55 dBW", EditReplyDelayMinMax, "{0:N1} мкс", "{0:N1}");
            _replyDelay2 = Delay.AddThresholdMinMax("Задержка -79 dBW", "Задержка ответа при уровне -79 dBW", EditReplyDelayMinMax, "{0:N1} мкс", "{0:N1}");
            _replyDelay1 = Delay.AddThresholdMinMax("Задержка -109 dBW", "Задержка ответа при уровне -109 dBW", EditReplyDelayMinMax, "{0:N1} мкс", "{0:N1}");
            // The efficiency items get no edit callback, and their limits are fixed values set in
            // UpdateConfig rather than read from the kit.
            _tdelay3 = Delay.AddThresholdMin("Эффективность -55 dBW", "Эффективность радиомаяка по ответу -55 dBW", null, "{0:N0} %", "{0:N0}");
            _tdelay2 = Delay.AddThresholdMin("Эффективность -79 dBW", "Эффективность радиомаяка по ответу -79 dBW", null, "{0:N0} %", "{0:N0}");
            _tdelay1 = Delay.AddThresholdMin("Эффективность -109 dBW", "Эффективность радиомаяка по ответу -109 dBW", null, "{0:N0} %", "{0:N0}");

            #region Update

            // The constructor does not wait for this first threshold read. StartNew is given a
            // method that returns a Task, so the dedicated thread only runs UpdateConfig up to its
            // first await.
            Task.Factory.StartNew(UpdateConfig, TaskCreationOptions.LongRunning);

            //Опрос RTT
            _rttTimer = Observable.Timer(TimeSpan.FromMilliseconds(1.0), TimeSpan.FromSeconds(3.0))
                .Subscribe(_ => UpdateRtt());

            #endregion
        }

        /// <summary>
        /// The method is async void so it can serve as an item callback. Every failure has to be
        /// caught inside it, because nothing awaits it. All six Edit methods follow the same
        /// sequence: read, dialog, write, refresh.
        /// </summary>
        private async void EditReplyDelayMinMax(ThresholdMinMaxViewModel obj)
        {
            try
            {
                // Parameters are read fresh from the kit instead of reusing the last values shown,
                // so the dialog starts from what the device holds now.
                var param = await _driver.GetKitParam(_kit);

                var values = EditMinMaxDialog(obj.DisplayName,
                    new ThresholdValueLimits(param.ControlMap.CmReplyDelay.Min, param.ControlMap.CmReplyDelay.Max));
                // A null result means the dialog was cancelled or closed, and in that case nothing
                // is written to the kit.
                if (values == null)
                    return;

                param.ControlMap.CmReplyDelay.Min = values.ErrorMin;
                param.ControlMap.CmReplyDelay.Max = values.ErrorMax;

                // The whole parameter object is written back, not just the two changed limits.
                await _driver.SetKitParam(_kit, param);
                // Re-reads the limits so the items show what the kit now holds. If a config
                // refresh is already running, this call returns at once and the display catches up
                // only with that running read.
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditSpanReplyMinMax(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // CmReplySpan holds the code interval limits for the reply. The dialog gets them
                // as a min/max pair.
                var values = EditMinMaxDialog(obj.DisplayName,
                    new ThresholdValueLimits(param.ControlMap.CmReplySpan.Min, param.ControlMap.CmReplySpan.Max));
                if (values == null)
                    return;

                param.ControlMap.CmReplySpan.Min = values.ErrorMin;
                param.ControlMap.CmReplySpan.Max = values.ErrorMax;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditFalingMinMax(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // CmPulseFall supplies the limits for the falling edge item, _pulsFaling.
                var values = EditMinMaxDialog(obj.DisplayName,
                    new ThresholdValueLimits(param.ControlMap.CmPulseFall.Min, param.ControlMap.CmPulseFall.Max));
                if (values == null)
                    return;

                param.ControlMap.CmPulseFall.Min = values.ErrorMin;
                param.ControlMap.CmPulseFall.Max = values.ErrorMax;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditRatingMinMax(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // CmPulseRise supplies the limits for the rising edge item, which is stored in the
                // field _pulsRating.
                var values = EditMinMaxDialog(obj.DisplayName,
                    new ThresholdValueLimits(param.ControlMap.CmPulseRise.Min, param.ControlMap.CmPulseRise.Max));
                if (values == null)
                    return;

                param.ControlMap.CmPulseRise.Min = values.ErrorMin;
                param.ControlMap.CmPulseRise.Max = values.ErrorMax;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditPulsWidthMinMax(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // CmPulseWidth supplies the pulse width limits. The dialog result's ErrorMin and
                // ErrorMax are written back as Min and Max.
                var values = EditMinMaxDialog(obj.DisplayName,
                    new ThresholdValueLimits(param.ControlMap.CmPulseWidth.Min, param.ControlMap.CmPulseWidth.Max));
                if (values == null)
                    return;

                param.ControlMap.CmPulseWidth.Min = values.ErrorMin;
                param.ControlMap.CmPulseWidth.Max = values.ErrorMax;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditPowerPumWarErr(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // The power thresholds are built from Alarm then Warn, with both upper bounds set
                // to double.MaxValue, so only lower limits take effect.
                var values = EditWarnErrDialog(obj.DisplayName,
                    new ThresholdValueLimits(
                        param.ControlMap.CmPowerTransmitter.Alarm,
                        param.ControlMap.CmPowerTransmitter.Warn,
                        double.MaxValue,
                        double.MaxValue));
                if (values == null)
                    return;

                // The dialog returns doubles, but the kit stores integers. The cast drops the
                // fraction toward zero, so a warning of 12.7 is stored as 12.
                param.ControlMap.CmPowerTransmitter.Warn = (int)values.WarningMin;
                param.ControlMap.CmPowerTransmitter.Alarm = (int)values.ErrorMin;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        private async void EditPowerDirectWarErr(ThresholdMinMaxViewModel obj)
        {
            try
            {
                var param = await _driver.GetKitParam(_kit);

                // This uses the same warning/alarm pattern as the PUM power, but on CmPowerDirect,
                // the output power.
                var values = EditWarnErrDialog(obj.DisplayName,
                    new ThresholdValueLimits(
                        param.ControlMap.CmPowerDirect.Alarm,
                        param.ControlMap.CmPowerDirect.Warn,
                        double.MaxValue,
                        double.MaxValue));
                if (values == null)
                    return;

                param.ControlMap.CmPowerDirect.Warn = (int)values.WarningMin;
                param.ControlMap.CmPowerDirect.Alarm = (int)values.ErrorMin;

                await _driver.SetKitParam(_kit, param);
                await UpdateConfig();
            }
            catch (Exception e)
            {
                _logger.Error(e, "Ошибка при записи порогов {0}".FormatWith(obj.DisplayName));
                IoC.Get<IWindowManager>().ShowError("Ошибка",
                    "Произошла ошибка при записи порогов '{0}'".FormatWith(obj.DisplayName), e);
            }
        }

        /// <summary>
        /// Shows a modal min/max editor seeded with the current limits. ShowDialog returns a
        /// nullable bool, and only true yields the edited limits, so both false and null give null.
        /// </summary>
        private ThresholdValueLimits EditMinMaxDialog(string s, ThresholdValueLimits oldValues)
        {
            var vm = new MinMaxDialogViewModel(oldValues) { DisplayName = s };
            var r = IoC.Get<IWindowManager>().ShowDialog(vm);
            return r == true
                ? vm.Result
                : null;
        }

        /// <summary>
        /// This is the warning/error variant of the dialog, used for the two power thresholds. It
        /// also returns null unless the dialog result is true.
        /// </summary>
        private ThresholdValueLimits EditWarnErrDialog(string s, ThresholdValueLimits oldValues)
        {
            var vm = new WarErrDialogViewModel(oldValues) { DisplayName = s };
            var r = IoC.Get<IWindowManager>().ShowDialog(vm);
            return r == true
                ? vm.Result
                : null;
        }

        public GroupViewModel Service { get; set; }
        public GroupViewModel State { get; set; }
        public GroupViewModel Delay { get; set; }
        public GroupViewModel Transmitter { get; set; }
        public GroupViewModel Impuls { get; set; }

        /// <summary>
        /// Pushes kit limits into every item that has thresholds. Measurement-only items such as
        /// delta, VSWR and load are left alone. A null param marks all thresholded items unknown,
        /// which is how a failed read is shown.
        /// </summary>
        public void UpdateConfig(DME2KitParam param)
        {
            if (param == null)
            {
                _powDirect.SetValueUnknown();
                _powPum.SetValueUnknown();
                _pulsWidth.SetValueUnknown();
                _pulsRating.SetValueUnknown();
                _pulsFaling.SetValueUnknown();
                _spanReply.SetValueUnknown();
                _replyDelay3.SetValueUnknown();
                _replyDelay2.SetValueUnknown();
                _replyDelay1.SetValueUnknown();
                _tdelay1.SetValueUnknown();
                _tdelay2.SetValueUnknown();
                _tdelay3.SetValueUnknown();
                return;
            }


            _powDirect.OnNext(
                new ThresholdValueLimits(
                    param.ControlMap.CmPowerDirect.Alarm, param.ControlMap.CmPowerDirect.Warn,
                    double.MaxValue, double.MaxValue));

            _powPum.OnNext(
                new ThresholdValueLimits(
                    param.ControlMap.CmPowerTransmitter.Alarm, param.ControlMap.CmPowerTransmitter.Warn,
                    double.MaxValue, double.MaxValue));

            _pulsWidth.OnNext(
                new ThresholdValueLimits(param.ControlMap.CmPulseWidth.Min, param.ControlMap.CmPulseWidth.Max));

            _pulsRating.OnNext(
                new ThresholdValueLimits(param.ControlMap.CmPulseRise.Min, param.ControlMap.CmPulseRise.Max));

            _pulsFaling.OnNext(
                new ThresholdValueLimits(param.ControlMap.CmPulseFall.Min, param.ControlMap.CmPulseFall.Max));

            _spanReply.OnNext(
                new ThresholdValueLimits(param.ControlMap.CmReplySpan.Min, param.ControlMap.CmReplySpan.Max));

            // All three delay items get the same CmReplyDelay limits. The kit parameters hold no
            // separate limits for each signal level.
            _replyDelay3.OnNext(new ThresholdValueLimits(param.ControlMap.CmReplyDelay.Min, param.ControlMap.CmReplyDelay.Max));
            _replyDelay2.OnNext(new ThresholdValueLimits(param.ControlMap.CmReplyDelay.Min, param.ControlMap.CmReplyDelay.Max));
            _replyDelay1.OnNext(new ThresholdValueLimits(param.ControlMap.CmReplyDelay.Min, param.ControlMap.CmReplyDelay.Max));

            // These are constants and do not come from the kit, so editing kit parameters never
            // changes them.
            _tdelay1.OnNext(new ThresholdValueLimits(70.0, 80.0, double.MaxValue, double.MaxValue));
            _tdelay2.OnNext(new ThresholdValueLimits(70.0, 80.0, double.MaxValue, double.MaxValue));
            _tdelay3.OnNext(new ThresholdValueLimits(70.0, 80.0, double.MaxValue, double.MaxValue));
        }

        /// <summary>
        /// Hot subject behind ParamsUpdated. Subscribers only see reads made after they subscribe,
        /// and a failed read is published as null.
        /// </summary>
        private readonly Subject<DME2KitParam> _paramUpdatedSubject = new Subject<DME2KitParam>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Busy flags: 0 means idle and 1 means a refresh is running. They are changed only through
        /// Interlocked, so a timer thread and the UI can check them safely.
        /// </summary>
        private int _updateConfigBusy;
        private int _updateRttBusy;

        /// <summary>
        /// Exposed as IObservable so outside code can subscribe but cannot push values.
        /// </summary>
        public IObservable<DME2KitParam> ParamsUpdated
        {
            get { return _paramUpdatedSubject; }
        }

        /// <summary>
        /// Refreshes the limits from the kit and tells subscribers. A call made while another is
        /// running returns without reading and is not queued.
        /// </summary>
        public async Task UpdateConfig()
        {
            //Столкновения не должно быть, но кто его знает
            if (Interlocked.CompareExchange(ref _updateConfigBusy, 1, 0) != 0)
                return;

            try
            {
                var param = await _driver.GetKitParam(_kit);
                // The items are updated before subscribers are told, so any subscriber that reads
                // the items sees the new limits.
                UpdateConfig(param);
                _paramUpdatedSubject.OnNext(param);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Не могу прочитать пороги DME({0})".FormatWith(_kit));
                // On failure the items go to unknown and subscribers get null. The exception does
                // not propagate, so awaiting callers never see it.
                UpdateConfig(null);
                _paramUpdatedSubject.OnNext(null);
            }
            finally
            {
                // Cleared in finally so that one failed read cannot block all later refreshes.
                Interlocked.Exchange(ref _updateConfigBusy, 0);
            }
        }

        /// <summary>
        /// Runs on each timer tick. The timer does not wait for the returned Task, so a poll slower
        /// than three seconds would overlap the next tick. The busy flag drops that overlapping
        /// tick instead.
        /// </summary>
        private async Task UpdateRtt()
        {
            //Столкновения не должно быть, но кто его знает
            if (Interlocked.CompareExchange(ref _updateRttBusy, 1, 0) != 0)
                return;

            try
            {
                // The driver calls run one after another. If any one throws, the rest are skipped
                // and the catch block handles it.
                var pwt = await _driver.GetPowerRtt(_kit);

                _powDirect.OnNext(pwt.PowerDirect);
                _powPum.OnNext(pwt.PowerPUM);
                _delta.OnNext(pwt.DeltaPower);
                _vswr.OnNext(pwt.Vswr);

                var rating = await _driver.GetTrancieverRating(_kit);
                _rating.OnNext(rating);

                var impulse = await _driver.GetImpulseRtt(_kit);
                _pulsWidth.OnNext(impulse.PulseWidth);
                _pulsRating.OnNext(impulse.PulseRising);
                _pulsFaling.OnNext(impulse.PulseFalling);
                _spanReply.OnNext(impulse.SpanReply);


                var delay = await _driver.GetReplyDelayRtt(_kit);
                _replyDelay3.OnNext(delay.Delay3);
                _replyDelay2.OnNext(delay.Delay2);
                _replyDelay1.OnNext(delay.Delay1);

                var tdelay = await _driver.GetEfficiencyRtt(_kit);
                _tdelay3.OnNext(tdelay.Delay3);
                _tdelay2.OnNext(tdelay.Delay2);
                _tdelay1.OnNext(tdelay.Delay1);

                // This is the last call in the poll, so a failure here also sends every item to
                // unknown, including the values already pushed in this pass.
                var state = await _driver.GetState(_kit);
            }
            catch (Exception e)
            {
                _logger.Warn(e, "Не могу обновить телемтерию DME({0})".FormatWith(_kit));
                _powDirect.SetValueUnknown();
                _powPum.SetValueUnknown();
                _delta.SetValueUnknown();
                _vswr.SetValueUnknown();
                _rating.SetValueUnknown();
                _pulsWidth.SetValueUnknown();
                _pulsRating.SetValueUnknown();
                _pulsFaling.SetValueUnknown();
                _spanReply.SetValueUnknown();
                _replyDelay3.SetValueUnknown();
                _replyDelay2.SetValueUnknown();
                _replyDelay1.SetValueUnknown();
                _tdelay3.SetValueUnknown();
                _tdelay2.SetValueUnknown();
                _tdelay1.SetValueUnknown();
            }
            finally
            {
                // Cleared in finally so the next tick can poll again after either success or
                // failure.
                Interlocked.Exchange(ref _updateRttBusy, 0);
            }
        }

        /// <summary>
        /// Sets both the colour state and the text of a two-state item: true gives normal with
        /// "Норма", false gives error with "Авария".
        /// </summary>
        private void SetState(StringStateViewModel stateItem, bool state)
        {
            if (state)
                stateItem.SetValueNormal();
            else
                stateItem.SetValueError();
            stateItem.OnNext((state)
                ? "Норма"
                : "Авария");
        }

        /// <summary>
        /// Sets only the visual state, not the text. None and NotWork both appear as unknown, and a
        /// value outside the enum throws.
        /// </summary>
        private void SetState(StringStateViewModel state, DMEStatus hardware)
        {
            switch (hardware)
            {
                case DMEStatus.None:
                    state.SetValueUnknown();
                    break;
                case DMEStatus.Ok:
                    state.SetValueNormal();
                    break;
                case DMEStatus.Warning:
                    state.SetValueWarning();
                    break;
                case DMEStatus.NotWork:
                    state.SetValueUnknown();
                    break;
                case DMEStatus.Alarm:
                    state.SetValueError();
                    break;
                default:
                    throw new ArgumentOutOfRangeException("hardware");
            }
        }

        /// <summary>
        /// Gives the text for the same statuses that the SetState overload above maps to colours.
        /// None and NotWork have different texts here even though both are shown as unknown there.
        /// </summary>
        private string GetStateString(DMEStatus hardware)
        {
            switch (hardware)
            {
                case DMEStatus.None:
                    return "Неизвестно";
                case DMEStatus.Ok:
                    return "Норма";
                case DMEStatus.Warning:
                    return "Ухудшение";
                case DMEStatus.NotWork:
                    return "Не работает";
                case DMEStatus.Alarm:
                    return "Авария";
                default:
                    throw new ArgumentOutOfRangeException("hardware");
            }
        }

        /// <summary>
        /// Stops further timer ticks. A poll already running is not cancelled and still writes to
        /// the items when it finishes.
        /// </summary>
        public void Dispose()
        {
            _rttTimer.Dispose();
        }
    }
}

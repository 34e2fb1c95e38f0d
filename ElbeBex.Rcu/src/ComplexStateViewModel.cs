/*
 * Keeps the status rows up to date from two streams: the connection state and the complex status.
 * Each notification is turned into a text and a ValueStateEnum for a row addressed by title. A
 * lost connection or an invalid status puts the status rows into the unknown state. On a
 * single-kit setup, the rows for the active kit and for each kit's rating are never written. Every
 * status first passes through BeepControl, which beeps while the rating is abnormal unless the
 * user has muted it with SwitchSound.
 */
using System;
using Caliburn.Micro;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    public class ComplexStateViewModel : StateValueCollectionViewModel, IObserver<ConnectionStateEnum>, IObserver<ComplexStatus>
    {
        /// <summary>
        /// When true, the "Состояние", "Комплект 1" and "Комплект 2" rows are skipped in every
        /// update and every reset.
        /// </summary>
        private readonly bool _isOneKit;
        /// <summary>
        /// Last status seen by BeepControl. It is null until the first status arrives, and that
        /// first status is only stored and never beeps.
        /// </summary>
        private ComplexStatus _prevState;
        private bool _beepControlEnabled = true;

        public ComplexStateViewModel(bool isOneKit = false)
        {
            _isOneKit = isOneKit;
            DisplayName = "Состояние";
        }

        public bool BeepControlEnabled
        {
            get { return _beepControlEnabled; }
            set
            {
                if (value.Equals(_beepControlEnabled)) return;
                _beepControlEnabled = value;
                NotifyOfPropertyChange(() => BeepControlEnabled);
            }
        }

        /// <summary>
        /// Muting lasts only until the rating changes, because BeepControl turns sound back on at
        /// any change of rating.
        /// </summary>
        public void SwitchSound()
        {
            BeepControlEnabled = !BeepControlEnabled;
        }

        /// <summary>
        /// Example: the first status is Ok and is only stored. Then Warning arrives; the rating
        /// changed, so sound is re-enabled and it beeps. The user mutes. Another Warning arrives
        /// and stays silent. Then Alarm arrives, which changes the rating, re-enables sound and
        /// beeps again.
        /// </summary>
        private void BeepControl(ComplexStatus complexStatus)
        {
            if (_prevState == null)
            {
                _prevState = complexStatus;
                return;
            }

            var prevRate = _prevState.Raiting.Value;
            var rate = complexStatus.Raiting.Value;

            if (rate != prevRate)
            {
                BeepControlEnabled = true;
            }

             // The beep repeats on every status update while the rating is neither Ok nor None and
             // sound is on.
             if (rate != RatingEnum.Ok && rate != RatingEnum.None && BeepControlEnabled)
            {
                Console.Beep();
            }

             _prevState = complexStatus;
        }

        /// <summary>
        /// Disconnected also resets the status rows, because the last values no longer apply. An
        /// undefined enum value throws.
        /// </summary>
        public void OnNext(ConnectionStateEnum value)
        {
            switch (value)
            {
                case ConnectionStateEnum.Disconnected:
                    this["Связь"].Set("Авария", ValueStateEnum.Error);
                    SetComplexStatusToUnknownState();
                    break;

                case ConnectionStateEnum.Downgrade:
                    this["Связь"].Set("Ухудшение", ValueStateEnum.Warning);
                    break;

                case ConnectionStateEnum.Connected:
                    this["Связь"].Set("Норма", ValueStateEnum.Normal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        private void SetComplexStatusToUnknownState()
        {
            this["Оценка маяка"].Set("Неизвестно", ValueStateEnum.Unknown);
            this["Режим работы"].Set("Неизвестно", ValueStateEnum.Unknown);
            if (!_isOneKit)
            {
                this["Состояние"].Set("Неизвестно", ValueStateEnum.Unknown);
                this["Комплект 1"].Set("Неизвестно", ValueStateEnum.Unknown);
                this["Комплект 2"].Set("Неизвестно", ValueStateEnum.Unknown);
            }
        }

        /// <summary>
        /// Warning and Fail both map to ValueStateEnum.Warning and differ only in text. Only Alarm
        /// gives Error, and None gives Unknown.
        /// </summary>
        private void SetRaiting(RatingEnum value, string title)
        {
            switch (value)
            {
                case RatingEnum.None:
                    this[title].Set("Неизвестно", ValueStateEnum.Unknown);
                    break;
                case RatingEnum.Ok:
                    this[title].Set("Норма", ValueStateEnum.Normal);
                    break;
                case RatingEnum.Warning:
                    this[title].Set("Ухудшение", ValueStateEnum.Warning);
                    break;
                case RatingEnum.Fail:
                    this[title].Set("Сильное ухудшение", ValueStateEnum.Warning);
                    break;
                case RatingEnum.Alarm:
                    this[title].Set("Авария", ValueStateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Only remote control counts as normal. Service, local and debug modes are all shown as
        /// warnings.
        /// </summary>
        private void SetMode(ModeEnum value)
        {
            switch (value)
            {
                case ModeEnum.RemoteControl:
                    this["Режим работы"].Set("ДУ", ValueStateEnum.Normal);
                    break;
                case ModeEnum.Service:
                    this["Режим работы"].Set("Сервисный", ValueStateEnum.Warning);
                    break;
                case ModeEnum.LocalControl:
                    this["Режим работы"].Set("МУ", ValueStateEnum.Warning);
                    break;
                case ModeEnum.Debug:
                    this["Режим работы"].Set("Технологический", ValueStateEnum.Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value));
            }
        }

        /// <summary>
        /// In state On the row shows whichever kit is Active. If both are Active, kit 2 is written
        /// last and wins. If neither is, the row keeps its previous text.
        /// </summary>
        private void SetActiveKit(KitStateEnum kit1State, KitStateEnum kit2State, ComplexStateEnum complexState)
        {
            if (_isOneKit) return;

            switch (complexState)
            {
                case ComplexStateEnum.Off:
                    this["Состояние"].Set("Выключено", ValueStateEnum.Unknown);
                    break;
                case ComplexStateEnum.On:
                    if (kit1State == KitStateEnum.Active)
                    {
                        this["Состояние"].Set("Комплект 1", ValueStateEnum.Normal);
                    }
                    if (kit2State == KitStateEnum.Active)
                    {
                        this["Состояние"].Set("Комплект 2", ValueStateEnum.Normal);
                    }
                    break;
                case ComplexStateEnum.On1Action:
                    this["Состояние"].Set("Включение комплект 1", ValueStateEnum.Normal);
                    break;
                case ComplexStateEnum.On2Action:
                    this["Состояние"].Set("Включение комплект 2", ValueStateEnum.Normal);
                    break;
                case ComplexStateEnum.OffAction:
                    this["Состояние"].Set("Выключение", ValueStateEnum.Normal);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// BeepControl runs before the IsValid check, so an invalid status still replaces
        /// _prevState and can still beep.
        /// </summary>
        public void OnNext(ComplexStatus value)
        {
            BeepControl(value);

            if (value.IsValid)
            {
                SetRaiting(value.Raiting.Value, "Оценка маяка");
                SetMode(value.Mode.Value);
                SetActiveKit(value.Kit1.State.Value, value.Kit2.State.Value, value.State.Value);

                // состояние отдельный комплектов имеет смысл только в на резервных комплектах
                if (!_isOneKit)
                {
                    SetRaiting(value.Kit1.Raiting.Value, "Комплект 1");
                    SetRaiting(value.Kit2.Raiting.Value, "Комплект 2");
                }
            }
            else
            {
                SetComplexStatusToUnknownState();
            }
        }

        /// <summary>
        /// Errors and completion from either stream are ignored, and the rows keep their last
        /// values.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

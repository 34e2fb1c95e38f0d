/*
 * Turns each ObjectArgs update into rows of a GroupValueWithStateViewModel exposed as Content:
 * link, device rank, mode, complex state and, for two-kit cards, the two kit ranks. Init(card)
 * should run before updates arrive, because OnNext reads IsOneKit to decide whether to write the
 * kit rows. A stream error, stream completion or closing the screen resets the group through
 * SetToUnknown. The class also holds bindable beep flags, where BeepControlEnabled and
 * BeepControlDisabled are kept opposite and a rating change turns beeping back on.
 */
using System;
using Caliburn.Micro;
using Net.Services.DmV4;
using Net.Services.Rcu;
using EKitStateEnum = Net.Services.DmV4.EKitStateEnum;

namespace ElbeBex.DmRcu
{
    public class ComplexStatusViewModel : Screen, IObserver<ObjectArgs>
    {
        /// <summary>
        /// Set only by Init and false until then, so updates that arrive before Init also write the
        /// kit rows.
        /// </summary>
        private bool _isOneKit;
        /// <summary>
        /// Single group shared by every setter below; its rows are addressed by DmsRS resource
        /// strings.
        /// </summary>
        private readonly GroupValueWithStateViewModel _groupValue = new GroupValueWithStateViewModel();
        private bool _beepControlEnabled;
        /// <summary>
        /// Starts true so it is the opposite of _beepControlEnabled, which starts false.
        /// </summary>
        private bool _beepControlDisabled = true;
        private bool _beepOff;

        public ComplexStatusViewModel()
        {

            _groupValue.DisplayName = DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_DisplayName;
            // Marks the four rows used by both card layouts as Unknown; the kit rows are first set
            // in Init.
            _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_DeviceRank]
                .Set(StateEnum.Unknown);
            _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Link].Set(StateEnum.Unknown);
            _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Mode].Set(StateEnum.Unknown);
            _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState].Set(StateEnum.Unknown);
        }

        public GroupValueWithStateViewModel Content
        {
            get { return _groupValue; }
        }
        public bool IsOneKit
        {
            get { return _isOneKit; }
            set
            {
                if (value == _isOneKit)
                    return;
                _isOneKit = value;
                NotifyOfPropertyChange(() => IsOneKit);
            }
        }


        /// <summary>
        /// Rows are updated in a fixed order: link, device rank, mode, complex state, then kit
        /// ranks. An unrecognized enum value throws, and the rows after it keep their previous
        /// values for this update.
        /// </summary>
        public void OnNext(ObjectArgs value)
        {
            switch (value.Link)
            {
                // Example: Offline sets the offline text with Error, Online_OK sets Normal, and
                // Online_Error sets Warning.
                case ELinkStateEnum.Offline:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Link]
                        .Set(DmsRS.ComplexStatusViewModel_LinkState_Offline, StateEnum.Error);
                    break;
                case ELinkStateEnum.Online_OK:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Link].Set(StateEnum.Normal);
                    break;
                case ELinkStateEnum.Online_Error:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Link].Set(StateEnum.Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }


            InternalSet(_groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_DeviceRank],
                value.Device_rank);
            InternalSet(value.Mode);
            InternalSet(value.Kit1_state, value.Kit2_state,value.State);
            // One-kit cards have no kit rows, so their ranks are skipped.
            if (!IsOneKit)
            {
                InternalSet(_groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Kit1],
                    value.Kit1_rank);
                InternalSet(_groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Kit2],
                    value.Kit2_rank);
            }
        }

        /// <summary>
        /// Ok maps to Normal, Warning to Warning, NotConnected to Unknown and Fault to Error. This
        /// is milder than EnvironmentViewModel, which turns every rating other than Ok into Error.
        /// </summary>
        private void InternalSet(ValueWithStateViewModel valueWithStateViewModel, EDMRatingEnum rating)
        {
            switch (rating)
            {
                case EDMRatingEnum.Ok:
                    valueWithStateViewModel.Set(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    valueWithStateViewModel.Set(StateEnum.Warning);
                    break;
                case EDMRatingEnum.NotConnected:
                    valueWithStateViewModel.Set(StateEnum.Unknown);
                    break;
                case EDMRatingEnum.Fault:
                    valueWithStateViewModel.Set(StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
            }
        }

        /// <summary>
        /// Off and the turning-on and turning-off states each set a fixed text; for On, the text
        /// names the kit that is on.
        /// </summary>
        private void InternalSet(EKitStateEnum kit1, EKitStateEnum kit2, EComplexStateEnum state)
        {
            switch (state)
            {
                case EComplexStateEnum.Off:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                        .Set(DmsRS.ComplexStatusViewModel_InternalSet_Off, StateEnum.Normal); break;
                case EComplexStateEnum.On:

                    // If both kits are On, the Kit2 text overwrites the Kit1 text. If neither is
                    // On, the row keeps whatever it showed before.
                    if(kit1 == EKitStateEnum.On)
                        _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                            .Set(DmsRS.ComplexStatusViewModel_InternalSet_Kit1, StateEnum.Normal);
                    if (kit2 == EKitStateEnum.On)
                        _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                            .Set(DmsRS.ComplexStatusViewModel_InternalSet_Kit2, StateEnum.Normal);
                    break;
                case EComplexStateEnum.TurningON1:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                        .Set(DmsRS.ComplexStatusViewModel_InternalSet_TurningOn1, StateEnum.Warning);
                    break;
                case EComplexStateEnum.TurningON2:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                        .Set(DmsRS.ComplexStatusViewModel_InternalSet_TurningOn2, StateEnum.Warning);
                    break;
                case EComplexStateEnum.Turning_off:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_ComplexState]
                        .Set(DmsRS.ComplexStatusViewModel_InternalSet_TurningOff, StateEnum.Warning);
                    break;
                    default:
                    throw new ArgumentOutOfRangeException(nameof(state), state, null);
            }
        }

        private void InternalSet(EMode2Enum mode)
        {
            switch (mode)
            {
                // Example: RC shows its text as Normal, while LC shows its text as Warning.
                case EMode2Enum.RC:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Mode]
                    .Set(DmsRS.ComplexStatusViewModel_InternalSet_RC, StateEnum.Normal);
                    break;
                case EMode2Enum.LC:
                    _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Mode]
                   .Set(DmsRS.ComplexStatusViewModel_InternalSet_LC, StateEnum.Warning);
                    break;
                default: throw new ArgumentOutOfRangeException(nameof(mode), mode, null);
            }
        }
        /// <summary>
        /// Setting this also flips BeepControlDisabled, so bindings to the two flags always see
        /// opposite values; the Disabled change is raised before this one.
        /// </summary>
        public bool BeepControlEnabled
        {
            get { return _beepControlEnabled; }
            set
            {
                if (value.Equals(_beepControlEnabled)) return;
                _beepControlEnabled = value;
                BeepControlDisabled = !value;
                NotifyOfPropertyChange(() => BeepControlEnabled);
            }
        }

       
        public bool BeepControlDisabled
        {
            get { return _beepControlDisabled; }
            set
            {
                if (value == _beepControlDisabled) return;
                _beepControlDisabled = value;
                NotifyOfPropertyChange(() => BeepControlDisabled);
            }
        }

        /// <summary>
        /// Independent flag with change notification; nothing here ties it to the other beep flags.
        /// </summary>
        public bool BeepOff
        {
            get { return _beepOff; }
            set
            {
                if (value == _beepOff) return;
                _beepOff = value;
                NotifyOfPropertyChange(() => BeepOff);
            }
        }
        /// <summary>
        /// Goes through the setter, so BeepControlDisabled and both change notifications follow the
        /// toggle.
        /// </summary>
        public void SwitchSound()
        {
            BeepControlEnabled = !BeepControlEnabled;
        }

        private ComplexStatus _prevState;
        /// <summary>
        /// The first call only stores the status as a baseline. Later calls compare its Rating with
        /// the previous one: any change re-enables beeping, and a current rating other than Ok or
        /// Warning beeps while beeping is enabled. Example: the previous rating is Ok, beeping was
        /// switched off through SwitchSound, and the current rating is neither Ok nor Warning; the
        /// change turns beeping back on and Console.Beep sounds.
        /// </summary>
        private void BeepControl(ComplexStatus complexStatus)
        {
            if (_prevState == null)
            {
                _prevState = complexStatus;
                return;
            }

            var prevRaiting = _prevState.Rating;
            var curRaiting = complexStatus.Rating;
            if (curRaiting != prevRaiting)
            {
                BeepControlEnabled = true;
            }

            if (curRaiting != RatingEnum.Ok && curRaiting != RatingEnum.Warning && BeepControlEnabled)
            {
                Console.Beep();
            }

            // Stored after the checks so that the next call compares against this status.
            _prevState = complexStatus;
        }

        

        /// <summary>
        /// A failed stream is handled the same way as a completed one: the group is reset through
        /// SetToUnknown.
        /// </summary>
        public void OnError(Exception error)
        {
            _groupValue.SetToUnknown(null);
        }
        public void OnCompleted()
        {
            _groupValue.SetToUnknown(null);
        }

        /// <summary>
        /// Only a real close resets the rows; a plain deactivation keeps the last values.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                _groupValue.SetToUnknown(null);
            }
            base.OnDeactivate(close);
        }
        /// <summary>
        /// A null card counts as two-kit. For two-kit cards the Kit1 and Kit2 rows start Unknown
        /// until OnNext fills them; for one-kit cards they are never set.
        /// </summary>
        public void Init(Card card)
        {
            IsOneKit = card != null && card.Kits == EReserveCapsEnum.One;

            if (!IsOneKit)
            {
                _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Kit1].Set(StateEnum.Unknown);
                _groupValue[DmsRS.ComplexStatusViewModel_ComplexStatusViewModel_Kit2].Set(StateEnum.Unknown);
            }
        }
    }
}

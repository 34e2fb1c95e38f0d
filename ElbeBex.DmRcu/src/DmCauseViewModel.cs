/*
 * Turns device readings pushed through IObserver<T> into CauseViewModel state. Each OnNext
 * overload records the current State as PrevState, maps the incoming enum or argument to a
 * StateEnum and a text, and then bubbles an ItemStateChangedEvent. The first mapped reading after
 * construction, or after a controller-missed reset, always bubbles; later readings bubble only
 * when the StateEnum moved, so repeated equal readings stay quiet. The environment-sensor
 * overloads share a controller-missed branch that forces Normal and re-arms the first-reading
 * flag, and they ignore invalid readings.
 */
using System;
using System.Linq.Expressions;
using CommonKit;
using Net.Services.DmV4;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    public class DmCauseViewModel : CauseViewModel , IObserver<EDMRatingEnum>, IObserver<EnvLightSensorArgs>,
        IObserver<EMode2Enum>, IObserver<ELinkStateEnum>, IObserver<DeviceTypeMismathArg>, IObserver<ComplexStateArgs>, IObserver<EnvSensorArgs>,
        IObserver<EnvSmokeSensorArgs>, IObserver<EnvMovementSensorArgs>
    {
        /// <summary>
        /// The tile must be non-null because its Id is read; tile Id "T3" with id "link" gives Id
        /// "T3.link". Both State and PrevState start as Unknown, and the text is Unknown's
        /// localized name.
        /// </summary>
        public DmCauseViewModel(TileViewModel tile, string id, string displayName)
        {
            DisplayName = displayName;
            DependentTile = tile;
            Id = DependentTile.Id + "." + id;
            SetState(StateEnum.Unknown);
            PrevState = StateEnum.Unknown;
        }

        /// <summary>
        /// Stays true until a reading has bubbled. The sensor overloads set it back to true when
        /// the controller goes missing, so the next valid reading bubbles even if its state equals
        /// the current one.
        /// </summary>
        private bool _isFirstStateChanged = true;
        public void OnNext(EDMRatingEnum value)
        {
            // PrevState holds the state before this reading; it is used in the comparison below
            // and is visible to receivers of the bubbled event.
            PrevState = State;
            switch (value)
            {
                case EDMRatingEnum.None:
                    SetState(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    SetState(StateEnum.Warning);
                    break;
                case EDMRatingEnum.ServiceRequired:
                    // ServiceRequired maps to Unknown here, not to Warning or Error.
                    SetState(StateEnum.Unknown);
                    break;
                case EDMRatingEnum.Alarm:
                    SetState(StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
            // Example: a first reading of None bubbles; a later None while already Normal stays
            // quiet; a later Alarm bubbles because the state goes from Normal to Error.
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                // Only the StateEnum is compared, so a change of text alone under the same state
                // does not bubble.
                if (State!=PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(EMode2Enum value)
        {
            PrevState = State;
            switch (value)
            {
                case EMode2Enum.Standart:
                    // Standart maps to Normal and Microphonic maps to Warning, each with its own
                    // localized resource text.
                    SetState(DmsRS.DmCauseViewModel_OnNext_Кс, StateEnum.Normal);
                    break;
                case EMode2Enum.Microphonic:
                    SetState(DmsRS.DmCauseViewModel_OnNext_LC, StateEnum.Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(ELinkStateEnum value)
        {
            PrevState = State;
            switch (value)
            {
                case ELinkStateEnum.NotConnected:
                    // Only NotConnected carries a custom text; the two link-quality cases use the
                    // state's localized name.
                    SetState(DmsRS.DmCauseViewModel_OnNext_Disconnected, StateEnum.Error);
                    break;
                case ELinkStateEnum.NormalLinkQuality:
                    SetState(StateEnum.Normal);
                    break;
                case ELinkStateEnum.BadLinkQuality:
                    SetState(StateEnum.Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(DeviceTypeMismathArg value)
        {
            PrevState = State;
            // A mismatch gives Error, and anything else gives Normal, each with its own resource
            // text.
            if (value.IsMismath==true)
                SetState(DmsRS.DmCauseViewModel_OnNext_DoesNotMatch, StateEnum.Error);
            else
                SetState(DmsRS.DmCauseViewModel_OnNext_Equals, StateEnum.Normal);

            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(ComplexStateArgs value)
        {
            PrevState = State;
            switch (value.State)
            {
                case EComplexStateEnum.Off:
                    SetState(DmsRS.DmCauseViewModel_OnNext_Off, StateEnum.Normal);
                    break;
                case EComplexStateEnum.OnOrBy1Kit:
                    // If both kits are On, Kit2's text wins because it is set last. If neither kit
                    // is On, State and StateString stay as they were, so nothing bubbles unless
                    // this is the first reading.
                    if (value.Kit1State == EKitStateEnum.On)
                        SetState(DmsRS.DmCauseViewModel_OnNext_Kit1, StateEnum.Normal);
                    if (value.Kit2State == EKitStateEnum.On)
                        SetState(DmsRS.DmCauseViewModel_OnNext_Kit2, StateEnum.Normal);
                    break;
                case EComplexStateEnum.TurningOn1:
                    SetState(DmsRS.DmCauseViewModel_OnNext_TurningOn1, StateEnum.Warning);
                    break;
                case EComplexStateEnum.TurningOn2:
                    SetState(DmsRS.DmCauseViewModel_OnNext_TurningOn2, StateEnum.Warning);
                    break;
                case EComplexStateEnum.TurningOff:
                    SetState(DmsRS.DmCauseViewModel_OnNext_TurningOff, StateEnum.Warning);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value.State), value.State, null);
            }

            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(EnvSensorArgs value)
        {
            // PrevState is assigned before the early returns below, so an ignored reading leaves
            // PrevState equal to State.
            PrevState = State;
            // A missing controller is ignored if nothing has bubbled since construction or the
            // last reset. Otherwise the cause drops to Normal, bubbles only if it was not already
            // Normal, and re-arms the first-reading flag so that the next valid reading bubbles
            // unconditionally.
            if (value.IsControllerMissed)
            {
                if (_isFirstStateChanged)
                    return;
                SetState(StateEnum.Normal);
                if (PrevState != StateEnum.Normal)
                    Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = true;
                return;
            }
            // An invalid reading changes nothing and bubbles nothing.
            if (!value.IsValid) return;
            switch (value.SensorState)
            {
                case EDMRatingEnum.None:
                    SetState(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    // For this sensor every rating other than None, Warning included, maps to
                    // Error with the state's own name as the text.
                    SetState(StateEnum.Error);
                    break;
                case EDMRatingEnum.ServiceRequired:
                    SetState(StateEnum.Error);
                    break;
                case EDMRatingEnum.Alarm:
                    SetState(StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(EnvSmokeSensorArgs value)
        {
            PrevState = State;
            if (value.IsControllerMissed)
            {
                if (_isFirstStateChanged)
                    return;
                SetState(StateEnum.Normal);
                if (PrevState != StateEnum.Normal)
                    Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = true;
                return;
            }
            if (!value.IsValid) return;
            switch (value.SensorState)
            {
                case EDMRatingEnum.None:
                    SetState(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    // For smoke, any rating other than None becomes Error with the fire text.
                    SetState(DmsRS.DmCauseViewModel_OnNext_Fire, StateEnum.Error);
                    break;
                case EDMRatingEnum.ServiceRequired:
                    SetState(DmsRS.DmCauseViewModel_OnNext_Fire, StateEnum.Error);
                    break;
                case EDMRatingEnum.Alarm:
                    SetState(DmsRS.DmCauseViewModel_OnNext_Fire, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(EnvMovementSensorArgs value)
        {
            PrevState = State;
            if (value.IsControllerMissed)
            {
                if (_isFirstStateChanged)
                    return;
                SetState(StateEnum.Normal);
                if (PrevState != StateEnum.Normal)
                    Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = true;
                return;
            }
            if (!value.IsValid) return;
            switch (value.SensorState)
            {
                case EDMRatingEnum.None:
                    SetState(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    // For movement, any rating other than None becomes Error with the break-in
                    // text.
                    SetState(DmsRS.DmCauseViewModel_OnNext_BreakIn, StateEnum.Error);
                    break;
                case EDMRatingEnum.ServiceRequired:
                    SetState(DmsRS.DmCauseViewModel_OnNext_BreakIn, StateEnum.Error);
                    break;
                case EDMRatingEnum.Alarm:
                    SetState(DmsRS.DmCauseViewModel_OnNext_BreakIn, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnNext(EnvLightSensorArgs value)
        {
            PrevState = State;
            if (value.IsControllerMissed)
            {
                if (_isFirstStateChanged)
                    return;
                SetState(StateEnum.Normal);
                if (PrevState!=StateEnum.Normal)
                    Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = true;
                return;
            }
            if (!value.IsValid) return;
            switch (value.SensorState)
            {
                // Both normal light ratings, on or off, map to Normal; the two out-of-range
                // ratings map to Error, and each of the four has its own text.
                case ELightRatingEnum.OffNormal:
                    SetState(DmsRS.DmCauseViewModel_OnNext_Off_Normal, StateEnum.Normal);
                    break;
                case ELightRatingEnum.OnNormal:
                    SetState(DmsRS.DmCauseViewModel_OnNext_OnNormal, StateEnum.Normal);
                    break;
                case ELightRatingEnum.OffLowerMin:
                    SetState(DmsRS.DmCauseViewModel_OnNext_OffError, StateEnum.Error);
                    break;
                case ELightRatingEnum.OnHigherMax:
                    SetState(DmsRS.DmCauseViewModel_OnNext_OnError, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(value), value, null);
            }
            if (_isFirstStateChanged)
            {
                Buble(new ItemStateChangedEvent(this));
                _isFirstStateChanged = false;
            }
            else
            {
                if (State != PrevState)
                    Buble(new ItemStateChangedEvent(this));
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

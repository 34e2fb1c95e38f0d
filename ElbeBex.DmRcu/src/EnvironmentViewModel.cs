/*
 * Observes ObjectArgs updates and shows six environment readings as rows of this group view model:
 * two AC units, the smoke, movement and temperature sensors, and the light. Each row gets a state
 * and, in some cases, a text. Every OnNext sets visibility from the controller-missing flag and
 * then rewrites all six rows through mappers that throw on unknown enum values. A stream error or
 * completion resets the group through SetToUnknown.
 */
using System;
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class EnvironmentViewModel : GroupValueWithStateViewModel, IObserver<ObjectArgs>
    {
        public EnvironmentViewModel()
        {
            // All six rows start Unknown, and the group starts visible until the first OnNext
            // arrives.
            DisplayName = DmsRS.EnvironmentViewModel_EnvironmentViewModel_DisplayName;
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_AC1].Set(StateEnum.Unknown);
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_AC2].Set(StateEnum.Unknown);
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_smoke_sensor].Set(StateEnum.Unknown);
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_movement_sensor].Set(StateEnum.Unknown);
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_temp_sensor].Set(StateEnum.Unknown);
            this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_light].Set(StateEnum.Unknown);
            IsVisible = true;
        }

        /// <summary>
        /// Rows are written in a fixed order. An unrecognized enum value throws from its mapper,
        /// and the rows after it keep their previous values for this update.
        /// </summary>
        public void OnNext(ObjectArgs value)
        {
            // A missing controller hides the group, but the rows below are still updated from the
            // same message.
            IsVisible = !value.Enviroment_controller_missed;
            InternalSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_AC1], value.Env_AC1);
            InternalSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_AC2], value.Env_AC2);
            InternalSmokeSensorSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_smoke_sensor],
                value.Env_smoke_sensor);
            InternalMovementSensorSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_movement_sensor],
                value.Env_movement_sensor);
            InternalSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_temp_sensor],
                value.Env_temp_sensor);
            InternalSet(this[DmsRS.EnvironmentViewModel_EnvironmentViewModel_Env_light],
                value.Env_light);
        }
        /// <summary>
        /// Only Ok becomes Normal; Warning, NotConnected and Fault all become Error. For example,
        /// an AC1 rating of Warning shows as Error here, whereas ComplexStatusViewModel maps it to
        /// Warning.
        /// </summary>
        private void InternalSet(ValueWithStateViewModel valueWithStateViewModel, EDMRatingEnum rating)
        {
            switch (rating)
            {
                case EDMRatingEnum.Ok:
                    valueWithStateViewModel.Set(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    valueWithStateViewModel.Set(StateEnum.Error);
                    break;
                case EDMRatingEnum.NotConnected:
                    valueWithStateViewModel.Set(StateEnum.Error);
                    break;
                case EDMRatingEnum.Fault:
                    valueWithStateViewModel.Set(StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
            }
        }
        /// <summary>
        /// Each light value sets both a text and a state; the two Error variants map to Error
        /// whether the light is on or off.
        /// </summary>
        private void InternalSet(ValueWithStateViewModel valueWithStateViewModel, ELightRatingEnum rating)
        {
            switch (rating)
            {
                case ELightRatingEnum.Off__Normal:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSet_Off__Normal, StateEnum.Normal);
                    break;
                case ELightRatingEnum.ON__Normal:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSet_On__Normal, StateEnum.Normal);
                    break;
                case ELightRatingEnum.Off__Error:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSet_Off__Error, StateEnum.Error);
                    break;
                case ELightRatingEnum.ON__Error:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSet_On__Error, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
            }
        }

        /// <summary>
        /// Ok sets Normal without passing a text. Any other known rating shows the fire-error text
        /// with Error.
        /// </summary>
        private void InternalSmokeSensorSet(ValueWithStateViewModel valueWithStateViewModel, EDMRatingEnum rating)
        {
            switch (rating)
            {
                case EDMRatingEnum.Ok:
                    valueWithStateViewModel.Set(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSmokeSensorSet_FireError, StateEnum.Error);
                    break;
                case EDMRatingEnum.NotConnected:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSmokeSensorSet_FireError, StateEnum.Error);
                    break;
                case EDMRatingEnum.Fault:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalSmokeSensorSet_FireError, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
            }
        }

        /// <summary>
        /// Follows the smoke-sensor scheme: Ok sets Normal, while Warning, NotConnected or Fault
        /// show the breaking-error text with Error.
        /// </summary>
        private void InternalMovementSensorSet(ValueWithStateViewModel valueWithStateViewModel, EDMRatingEnum rating)
        {
            switch (rating)
            {
                case EDMRatingEnum.Ok:
                    valueWithStateViewModel.Set(StateEnum.Normal);
                    break;
                case EDMRatingEnum.Warning:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalMovementSensorSet_BreakingError, StateEnum.Error);
                    break;
                case EDMRatingEnum.NotConnected:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalMovementSensorSet_BreakingError, StateEnum.Error);
                    break;
                case EDMRatingEnum.Fault:
                    valueWithStateViewModel.Set(DmsRS.EnvironmentViewModel_InternalMovementSensorSet_BreakingError, StateEnum.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(rating), rating, null);
            }
        }
        /// <summary>
        /// A failed stream is handled the same way as a completed one, by resetting the group
        /// through SetToUnknown.
        /// </summary>
        public void OnError(Exception error)
        {
            SetToUnknown(null);
        }
        public void OnCompleted()
        {
            SetToUnknown(null);
        }
    }
}

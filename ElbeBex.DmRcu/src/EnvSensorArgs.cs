/*
 * Four argument classes, each carrying a sensor rating, a flag for a missing controller and a
 * validity flag, all filled by the constructor. Three of them use EDMRatingEnum, and the light
 * variant uses ELightRatingEnum.
 */
using Net.Services.DmV4;

namespace ElbeBex.DmRcu
{
    public class EnvSensorArgs
    {
        public EnvSensorArgs(bool isControllerMissed, EDMRatingEnum sensorState, bool isValid)
        {
            IsControllerMissed = isControllerMissed;
            IsValid = isValid;
            SensorState = sensorState;
        }

        public EDMRatingEnum SensorState { get; }
        public bool IsControllerMissed { get; }
        public bool IsValid { get; }
    }

    public class EnvSmokeSensorArgs
    {
        public EnvSmokeSensorArgs(bool isControllerMissed, EDMRatingEnum sensorState, bool isValid)
        {
            IsControllerMissed = isControllerMissed;
            IsValid = isValid;
            SensorState = sensorState;
        }

        public EDMRatingEnum SensorState { get; }
        public bool IsControllerMissed { get; }
        public bool IsValid { get; }
    }

    public class EnvMovementSensorArgs
    {
        public EnvMovementSensorArgs(bool isControllerMissed, EDMRatingEnum sensorState, bool isValid)
        {
            IsControllerMissed = isControllerMissed;
            IsValid = isValid;
            SensorState = sensorState;
        }

        public EDMRatingEnum SensorState { get; }
        public bool IsControllerMissed { get; }
        public bool IsValid { get; }
    }
    public class EnvLightSensorArgs
    {
        public EnvLightSensorArgs(bool isControllerMissed, ELightRatingEnum sensorState, bool isValid)
        {
            IsControllerMissed = isControllerMissed;
            IsValid = isValid;
            SensorState = sensorState;
        }

        /// <summary>
        /// Unlike the other three classes, SensorState and IsControllerMissed have public setters
        /// here and can change after construction, while IsValid stays get-only.
        /// </summary>
        public ELightRatingEnum SensorState { get; set; }
        public bool IsControllerMissed {get;set;}
        public bool IsValid { get; }
    }
}

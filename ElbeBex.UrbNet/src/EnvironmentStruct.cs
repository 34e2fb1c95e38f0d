/*
 * Reads environment readings from an Instance: a valid flag and the temperature come from the
 * value itself, then six alarm and sensor flags from the nested status instance by item name.
 * Every property takes part in value equality and hashing, and ToString renders the object as JSON
 * through Json.NET.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;

namespace ElbeBex.UrbNet
{
    public class EnvironmentStruct : IUrbDeserializable
    {
        public bool IsValid { get; private set; }
        public long Temperature { get; private set; }
        public bool AcFail1 { get; private set; }
        public bool AcFail2 { get; private set; }
        public bool SmokeSensor { get; private set; }
        public bool MovementSensor { get; private set; }
        public bool LightBarrierFailed { get; private set; }
        public bool LightBarrierEnable { get; private set; }

        protected bool Equals(EnvironmentStruct other)
        {
            // Temperature is compared with == on long and the flags with bool Equals, so two
            // objects are equal only if all eight properties match.
            return IsValid.Equals(other.IsValid) && Temperature == other.Temperature && AcFail1.Equals(other.AcFail1) && AcFail2.Equals(other.AcFail2) && SmokeSensor.Equals(other.SmokeSensor) && MovementSensor.Equals(other.MovementSensor) && LightBarrierFailed.Equals(other.LightBarrierFailed) && LightBarrierEnable.Equals(other.LightBarrierEnable);
        }

        public override int GetHashCode()
        {
            // unchecked lets the repeated multiply by 397 wrap on overflow rather than throw under
            // checked arithmetic.
            unchecked
            {
                var hashCode = IsValid.GetHashCode();
                hashCode = (hashCode*397) ^ Temperature.GetHashCode();
                hashCode = (hashCode*397) ^ AcFail1.GetHashCode();
                hashCode = (hashCode*397) ^ AcFail2.GetHashCode();
                hashCode = (hashCode*397) ^ SmokeSensor.GetHashCode();
                hashCode = (hashCode*397) ^ MovementSensor.GetHashCode();
                hashCode = (hashCode*397) ^ LightBarrierFailed.GetHashCode();
                hashCode = (hashCode*397) ^ LightBarrierEnable.GetHashCode();
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((EnvironmentStruct) obj);
        }

        public void DeserializeFrom(Instance inst)
        {
            // valid is cast to int and any nonzero value counts as true (1 gives true, 0 gives
            // false). The same rule applies to each status flag below.
            IsValid = (int)inst.Value.valid != 0;
            Temperature = inst.Value.temperature;

            // The status member is taken as an Instance, and each flag is then looked up in it by
            // exact name with getItem.
            Instance environment = inst.Value.status;
            AcFail1 = (int)environment.getItem("esACFail1").Value != 0;
            AcFail2 = (int)environment.getItem("esACFail2").Value != 0;
            SmokeSensor = (int)environment.getItem("esSmokeSensor").Value != 0;
            MovementSensor = (int)environment.getItem("esMovementSensor").Value != 0;
            LightBarrierFailed = (int)environment.getItem("esLightBarrierFailed").Value != 0;
            LightBarrierEnable = (int)environment.getItem("esLightBarrierEnable").Value != 0;
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}

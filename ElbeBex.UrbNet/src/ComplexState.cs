/*
 * Turns a string value from a deserialized Instance into a ComplexStateEnum held in Value. It also
 * gives the object value equality, so two objects read from the same string compare equal and hash
 * alike.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class ComplexState : IUrbDeserializable
    {
        public ComplexStateEnum Value { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            // The value is cast to string and matched exactly, case included. Any other string
            // throws ArgumentOutOfRangeException naming "inst" and leaves Value as it was.
            switch ((string)inst.Value)
            {
                case "csOff":
                    Value = ComplexStateEnum.Off;
                    break;
                case "csOn":
                    Value = ComplexStateEnum.On;
                    break;
                case "csOn1Action":
                    Value = ComplexStateEnum.On1Action;
                    break;
                case "csOn2Action":
                    Value = ComplexStateEnum.On2Action;
                    break;
                case "csOffAction":
                    Value = ComplexStateEnum.OffAction;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("inst");
            }
        }

        protected bool Equals(ComplexState other)
        {
            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // This is an exact runtime type check, so a derived instance never equals a base one,
            // even with the same Value.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ComplexState) obj);
        }
    }
}

/*
 * Maps a kit state string from an Instance to KitStateEnum in Value, with equality and hashing
 * based on that value alone.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class KitState : IUrbDeserializable
    {
        protected bool Equals(KitState other)
        {
            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public KitStateEnum Value { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            // Only the three exact strings listed are accepted. Anything else throws
            // ArgumentOutOfRangeException naming "inst" and keeps the previous Value.
            switch ((string)inst.Value)
            {
                case "ksOff":
                    Value = KitStateEnum.Off;
                    break;
                case "ksActive":
                    Value = KitStateEnum.Active;
                    break;
                case "ksReserve":
                    Value = KitStateEnum.Reserve;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("inst");
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type match is required, so a subclass instance never compares equal to a
            // KitState.
            if (obj.GetType() != this.GetType()) return false;
            return Equals((KitState) obj);
        }
    }
}

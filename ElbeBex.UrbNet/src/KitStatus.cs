/*
 * Pairs a rating with a kit state read from one protocol instance. DeserializeFrom builds both
 * parts fresh from the instance's rating and state values, and equality and hashing combine the
 * two so that statuses compare by content.
 */
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class KitStatus : IUrbDeserializable
    {
        public Raitng Raiting { get; private set; }
        public KitState State { get; private set; }

        protected bool Equals(KitStatus other)
        {
            // The static object.Equals is used, so two null parts count as equal.
            return Equals(Raiting, other.Raiting) && Equals(State, other.State);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // A null part hashes as 0, and multiplying the first hash by 397 before the XOR
                // keeps the two positions distinct.
                return ((Raiting != null ? Raiting.GetHashCode() : 0) * 397) ^ (State != null ? State.GetHashCode() : 0);
            }
        }

        public void DeserializeFrom(Instance inst)
        {
            Raiting = new Raitng();
            Raiting.DeserializeFrom(inst.Value.rating);
            State = new KitState();
            State.DeserializeFrom(inst.Value.state);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((KitStatus)obj);
        }
    }
}

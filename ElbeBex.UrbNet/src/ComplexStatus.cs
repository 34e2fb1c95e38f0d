/*
 * Builds a composite status from one Instance by creating each child object and calling its
 * DeserializeFrom on the matching named item ("rating", "state", "mode", "kit1", "kit2",
 * "supply1", "supply2", "env"). The RC flag is read straight off the instance value. Equality and
 * hashing cover every property and hand each child to its own overrides. ToString renders the
 * whole tree as JSON through Json.NET.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;

namespace ElbeBex.UrbNet
{
    public class ComplexStatus : IUrbDeserializable
    {
        public bool IsValid { get; private set; }
        public Raitng Raiting { get; private set; }
        public ComplexState State { get; private set; }
        public Mode Mode { get; private set; }
        public KitStatus Kit1 { get; private set; }
        public KitStatus Kit2 { get; private set; }
        public bool Rc { get; private set; }
        public SuplyStruct Suply1 { get; private set; }
        public SuplyStruct Suply2 { get; private set; }
        public EnvironmentStruct Environment { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            // IsValid is set to true before any child is read. If a child throws, the exception
            // propagates and the properties already replaced keep their new values.
            IsValid = true;
            Raiting = new Raitng();
            Raiting.DeserializeFrom(inst.getItem("rating"));

            State = new ComplexState();
            State.DeserializeFrom(inst.getItem("state"));

            Mode = new Mode();
            Mode.DeserializeFrom(inst.getItem("mode"));

            Kit1 = new KitStatus();
            Kit1.DeserializeFrom(inst.getItem("kit1"));

            Kit2 = new KitStatus();
            Kit2.DeserializeFrom(inst.getItem("kit2"));

            // Any nonzero RC counts as true: 0 gives false, while 1 or 5 give true.
            Rc = (int)inst.Value.RC != 0;

            Suply1 = new SuplyStruct();
            Suply1.DeserializeFrom(inst.getItem("supply1"));

            Suply2 = new SuplyStruct();
            Suply2.DeserializeFrom(inst.getItem("supply2"));

            Environment = new EnvironmentStruct();
            Environment.DeserializeFrom(inst.getItem("env"));
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }

        protected bool Equals(ComplexStatus other)
        {
            // The static Equals overload returns true for two nulls and false for exactly one
            // null, and otherwise calls the child's Equals override. Mode is compared through its
            // own instance Equals.
            return  IsValid.Equals(other.IsValid) && Equals(Raiting, other.Raiting) && Equals(State, other.State) && Mode.Equals(other.Mode) && Equals(Kit1, other.Kit1) && Equals(Kit2, other.Kit2) && Rc.Equals(other.Rc) && Equals(Suply1, other.Suply1) && Equals(Suply2, other.Suply2) && Equals(Environment, other.Environment);
        }

        public override int GetHashCode()
        {
            // The repeated multiply by 397 and XOR can overflow, and unchecked makes it wrap
            // instead of throwing under checked arithmetic. Null children contribute 0.
            unchecked
            {
                var hashCode = IsValid.GetHashCode();
                hashCode = (hashCode*397) ^ (Raiting != null ? Raiting.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (State != null ? State.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Mode.GetHashCode();
                hashCode = (hashCode*397) ^ (Kit1 != null ? Kit1.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Kit2 != null ? Kit2.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ Rc.GetHashCode();
                hashCode = (hashCode*397) ^ (Suply1 != null ? Suply1.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Suply2 != null ? Suply2.GetHashCode() : 0);
                hashCode = (hashCode*397) ^ (Environment != null ? Environment.GetHashCode() : 0);
                return hashCode;
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((ComplexStatus) obj);
        }
    }
}

/*
 * Holds power-supply flags read from a protocol instance. DeserializeFrom reads five named integer
 * items and sets each flag to whether its item is nonzero. Equality and hashing cover all five
 * flags, and ToString renders the object as JSON through Newtonsoft.
 */
using Tormeno.Net.Desc;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ElbeBex.UrbNet
{
    public class SuplyStruct : IUrbDeserializable
    {
        public bool IsValid { get; private set; }
        public bool AcFail { get; private set; }
        public bool BatteryLow { get; private set; }
        public bool DcLow { get; private set; }
        public bool V24 { get; private set; }

        protected bool Equals(SuplyStruct other)
        {
            return IsValid.Equals(other.IsValid)
                    && AcFail.Equals(other.AcFail)
                    && BatteryLow.Equals(other.BatteryLow)
                    && DcLow.Equals(other.DcLow)
                    && V24.Equals(other.V24);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Folds the five flags in turn with multiply-by-397 and XOR, with overflow
                // wrapping under unchecked, so objects that are equal under Equals get the same
                // hash.
                int hashCode = IsValid.GetHashCode();
                hashCode = (hashCode * 397) ^ AcFail.GetHashCode();
                hashCode = (hashCode * 397) ^ BatteryLow.GetHashCode();
                hashCode = (hashCode * 397) ^ DcLow.GetHashCode();
                hashCode = (hashCode * 397) ^ V24.GetHashCode();
                return hashCode;
            }
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((SuplyStruct)obj);
        }
        public void DeserializeFrom(Instance inst)
        {
            // Any nonzero value counts as set: for example, ssACFail of 1 or 2 gives AcFail true,
            // and 0 gives false.
            IsValid = (int)inst.getItem("ssValid").Value != 0;
            AcFail = (int)inst.getItem("ssACFail").Value != 0;
            BatteryLow = (int)inst.getItem("ssBatteryLow").Value != 0;
            DcLow = (int)inst.getItem("ssDCLow").Value != 0;
            V24 = (int)inst.getItem("ss24V").Value != 0;
        }

        public override string ToString()
        {
            // Newtonsoft serialises the public getters, so the output holds IsValid, AcFail,
            // BatteryLow, DcLow and V24.
            return JsonConvert.SerializeObject(this);
        }
    }
}

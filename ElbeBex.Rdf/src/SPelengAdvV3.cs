/*
 * Typed view over a description Instance. The "peleng" item is wrapped lazily as an APelengListV3.
 * Four enum-valued fields are read and written by looking up a named item, casting it to
 * EnumInstance and converting it through the matching helper class. Only the list wrapper is
 * cached, so every enum read reflects the instance's current names. Equality, hashing and text
 * delegate to the instance, and Clone wraps a clone of it.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public class SPelengAdvV3 : ISPelengAdvV3, IEquatable<SPelengAdvV3>
    {
        private readonly Instance _instance;
        /// <summary>
        /// Built on the first Peleng access and reused afterwards; it keeps the item object found
        /// at that first lookup.
        /// </summary>
        private APelengListV3 _Peleng;

        public SPelengAdvV3(Instance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _instance = instance;
        }

        public Instance GetInstance()
        {
            return _instance;
        }

        /// <summary>
        /// The cached list wrapper is not carried over; the copy builds its own from the cloned
        /// instance on first access.
        /// </summary>
        public ISPelengAdvV3 Clone()
        {
            return new SPelengAdvV3(_instance.clone());
        }

        public override string ToString()
        {
            return _instance.ToString();
        }

        public override int GetHashCode()
        {
            return _instance.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SPelengAdvV3) obj);
        }

        public bool Equals(SPelengAdvV3 other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            return _instance.Equals(other._instance);
        }

        #region ISPelengAdvV3 Members

        public IAPelengListV3 Peleng
        {
            // When getItem returns null, the APelengListV3 constructor throws
            // ArgumentNullException and nothing is cached.
            get { return _Peleng ?? (_Peleng = new APelengListV3(_instance.getItem("peleng"))); }
        }

        public EAlarmStateEnum IntegralEvaluation
        {
            // The cast throws InvalidCastException when the item is not an EnumInstance, and an
            // unknown name throws from the helper.
            get { return EAlarmStateHelper.DeserializeFrom((EnumInstance)_instance.getItem("integralEvaluation")); }
            set { EAlarmStateHelper.SerializeTo((EnumInstance)_instance.getItem("integralEvaluation"), value); }
        }

        public ESwitchStateEnum SwitchState
        {
            get { return ESwitchStateHelper.DeserializeFrom((EnumInstance)_instance.getItem("switchState")); }
            set { ESwitchStateHelper.SerializeTo((EnumInstance)_instance.getItem("switchState"), value); }
        }

        public EUrbMuDuEnum MuDu
        {
            // The item key is "MuDu", capitalized unlike the other keys.
            get { return EUrbMuDuHelper.DeserializeFrom((EnumInstance)_instance.getItem("MuDu")); }
            set { EUrbMuDuHelper.SerializeTo((EnumInstance)_instance.getItem("MuDu"), value); }
        }


        public SelfControlStateEnum SelfControlState
        {
            // Uses SelfControlStateHelper, which accepts only "notRunning" and "running".
            get { return SelfControlStateHelper.DeserializeFrom((EnumInstance) _instance.getItem("selfControlState")); }
            set { SelfControlStateHelper.SerializeTo((EnumInstance)_instance.getItem("selfControlState"),value); }
        }

        #endregion

        public static bool operator ==(SPelengAdvV3 left, SPelengAdvV3 right)
        {
            // The static object.Equals handles nulls, so two nulls compare equal and null versus
            // an instance does not.
            return Equals(left, right);
        }

        public static bool operator !=(SPelengAdvV3 left, SPelengAdvV3 right)
        {
            return !Equals(left, right);
        }
    }
}

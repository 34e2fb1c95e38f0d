/*
 * Wraps a description-library Instance as a list of slices. Length reads the instance's item count
 * and, when set, casts the instance to ArrayInstance. The indexer wraps each item in a new
 * SPelengSliceV3. Equality, hashing and text all delegate to the wrapped instance, so two wrappers
 * over equal instances compare equal, and Clone wraps a clone of the instance.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public class APelengListV3 : IAPelengListV3, IEquatable<APelengListV3>
    {
        /// <summary>
        /// Never null after construction, and every read and write goes to it, so wrappers sharing
        /// one instance see each other's changes.
        /// </summary>
        private readonly Instance _instance;

        public APelengListV3(Instance instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException("instance");
            }
            _instance = instance;
        }

        public IAPelengListV3 Clone()
        {
            return new APelengListV3(_instance.clone());
        }

        public Instance GetInstance()
        {
            return _instance;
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
            // Requires the exact runtime type, so a subclass object never equals a base-class one
            // even over the same instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }
            return Equals((APelengListV3) obj);
        }

        public bool Equals(APelengListV3 other)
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


        #region IAPelengListV3 Members

        public int Length
        {
            get { return _instance.ItemsCount; }
            // Setting throws InvalidCastException when the wrapped instance is not an
            // ArrayInstance; reading works for any instance.
            set { ((ArrayInstance) _instance).Length = value; }
        }

        public ISPelengSliceV3 this[int index]
        {
            // Each access builds a fresh wrapper, so compare slices with Equals or ==, not by
            // reference.
            get { return new SPelengSliceV3(_instance.getItem(index)); }
        }

        #endregion

        public static bool operator ==(APelengListV3 left, APelengListV3 right)
        {
            // The static object.Equals handles nulls first, so two null operands compare equal.
            return Equals(left, right);
        }

        public static bool operator !=(APelengListV3 left, APelengListV3 right)
        {
            return !Equals(left, right);
        }
    }
}

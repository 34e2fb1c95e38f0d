/*
 * Typed wrapper over a description Instance for one slice. It exposes age, Freq, Peleng and
 * ChannelNumber as 64-bit values read from and written to named IntegerInstance items. Nothing is
 * cached, so every getter and setter goes to the instance, and wrappers over one instance see each
 * other's writes. Equality, hashing and text delegate to the instance, and Clone wraps a clone of
 * it. TargetModel keys its channels by ChannelNumber and builds frames from these slices.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.Rdf
{
    public class SPelengSliceV3 : ISPelengSliceV3, IEquatable<SPelengSliceV3>
    {
        private readonly Instance _instance;

        public SPelengSliceV3(Instance instance)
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

        #region ISPelengSliceV3 Members

        public ISPelengSliceV3 Clone()
        {
            return new SPelengSliceV3(_instance.clone());
        }

        public long Age
        {
            // Each property casts its item to IntegerInstance, and an item of another type throws
            // InvalidCastException on both read and write.
            get { return ((IntegerInstance) _instance.getItem("age")).IntegerValue; }
            set { ((IntegerInstance) _instance.getItem("age")).IntegerValue = value; }
        }

        public long Freq
        {
            get { return ((IntegerInstance) _instance.getItem("freq")).IntegerValue; }
            set { ((IntegerInstance) _instance.getItem("freq")).IntegerValue = value; }
        }

        public long Peleng
        {
            get { return ((IntegerInstance) _instance.getItem("peleng")).IntegerValue; }
            set { ((IntegerInstance) _instance.getItem("peleng")).IntegerValue = value; }
        }

        public long ChannelNumber
        {
            get { return ((IntegerInstance) _instance.getItem("channelNumber")).IntegerValue; }
            // TargetModel looks up only channels 1 to its maximum count, so slices with other
            // channel numbers are ignored there.
            set { ((IntegerInstance) _instance.getItem("channelNumber")).IntegerValue = value; }
        }

        #endregion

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
            // over the same instance.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SPelengSliceV3) obj);
        }

        public bool Equals(SPelengSliceV3 other)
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

        public static bool operator ==(SPelengSliceV3 left, SPelengSliceV3 right)
        {
            // The static object.Equals treats two nulls as equal before calling Equals(object).
            return Equals(left, right);
        }

        public static bool operator !=(SPelengSliceV3 left, SPelengSliceV3 right)
        {
            return !Equals(left, right);
        }
    }
}

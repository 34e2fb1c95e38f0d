/*
 * Maps a protocol rating name to RatingEnum and gives Raitng value equality. DeserializeFrom casts
 * the instance value to string and matches one of five names, and Equals and GetHashCode compare
 * only that enum.
 */
using System;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.UrbNet
{
    public class Raitng : IUrbDeserializable
    {
        protected bool Equals(Raitng other)
        {
            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public RatingEnum Value { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            // KitStatus uses this for the rating part of a kit status.
            switch ((string)inst.Value)
            {
                case "rNone":
                    Value = RatingEnum.None;
                    break;

                case "rOk":
                    Value = RatingEnum.Ok;
                    break;

                case "rWarning":
                    Value = RatingEnum.Warning;
                    break;

                case "rFail":
                    Value = RatingEnum.Fail;
                    break;

                case "rAlarm":
                    Value = RatingEnum.Alarm;
                    break;

                default:
                    // Any other name, null included, throws and leaves Value as it was, so a fresh
                    // Raitng keeps the enum's default.
                    throw new ArgumentOutOfRangeException("inst");
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Raitng)obj);
        }
    }
}

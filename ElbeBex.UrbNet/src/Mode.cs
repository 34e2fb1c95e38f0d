/*
 * Maps a protocol mode name to ModeEnum and gives Mode value equality. DeserializeFrom casts the
 * instance value to string and matches it against four known names, and Equals and GetHashCode
 * rest only on the resulting enum.
 */
using System;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.UrbNet
{
    public class Mode : IUrbDeserializable
    {
        public ModeEnum Value { get; private set; }

        public void DeserializeFrom(Instance inst)
        {
            // These are the same names that RcuDriver.ChangeSettingsMode sends to the device's
            // changeMode method.
            switch ((string)inst.Value)
            {
                case "mRemoteControl":
                    Value = ModeEnum.RemoteControl;
                    break;

                case "mService":
                    Value = ModeEnum.Service;
                    break;

                case "mLocalControl":
                    Value = ModeEnum.LocalControl;
                    break;

                case "mDebug":
                    Value = ModeEnum.Debug;
                    break;

                default:
                    // Any other name, including null, throws and leaves Value as it was, so a
                    // fresh Mode keeps the enum's default.
                    throw new ArgumentOutOfRangeException("inst");
            }
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != this.GetType()) return false;
            return Equals((Mode)obj);
        }

        protected bool Equals(Mode other)
        {
            return Value.Equals(other.Value);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }
    }
}

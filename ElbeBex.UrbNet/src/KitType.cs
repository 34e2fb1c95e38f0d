/*
 * Wraps a kit choice and converts it between a KitTypeEnum value, the integer codes 0 to 3 stored
 * in an Instance, and a profile's eKit value. Each conversion is a switch over four known cases.
 * Anything else throws ArgumentOutOfRangeException, so an unknown code is never accepted or
 * written.
 */
using System;
using Tormeno.Net.Desc;
using Tormeno.Net.Driver.CPX;

namespace ElbeBex.UrbNet
{
    public class KitType : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public KitTypeEnum Value { get; set; }

        public void DeserializeFrom (Instance inst)
        {
            // Codes map in order to Kit1, Kit2, Common and Ignore; a stored 2 gives Common, and
            // SerializeTo writes 2 back, so known codes survive a round trip.
            switch ((int)inst.Value) {
            case 0:
                Value = KitTypeEnum.Kit1;
                break;
            case 1:
                Value = KitTypeEnum.Kit2;
                break;
            case 2:
                Value = KitTypeEnum.Common;
                break;
            case 3:
                Value = KitTypeEnum.Ignore;
                break;
            default:
                throw new ArgumentOutOfRangeException ();
            }
        }

        public void SerializeTo (Instance inst)
        {
            switch (Value) {
            case KitTypeEnum.Kit1:
                inst.Value = 0;
                break;
            case KitTypeEnum.Kit2:
                inst.Value = 1;
                break;
            case KitTypeEnum.Common:
                inst.Value = 2;
                break;
            case KitTypeEnum.Ignore:
                inst.Value = 3;
                break;
            default:
                // Reached by any KitTypeEnum value not listed above, in which case inst.Value is
                // left unchanged.
                throw new ArgumentOutOfRangeException ();
            }
        }

        public void DeserializeFromProfile (eKit kit)
        {
            switch (kit) {
            case eKit.Kit1:
                Value = KitTypeEnum.Kit1;
                break;
            case eKit.Kit2:
                Value = KitTypeEnum.Kit2;
                break;
            case eKit.Common:
                Value = KitTypeEnum.Common;
                break;
            // A profile with Unused maps to Ignore, which is saved as code 3.
            case eKit.Unused:
                Value = KitTypeEnum.Ignore;
                break;
            default:
                throw new ArgumentOutOfRangeException ("kit");
            }
        }
    }
}

/*
 * Converts marker configuration between a dynamic Instance tree and typed properties.
 * MarkerConfigParam reads or writes power, work mode, compatibility and two on/off flags. It hands
 * the two enumerated fields to MarkerWorkMode and MarkerCompatibility, which turn enum names into
 * enum values and back. Reading and writing use the same field names and spellings, so a
 * recognised value written out reads back unchanged.
 */
using System;
using Tormeno.Net.Desc;

namespace ElbeBex.UrbNet
{
    public class MarkerConfigParam : IUrbType,IUrbDeserializable, IUrbSerializable
    {
        public double AvgPower { get; set; }
        public MarkerWorkModeEnum WorkMode { get; set; }
       
        public MarkerCompatibilityEnum Compatibility { get; set; }
        public Boolean Modulation { get; set; }
        public Boolean Manipulation { get; set; }

        /// <summary>
        /// Reads each field through dynamic member access on inst.Value. The mode and compatibility
        /// children go to fresh helper objects, and each helper's Value is then copied into the
        /// matching property.
        /// </summary>
        public void DeserializeFrom(Instance inst)
        {
            AvgPower = inst.Value.wattPower;
            MarkerWorkMode mode = new MarkerWorkMode();
            mode.DeserializeFrom(inst.Value.mode);
            WorkMode = mode.Value;
            MarkerCompatibility compat = new MarkerCompatibility();
            compat.DeserializeFrom(inst.Value.compatibility);
            Compatibility = compat.Value;
            // Only the exact string "On" gives true. "Off", any other text, or a null value gives
            // false.
            Modulation = (string)inst.Value.modul_Off == "On" ? true : false;
            Manipulation = (string)inst.Value.manip_Off == "On" ? true : false;
        }

        /// <summary>
        /// Writes into the existing instance. The mode and compatibility children must already be
        /// present in inst.Value, because the helpers write their names into them rather than
        /// creating them.
        /// </summary>
        public void SerializeTo(Instance inst)
        {

            inst.Value.wattPower = AvgPower;
            MarkerWorkMode mode = new MarkerWorkMode() { Value = WorkMode };
            mode.SerializeTo(inst.Value.mode);
            MarkerCompatibility compat = new MarkerCompatibility() { Value = Compatibility };
            compat.SerializeTo(inst.Value.compatibility);
            // Writes "On" or "Off", the same spellings DeserializeFrom compares against.
            inst.Value.modul_Off= Modulation ? "On" : "Off";
            inst.Value.manip_Off = Manipulation ? "On" : "Off";
        }
    }
    public class MarkerCompatibility : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public MarkerCompatibilityEnum Value { get; set; }
        public void DeserializeFrom(Instance inst)
        {
            // Casting to EnumInstance throws if inst is another kind of instance. A name that
            // matches no case leaves Value as it was, with no error, whereas SerializeTo throws
            // for an unhandled value.
            switch (((EnumInstance)inst).EnumName)
            {
                case "PAR":
                    Value = MarkerCompatibilityEnum.Par;
                    break;
                case "PARSEK":
                    // The wire name "PARSEK" maps to Parsec. Keep this switch and the one in
                    // SerializeTo matched when adding names.
                    Value = MarkerCompatibilityEnum.Parsec;
                    break;
                case "DM":
                    Value = MarkerCompatibilityEnum.Dm;
                    break;
            }
        }

        public void SerializeTo(Instance inst)
        {
            switch (Value)
            {
                case MarkerCompatibilityEnum.Par:
                    ((EnumInstance)inst).EnumName = "PAR";
                    break;
                case MarkerCompatibilityEnum.Parsec:
                    ((EnumInstance)inst).EnumName = "PARSEK";
                    break;
                case MarkerCompatibilityEnum.Dm:
                    ((EnumInstance)inst).EnumName = "DM";
                    break;
                // Any enum value outside the three handled cases throws, for example a value cast
                // from an integer that has no named member.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
    public class MarkerWorkMode : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        public MarkerWorkModeEnum Value { get; set; }
        public void DeserializeFrom(Instance inst)
        {
            // An unrecognised name matches no case and leaves Value unchanged.
            switch (((EnumInstance)inst).EnumName)
            {
                case "InsideMarker":
                    Value = MarkerWorkModeEnum.InsideMarker;
                    break;
                case "NearMarker":
                    Value = MarkerWorkModeEnum.NearMarker;
                    break;
                case "MiddleMarker":
                    Value = MarkerWorkModeEnum.MiddleMarker;
                    break;
                case "FarMarker":
                    Value = MarkerWorkModeEnum.FarMarker;
                    break;
                case "UserType":
                    Value = MarkerWorkModeEnum.UserType;
                    break;
            }
        }

        public void SerializeTo(Instance inst)
        {
            switch (Value)
            {
                case MarkerWorkModeEnum.InsideMarker:
                    ((EnumInstance)inst).EnumName = "InsideMarker";
                    break;
                case MarkerWorkModeEnum.NearMarker:
                    ((EnumInstance)inst).EnumName = "NearMarker";
                    break;
                case MarkerWorkModeEnum.MiddleMarker:
                    ((EnumInstance)inst).EnumName = "MiddleMarker";
                    break;
                case MarkerWorkModeEnum.FarMarker:
                    ((EnumInstance)inst).EnumName = "FarMarker";
                    break;
                case MarkerWorkModeEnum.UserType:
                    ((EnumInstance)inst).EnumName = "UserType";
                    break;
                // Any enum value outside the five named cases throws instead of writing a name.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }


    }
}

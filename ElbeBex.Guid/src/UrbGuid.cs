/*
 * Holds an identification record in decimal form and converts it to and from an Instance whose
 * fields are packed BCD. DeserializeFrom decodes each field with the BcdToDec overloads, and
 * SerializeTo encodes each one with DecToBcd. Sign computes Checksum from the digits of every
 * other field, so it must run after fields change and before SerializeTo.
 */
using System;
using Tormeno.Net.Desc;
using ElbeBex.UrbNet;

namespace ElbeBex.Guid
{
    public class UrbGuid : IUrbType, IUrbDeserializable, IUrbSerializable
    {
        #region IUrbType Members

        public uint DecPrefix
        {
            get; set;
        }

        public ushort DecSufix
        {
            get; set;
        }

        public ushort Number
        {
            get; set;
        }

        public byte Months
        {
            get; set;
        }

        public byte Year
        {
            get; set;
        }

        public byte Checksum
        {
            get; set;
        }

        public byte RevPref
        {
            get; set;
        }

        public byte RevSuff
        {
            get; set;
        }

        public byte SoftPref
        {
            get;
            set;
        }

        public byte SoftSuff
        {
            get;
            set;
        }

        public void Sign()
        {
            Checksum = CalcChecksum();
        }

        /// <summary>
        /// Adds every decimal digit of the nine fields, then returns 99 minus the last two digits
        /// of the sum. For example, DecPrefix 12 and Number 5 with all other fields zero give a sum
        /// of 8, so the checksum is 91.
        /// </summary>
        private byte CalcChecksum()
        {
            uint acc = 0;
            BCDAcc(ref acc, DecPrefix);
            BCDAcc(ref acc, DecSufix);
            BCDAcc(ref acc, Number);
            BCDAcc(ref acc, RevPref);
            BCDAcc(ref acc, RevSuff);
            BCDAcc(ref acc, SoftPref);
            BCDAcc(ref acc, SoftSuff);
            BCDAcc(ref acc, Months);
            BCDAcc(ref acc, Year);
            acc = 99 - (acc % 100);
            return (byte)acc;
        }

        /// <summary>
        /// Formatting with the invariant culture gives digit characters only, so each character
        /// adds its digit value.
        /// </summary>
        private static void BCDAcc(ref uint acc, ulong v)
        {
            var str = v.ToString("", System.Globalization.CultureInfo.InvariantCulture);
            for (int i = 0; i < str.Length; i++)
            {
                var d = str[i];
                acc += (uint)d - '0';
            }
        }

        /// <summary>
        /// The high nibble is the tens digit, so 0x42 gives 42.
        /// </summary>
        byte BcdToDec(byte v)
        { return (byte)((v & 0xF) + ((v >> 4) * 10)); }

        /// <summary>
        /// The low byte holds the two lowest digits, so 0x1234 gives 1234.
        /// </summary>
        ushort BcdToDec(ushort v)
        { return (ushort)(BcdToDec((byte)v) + (BcdToDec((byte)(v >> 8)) * 100)); }

        uint BcdToDec(uint v)
        { return (uint)(BcdToDec((ushort)v) + (BcdToDec((ushort)(v >> 16)) * 10000)); }

        /// <summary>
        /// Shifts in one nibble per decimal digit, most significant first, so 305 becomes 0x305.
        /// </summary>
        private ulong DecToBcd(ulong value)
        {
            ulong ret = 0;
            var txt = value.ToString("", System.Globalization.CultureInfo.InvariantCulture);
            for (var i = 0; i < txt.Length; i++)
                ret = (ret << 4) | (ulong)(txt[i] - '0');
            return ret;
        }

        public void DeserializeFrom(Instance inst)
        {
            // The cast chooses the BcdToDec overload by width, so dec_prefix decodes up to eight
            // digits and dec_suffix up to four.
            DecPrefix = BcdToDec((uint)inst.Value.dec_prefix);
            DecSufix = BcdToDec((ushort)inst.Value.dec_suffix);
            Number = BcdToDec((ushort)inst.Value.number);
            // The low byte of the BCD word is RevPref and the high byte is RevSuff.
            var rev = (ushort)(dynamic)inst.Value.version_hw;
            RevPref = BcdToDec((byte)(rev & 0xff));
            RevSuff = BcdToDec((byte)((rev >> 8) & 0xff));
            var soft = (ushort)(dynamic)inst.Value.version_sw;
            SoftPref = BcdToDec((byte)(soft & 0xff));
            SoftSuff = BcdToDec((byte)((soft >> 8) & 0xff));
            Months = BcdToDec((byte)(dynamic)inst.Value.months);
            Year = BcdToDec((byte)(dynamic)inst.Value.year);
            Checksum = BcdToDec((byte)(dynamic)inst.Value.checksum);
        }

        public void SerializeTo(Instance inst)
        {
            // Checksum is written as stored and is not recomputed here.
            inst.Value.dec_prefix = DecToBcd(DecPrefix);
            inst.Value.dec_suffix = DecToBcd(DecSufix);
            inst.Value.number = DecToBcd(Number);
            // The pair is rebuilt as RevPref + RevSuff*100. For example, 3 and 12 give 1203, which
            // encodes as 0x1203, and DeserializeFrom splits that back into 3 and 12.
            inst.Value.version_hw = DecToBcd((ushort)(RevPref + RevSuff * 100));
            inst.Value.version_sw = DecToBcd((ushort)(SoftPref + SoftSuff * 100));
            inst.Value.months = DecToBcd(Months);
            inst.Value.year = DecToBcd(Year);
            inst.Value.checksum = DecToBcd(Checksum);
        }

        #endregion IUrbType Members
    }
}

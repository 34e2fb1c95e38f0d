/*
 * Holds a device identifier whose fields are packed decimal (BCD) digits, one per nibble, plus a
 * one-byte checksum over those digits. save and load move the fields in one fixed order. sign
 * stores the checksum computed from the current fields, and isValid checks both the digit form and
 * that checksum, so all fields must be set before sign is called. ToString renders the digits as
 * text, nibble by nibble.
 */
using System.Text;

using Tormeno.Net.Libs;

namespace Tormeno.Net.Driver.URB
{
    public class GUID : iSerializable
    {
        /// <summary>
        /// Only the low 24 bits may be used, because isValid rejects a value with any bit set in
        /// the top byte.
        /// </summary>
        public uint dec_prefix;
        public ushort dec_sufix;
        public ushort number;
        public ushort version_hw = 0;
        public ushort version_sw = 0;
        public byte months;
        public byte year;
        public byte checksum;

        /// <summary>
        /// Сериализует объект в поток byte[] посредством SerialStream.
        /// </summary>
        /// <param name="st"> Поток куда нужно сериализовать объект. </param>
        public void save(SerialStream st)
        {
            SerialStreamStuff.push_uint(st, dec_prefix);
            SerialStreamStuff.push_ushort(st, dec_sufix);
            SerialStreamStuff.push_ushort(st, number);
            SerialStreamStuff.push_ushort(st, version_hw);
            SerialStreamStuff.push_ushort(st, version_sw);

            SerialStreamStuff.push_byte(st, months);
            SerialStreamStuff.push_byte(st, year);
            SerialStreamStuff.push_byte(st, checksum);
        }

        /// <summary>
        /// Обратный метод save()
        /// </summary>
        public void load(SerialStream st)
        {
            dec_prefix = SerialStreamStuff.pop_uint(st);
            dec_sufix = SerialStreamStuff.pop_ushort(st);
            number = SerialStreamStuff.pop_ushort(st);
            version_hw = SerialStreamStuff.pop_ushort(st);
            version_sw = SerialStreamStuff.pop_ushort(st);

            months = SerialStreamStuff.pop_byte(st);
            year = SerialStreamStuff.pop_byte(st);
            checksum = SerialStreamStuff.pop_byte(st);
        }

        public void clear()
        {
            dec_prefix = 0;
            dec_sufix = 0;
            number = 0;
            version_hw = 0;
            version_sw = 0;
            months = 0;
            year = 0;
            checksum = 0;
        }

        public bool isValid()
        {
            // validate counts the nibbles above 9 across every field, so each nibble must hold a
            // decimal digit.
            int validate = 0;
            validate += validateBCD((ushort)(dec_prefix & 0xffff));
            validate += validateBCD((ushort)(dec_prefix >> 16));
            validate += validateBCD(dec_sufix);
            validate += validateBCD(number);
            validate += validateBCD(version_hw);
            validate += validateBCD(version_sw);
            validate += validateBCD(months);
            validate += validateBCD(year);

            // A months value of zero is rejected, even though 0x00 is well-formed BCD.
            return ((dec_prefix >> 24) == 0) && (months != 0) && (validate == 0) && (checksum == calcChecksum());
        }

        public void sign()
        {
            checksum = calcChecksum();
        }

        public override string ToString()
        {
            var ss = new StringBuilder(256);

            // The prefix prints as eight characters. Its bits 16–23 go through the ushort
            // overload, which first emits the zero high byte as "00", so dec_prefix 0x00123456
            // gives "00123456".
            push(ss, (ushort)((dec_prefix >> 16) & 0x00ff));
            push(ss, (ushort)dec_prefix);
            push(ss, '.');

            push(ss, dec_sufix);
            push(ss, ' ');

            push(ss, number);
            push(ss, ' ');

            push(ss, months);
            push(ss, '/');
            push(ss, year);
            push(ss, ' ');

            // Versions appear only when either one is non-zero. Hardware prints as high byte, dot,
            // low byte (0x0102 becomes "01.02"), and software is added only when it is non-zero
            // itself.
            if ((version_hw > 0) || (version_sw > 0))
            {
                push(ss, (byte)(version_hw >> 8));
                push(ss, '.');
                push(ss, (byte)(version_hw));

                if (version_sw > 0)
                {
                    push(ss, ' ');
                    push(ss, (byte)(version_sw >> 8));
                    push(ss, '.');
                    push(ss, (byte)(version_sw));
                }
            }

            // This space follows the one written after year, so with no versions shown the
            // checksum is preceded by two spaces.
            push(ss, ' ');
            push(ss, checksum);
            return ss.ToString();
        }

        /// <summary>
        /// Adds up every BCD digit of the fields, keeps the last two decimal digits of that sum and
        /// subtracts them from 99, then packs the result as a BCD byte. For example, a digit sum of
        /// 123 gives 123 % 100 = 23 and 99 − 23 = 76, stored as 0x76.
        /// </summary>
        private byte calcChecksum()
        {
            uint acc = 0;

            bcd_acc(ref acc, (ushort)(dec_prefix & 0xffff));
            // Only bits 16–23 of the prefix enter the sum. isValid scans bits 16–31 instead but
            // separately requires the top byte to be zero.
            bcd_acc(ref acc, (ushort)((dec_prefix >> 16) & 0x00ff));
            bcd_acc(ref acc, dec_sufix);
            bcd_acc(ref acc, number);
            bcd_acc(ref acc, version_hw);
            bcd_acc(ref acc, version_sw);
            bcd_acc(ref acc, months);
            bcd_acc(ref acc, year);

            acc = (uint)(99 - (acc % 100));

            if (acc == 100)
                return 0;
            else
                return (byte)(((acc / 10) << 4) | (acc % 10));
        }

        /// <summary>
        /// Returns how many of the four nibbles of v exceed 9; for example, 0x12A4 returns 1.
        /// </summary>
        private int validateBCD(ushort v)
        {
            int err = 0;
            for (int i = 0; i < 4; i++)
            {
                err += (((v & 0x0f) > 9) ? 1 : 0);
                v >>= 4;
            };
            return err;
        }

        /// <summary>
        /// Adds each of the four nibbles of v to acc; for example, 0x1234 adds 1+2+3+4 = 10.
        /// </summary>
        private void bcd_acc(ref uint acc, ushort v)
        {
            for (int i = 0; i < 4; i++)
            {
                acc += (uint)(v & 0x0f);
                v >>= 4;
            };
        }

        /// <summary>
        /// Writes each nibble as '0' plus its value, high nibble first, so 0x37 becomes "37".
        /// </summary>
        void push(StringBuilder dest, byte v)
        {
            dest.Append((char)((v >> 4) + '0'));
            dest.Append((char)((v & 0xf) + '0'));
        }

        void push(StringBuilder dest, ushort v)
        {
            push(dest, (byte)(v >> 8));
            push(dest, (byte)(v & 0xff));
        }

        void push(StringBuilder dest, char c)
        {
            dest.Append(c);
        }
    }
}

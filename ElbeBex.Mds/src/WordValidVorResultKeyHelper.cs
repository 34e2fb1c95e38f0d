/*
 * Builds WordValidVorResultKey enum member names from a word address, an input selection and an
 * output channel, then finds the member by a case-insensitive name match. Also turns a key into
 * its result-string name by moving the address digits to the front.
 */
using System;
using System.Linq;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    internal static class WordValidVorResultKeyHelper
    {
        /// <summary>
        /// The name is "Valid", then "1" for Input1 or "2" for any other input, then "1" for
        /// Channel1 or Both or "2" otherwise, then the address in octal padded to three digits. For
        /// example, address 20 with Input1 and Channel2 gives octal "24", then "024", then
        /// "Valid12024". PadLeft does not truncate longer octal text. When no member matches,
        /// FirstOrDefault returns the enum's default value.
        /// </summary>
        public static WordValidVorResultKey GetKey(int address, EInputSelectionEnum input, RruOutputChannel output)
        {
            var tmp1 = "Valid";
            var tmp2 = input == EInputSelectionEnum.Input1 ? "1" : "2";
            var tmp3 = output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2";

            var nameMin = tmp1 + tmp2 + tmp3 + Convert.ToString(address, 8).PadLeft(3, '0');

            return Enum.GetValues(typeof(WordValidVorResultKey))
                .Cast<WordValidVorResultKey>()
                .FirstOrDefault(a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The address text is appended as given, so the caller must pass the three-digit octal
        /// form, e.g. "034"; the no-match behaviour is the same as in the integer overload.
        /// </summary>
        public static WordValidVorResultKey GetKey(string addrStr, EInputSelectionEnum input, RruOutputChannel output)
        {
            var tmp1 = "Valid";
            var tmp2 = input == EInputSelectionEnum.Input1 ? "1" : "2";
            var tmp3 = output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2";

            var nameMin = tmp1 + tmp2 + tmp3 + addrStr;

            return Enum.GetValues(typeof(WordValidVorResultKey))
                .Cast<WordValidVorResultKey>()
                .FirstOrDefault(a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Listed keys move the address in front of a lowercase "valid", e.g. Valid12024 becomes
        /// "024valid12"; any other key falls back to its plain enum name.
        /// </summary>
        public static string GetStringName(this WordValidVorResultKey key)
        {

            switch (key)
            {
                case WordValidVorResultKey.Valid11034:
                    return "034valid11";
                case WordValidVorResultKey.Valid12034:
                    return "034valid12";
                case WordValidVorResultKey.Valid21034:
                    return "034valid21";
                case WordValidVorResultKey.Valid22034:
                    return "034valid22";
                case WordValidVorResultKey.Valid11024:
                    return "024valid11";
                case WordValidVorResultKey.Valid12024:
                    return "024valid12";
                case WordValidVorResultKey.Valid21024:
                    return "024valid21";
                case WordValidVorResultKey.Valid22024:
                    return "024valid22";
                case WordValidVorResultKey.Valid11027:
                    return "027valid11";
                case WordValidVorResultKey.Valid12027:
                    return "027valid12";
                case WordValidVorResultKey.Valid21027:
                    return "027valid21";
                case WordValidVorResultKey.Valid22027:
                    return "027valid22";
                case WordValidVorResultKey.Valid11100:
                    return "100valid11";
                case WordValidVorResultKey.Valid12100:
                    return "100valid12";
                case WordValidVorResultKey.Valid21100:
                    return "100valid21";
                case WordValidVorResultKey.Valid22100:
                    return "100valid22";
                case WordValidVorResultKey.Valid11110:
                    return "110valid11";
                case WordValidVorResultKey.Valid12110:
                    return "110valid12";
                case WordValidVorResultKey.Valid21110:
                    return "110valid21";
                case WordValidVorResultKey.Valid22110:
                    return "110valid22";
                default:
                    return key.ToString("G");
            }
        }
    }
}

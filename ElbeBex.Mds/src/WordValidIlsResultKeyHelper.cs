/*
 * Finds a WordValidIlsResultKey member for an ILS word address, an input selector and an output
 * channel by building the member's name and searching the enum for it. GetStringName turns twelve
 * such members into display names with the address first.
 */
using System;
using System.Linq;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Класс-помощник для слова ILS
    /// </summary>
    internal static class WordValidIlsResultKeyHelper
    {
        /// <summary>
        /// Builds "Valid", then the input digit, the output digit and the address as three octal
        /// digits, and compares this with each enum name, ignoring case. Any input other than
        /// ilsSelector1 gives 2, and any output other than Channel1 or Both gives 2. Example:
        /// address 27 with ilsSelector1 and Both gives octal "33", padded to "033", so the name is
        /// "Valid11033". With no match, FirstOrDefault returns the enum's zero value.
        /// </summary>
        public static WordValidIlsResultKey GetKey(int address, EInputSelectionEnum input, RruOutputChannel output)
        {
            string namePart1 = "Valid";
            string namePart2 = input == EInputSelectionEnum.ilsSelector1 ? "1" : "2";
            string namePart3 = output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2";
            // PadLeft only widens, never cuts: 15 becomes "017" and 69 becomes "105", while 512 or
            // more keeps four or more digits.
            string namePart4 = Convert.ToString(address, 8).PadLeft(3, '0');
            string nameMin = namePart1 + namePart2 + namePart3 + namePart4;

            return
                Enum.GetValues(typeof(WordValidIlsResultKey)).Cast<WordValidIlsResultKey>()
                    .FirstOrDefault(
                        a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Uses the same name scheme, but addrStr is used unchanged, so it must already be the
        /// octal text, such as "033", to match.
        /// </summary>
        public static WordValidIlsResultKey GetKey(string addrStr, EInputSelectionEnum input, RruOutputChannel output)
        {
            string namePart1 = "Valid";
            string namePart2 = input == EInputSelectionEnum.ilsSelector1 ? "1" : "2";
            string namePart3 = output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2";
            string namePart4 =  addrStr;
            string nameMin = namePart1 + namePart2 + namePart3 + namePart4;

            return
                Enum.GetValues(typeof(WordValidIlsResultKey)).Cast<WordValidIlsResultKey>()
                    .FirstOrDefault(
                        a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Возвращает название слова, поступающего с аппаратуры МДС
        /// </summary>
        public static string GetStringName(this WordValidIlsResultKey key)
        {
            // The twelve listed members move the address in front of "valid"; for example,
            // Valid21017 gives "017valid21". Any other member falls back to its enum name.
            switch (key)
            {
                case WordValidIlsResultKey.Valid11033:
                    return  "033valid11";
                case WordValidIlsResultKey.Valid12033:
                    return "033valid12";
                case WordValidIlsResultKey.Valid21033:
                    return "033valid21";
                case WordValidIlsResultKey.Valid22033:
                    return "033valid22";
                case WordValidIlsResultKey.Valid11017:
                    return "017valid11";
                case WordValidIlsResultKey.Valid12017:
                    return "017valid12";
                case WordValidIlsResultKey.Valid21017:
                    return "017valid21";
                case WordValidIlsResultKey.Valid22017:
                    return "017valid22";
                case WordValidIlsResultKey.Valid11105:
                    return "105valid11";
                case WordValidIlsResultKey.Valid12105:
                    return "105valid12";
                case WordValidIlsResultKey.Valid21105:
                    return "105valid21";
                case WordValidIlsResultKey.Valid22105:
                    return "105valid22";
                default:
                    return key.ToString("G");
            }
        }
    }
}

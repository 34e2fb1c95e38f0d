/*
 * Turns an input channel, an output channel and a word address into WordFreqIlsResultKey members,
 * and gives each key a report string. It builds the member's name as text and matches it against
 * the enum names. GetWordKey returns the Min, Max and R keys for one word in a
 * WordIntervalIlsStruct. GetTechKey returns the Total, Err and Errp counter keys for an
 * input/output pair in a WordTechnIlsStruct. GetStringName converts any such key to the name
 * stored in the results.
 */
using System;
using System.Linq;
using Net.Services.ASCD;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Read-only trio of the Min, Max and Result keys for one word on one input/output pair, as
    /// built by GetWordKey.
    /// </summary>
    internal class WordIntervalIlsStruct
    {
        public WordIntervalIlsStruct(WordFreqIlsResultKey min, WordFreqIlsResultKey max, WordFreqIlsResultKey result)
        {
            Min = min;
            Max = max;
            Result = result;
        }

        public WordFreqIlsResultKey Min { get; }
        public WordFreqIlsResultKey Max { get; }
        public WordFreqIlsResultKey Result { get; }
    }

    /// <summary>
    /// Read-only trio of counter keys for one input/output pair, as built by GetTechKey.
    /// </summary>
    internal class WordTechnIlsStruct
    {
        public WordTechnIlsStruct(WordFreqIlsResultKey total, WordFreqIlsResultKey error, WordFreqIlsResultKey errorPercent)
        {
            Total = total;
            Error = error;
            ErrorPercent = errorPercent;
        }

        public WordFreqIlsResultKey Total { get; }
        public WordFreqIlsResultKey Error { get; }
        public WordFreqIlsResultKey ErrorPercent { get; }
    }

    internal static class WordFreqIlsResultKeyHelper
    {
        #region Methods

        /// <summary>
        /// Each name is built from four parts: the prefix; 1 for input Channel1ILS or 2 for any
        /// other input; 1 for output Channel1 or Both or 2 for any other output; and the address in
        /// octal, padded to three digits. For example, address 69 on input Channel1ILS and output
        /// Channel2 is octal 105, giving Min12105, Max12105 and R12105. Matching ignores case. A
        /// name with no matching member yields default(WordFreqIlsResultKey), the enum's zero
        /// value, rather than an error.
        /// </summary>
        public static WordIntervalIlsStruct GetWordKey(int address, EInputSelectionEnum input, RruOutputChannel output)
        {
            // Padding keeps small addresses at three digits. For example, 15 is octal "17" and
            // becomes "017", matching the members named with 017.
            var nameMin = "Min" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          Convert.ToString(address, 8).PadLeft(3, '0');
            // Enum.GetValues enumerates every member on each call, and "G" formatting yields the
            // member name for defined values.
            var min = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
            var nameMax = "Max" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          Convert.ToString(address, 8).PadLeft(3, '0');
            var max = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameMax, StringComparison.OrdinalIgnoreCase));

            // The verdict key uses the single-letter prefix R. Address 27 (octal 33) on input 1
            // and output 1 gives R11033.
            var nameRes = "R" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          Convert.ToString(address, 8).PadLeft(3, '0');
            var res = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameRes, StringComparison.OrdinalIgnoreCase));

            return new WordIntervalIlsStruct(min, max, res);
        }

        /// <summary>
        /// Same lookup, but the caller's address text is appended as given, with no octal
        /// conversion or padding. It must already be three-digit octal such as "033" to hit a
        /// member, though its letter case does not matter.
        /// </summary>
        public static WordIntervalIlsStruct GetWordKey(string addrStr, EInputSelectionEnum input, RruOutputChannel output)
        {
            var nameMin = "Min" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          addrStr;
            var min = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));

            var nameMax = "Max" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          addrStr;
            var max = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameMax, StringComparison.OrdinalIgnoreCase));

            var nameRes = "R" + (input == EInputSelectionEnum.Channel1ILS ? "1" : "2") +
                          (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                          addrStr;
            var res = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameRes, StringComparison.OrdinalIgnoreCase));

            return new WordIntervalIlsStruct(min, max, res);
        }

        /// <summary>
        /// The output digit comes before the input digit here, unlike in GetWordKey. Input
        /// Channel2ILS with output Channel1 gives Out1Total2, Out1Err2 and Out1Errp2. Both still
        /// counts as output 1, any input other than Channel1ILS counts as 2, and unmatched names
        /// fall back to the enum's zero value.
        /// </summary>
        public static WordTechnIlsStruct GetTechKey(EInputSelectionEnum input, RruOutputChannel output)
        {
            var nameTotal = "Out" + 
                        (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                         "Total" +
                         (input == EInputSelectionEnum.Channel1ILS ? "1" : "2");
            var total = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameTotal, StringComparison.OrdinalIgnoreCase));

            // Equals compares whole names, so an Err name can never match an Errp member even
            // though one prefix contains the other.
            var nameError =  "Out"+ 
                             (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                             "Err" +
                             (input == EInputSelectionEnum.Channel1ILS ? "1" : "2");
            var error = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameError, StringComparison.OrdinalIgnoreCase));

            var nameErrorPerc = "Out" +
                                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                             "Errp" +
                             (input == EInputSelectionEnum.Channel1ILS ? "1" : "2");
            var errorPerc = Enum.GetValues(typeof(WordFreqIlsResultKey)).Cast<WordFreqIlsResultKey>().FirstOrDefault(a =>
                a.ToString("G").Equals(nameErrorPerc, StringComparison.OrdinalIgnoreCase));
            return new WordTechnIlsStruct(total, error, errorPerc);
        }


        /// <summary>
        /// Extension mapping a key to its report name. Word keys are reordered so the octal address
        /// comes first, keeping the input-then-output digits: Min12033 becomes "033min12" and
        /// R21105 becomes "105_21_r". The five address groups 033, 017, 105, 174 and 173 follow the
        /// same pattern.
        /// </summary>
        public static string GetStringName(this WordFreqIlsResultKey key)
        {
            switch (key)
            {
			case WordFreqIlsResultKey.Min11033: return "033min11";
            case WordFreqIlsResultKey.Max11033: return "033max11";
            case WordFreqIlsResultKey.Min12033: return "033min12";
            case WordFreqIlsResultKey.Max12033: return "033max12";
            case WordFreqIlsResultKey.Min21033: return "033min21";
            case WordFreqIlsResultKey.Max21033: return "033max21";
            case WordFreqIlsResultKey.Min22033: return "033min22";
            case WordFreqIlsResultKey.Max22033: return "033max22";
            case WordFreqIlsResultKey.R11033: return "033_11_r";
            case WordFreqIlsResultKey.R12033: return "033_12_r";
            case WordFreqIlsResultKey.R21033: return "033_21_r";
            case WordFreqIlsResultKey.R22033: return "033_22_r";

            case WordFreqIlsResultKey.Min11017: return "017min11";
            case WordFreqIlsResultKey.Max11017: return "017max11";
            case WordFreqIlsResultKey.Min12017: return "017min12";
            case WordFreqIlsResultKey.Max12017: return "017max12";
            case WordFreqIlsResultKey.Min21017: return "017min21";
            case WordFreqIlsResultKey.Max21017: return "017max21";
            case WordFreqIlsResultKey.Min22017: return "017min22";
            case WordFreqIlsResultKey.Max22017: return "017max22";
            case WordFreqIlsResultKey.R11017: return "017_11_r";
            case WordFreqIlsResultKey.R12017: return "017_12_r";
            case WordFreqIlsResultKey.R21017: return "017_21_r";
            case WordFreqIlsResultKey.R22017: return "017_22_r";

            case WordFreqIlsResultKey.Min11105: return "105min11";
            case WordFreqIlsResultKey.Max11105: return "105max11";
            case WordFreqIlsResultKey.Min12105: return "105min12";
            case WordFreqIlsResultKey.Max12105: return "105max12";
            case WordFreqIlsResultKey.Min21105: return "105min21";
            case WordFreqIlsResultKey.Max21105: return "105max21";
            case WordFreqIlsResultKey.Min22105: return "105min22";
            case WordFreqIlsResultKey.Max22105: return "105max22";
            case WordFreqIlsResultKey.R11105: return "105_11_r";
            case WordFreqIlsResultKey.R12105: return "105_12_r";
            case WordFreqIlsResultKey.R21105: return "105_21_r";
            case WordFreqIlsResultKey.R22105: return "105_22_r";

            case WordFreqIlsResultKey.Min11174: return "174min11";
            case WordFreqIlsResultKey.Max11174: return "174max11";
            case WordFreqIlsResultKey.Min12174: return "174min12";
            case WordFreqIlsResultKey.Max12174: return "174max12";
            case WordFreqIlsResultKey.Min21174: return "174min21";
            case WordFreqIlsResultKey.Max21174: return "174max21";
            case WordFreqIlsResultKey.Min22174: return "174min22";
            case WordFreqIlsResultKey.Max22174: return "174max22";
            case WordFreqIlsResultKey.R11174: return "174_11_r";
            case WordFreqIlsResultKey.R12174: return "174_12_r";
            case WordFreqIlsResultKey.R21174: return "174_21_r";
            case WordFreqIlsResultKey.R22174: return "174_22_r";

            case WordFreqIlsResultKey.Min11173: return "173min11";
            case WordFreqIlsResultKey.Max11173: return "173max11";
            case WordFreqIlsResultKey.Min12173: return "173min12";
            case WordFreqIlsResultKey.Max12173: return "173max12";
            case WordFreqIlsResultKey.Min21173: return "173min21";
            case WordFreqIlsResultKey.Max21173: return "173max21";
            case WordFreqIlsResultKey.Min22173: return "173min22";
            case WordFreqIlsResultKey.Max22173: return "173max22";
            case WordFreqIlsResultKey.R11173: return "173_11_r";
            case WordFreqIlsResultKey.R12173: return "173_12_r";
            case WordFreqIlsResultKey.R21173: return "173_21_r";
            case WordFreqIlsResultKey.R22173: return "173_22_r";

            // Counter keys keep their order and digits and are only lower-cased, so Out2Total1
            // becomes "out2total1".
            case WordFreqIlsResultKey.Out1Total1: return "out1total1";
            case WordFreqIlsResultKey.Out2Total1: return "out2total1";
            case WordFreqIlsResultKey.Out1Total2: return "out1total2";
            case WordFreqIlsResultKey.Out2Total2: return "out2total2";

            case WordFreqIlsResultKey.Out1Err1: return "out1err1";
            case WordFreqIlsResultKey.Out2Err1: return "out2err1";
            case WordFreqIlsResultKey.Out1Err2: return "out1err2";
            case WordFreqIlsResultKey.Out2Err2: return "out2err2";

            case WordFreqIlsResultKey.Out1Errp1: return "out1errp1";
            case WordFreqIlsResultKey.Out2Errp1: return "out2errp1";
            case WordFreqIlsResultKey.Out1Errp2: return "out1errp2";
            case WordFreqIlsResultKey.Out2Errp2: return "out2errp2";


                // Any member without a case is reported by its enum name from ToString("G"),
                // keeping its original letter case.
                default:
                    return key.ToString("G");
            }
        }

        #endregion
    }
}

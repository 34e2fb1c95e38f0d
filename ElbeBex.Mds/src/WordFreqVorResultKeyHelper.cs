/*
 * Builds the keys under which frequency-check results for ARINC words are shown in the interface.
 * GetWordKey composes enum member names such as "Min11034" from a Min/Max/R prefix, an input
 * digit, an output digit and a three-digit octal word address. It then finds the
 * WordFreqVorResultKey whose name matches, ignoring case, and bundles the three matches into a
 * WordIntervalVorStruct. GetTechKey does the same for the per-output totals and error counts and
 * returns a WordTechnVorStruct. GetStringName turns any of these enum values into the string key
 * the interface uses, for example Min11034 into "034min11".
 */
using Net.Services.ASCD;
using System;
using System.Linq;

namespace ElbeBex.Mds
{
    /// <summary>
    /// Ключи для вывода данных в интерфейс
    /// </summary>
    internal class WordIntervalVorStruct
    {
        /// <summary>
        /// Holds the three keys for one word on one input/output pair: lower limit, upper limit and
        /// result. Both GetWordKey overloads create it in the order min, max, result, matching
        /// these parameters.
        /// </summary>
        public WordIntervalVorStruct(WordFreqVorResultKey min, WordFreqVorResultKey max, WordFreqVorResultKey result)
        {
            Min = min;
            Max = max;
            Result = result;
        }
        /// <summary>
        /// Минимально допустимая ошибка измерения
        /// </summary>
        public WordFreqVorResultKey Min { get; }
        /// <summary>
        /// Максимально допустимая ошибка измерения
        /// </summary>
        public WordFreqVorResultKey Max { get; }
        /// <summary>
        /// Результат проверки
        /// </summary>
        public WordFreqVorResultKey Result { get; }
    }
    /// <summary>
    /// Groups the three counter keys for one input/output pair (total outputs, error count and
    /// error percentage), as produced by GetTechKey.
    /// </summary>
    internal class WordTechnVorStruct
    {
        public WordTechnVorStruct(WordFreqVorResultKey total, WordFreqVorResultKey error, WordFreqVorResultKey errorPercent)
        {
            Total = total;
            Error = error;
            ErrorPercent = errorPercent;
        }
        /// <summary>
        /// Всего выдач
        /// </summary>
        public WordFreqVorResultKey Total { get; }
        /// <summary>
        /// Ошибки
        /// </summary>
        public WordFreqVorResultKey Error { get; }
        /// <summary>
        /// Ошибки, %
        /// </summary>
        public WordFreqVorResultKey ErrorPercent { get; }
    }
    /// <summary>
    /// Every lookup here scans all WordFreqVorResultKey values and compares member names, ignoring
    /// case. When no member matches, FirstOrDefault returns the enum's default value (numeric
    /// zero), so an unsupported address or combination yields that value instead of an exception.
    /// </summary>
    internal static class WordFreqVorResultKeyHelper
    {
        /// <summary>
        /// Получить ключи для вывода данных в интерфейс
        /// </summary>
        /// <param name="address"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static WordIntervalVorStruct GetWordKey(int address, EInputSelectionEnum input, RruOutputChannel output)
        {
            // Input Вход_1 gives "1" and any other input gives "2". Output Channel1 or Both gives
            // "1" and any other output gives "2". The address is written in octal and left-padded
            // to three digits: address 28 becomes "34", then "034", so input 1 and output Channel1
            // give "Min11034". In the same way, address 5 gives "005", address 20 gives "024" and
            // address 146 gives "222".
            var nameMin = "Min" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                    Convert.ToString(address, 8).PadLeft(3, '0');
            // ToString("G") yields the member name, so each lookup depends on the enum names
            // keeping exactly this prefix, digits and address form. Renaming a member breaks its
            // lookup without a compile error.
            var min = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
            // The Max and R names reuse the same digits and address, so all three keys refer to
            // the same word, input and output. For example, input 2, output Channel2 and address
            // 64 give "Max22100" and "R22100".
            var nameMax = "Max" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                    Convert.ToString(address, 8).PadLeft(3, '0');
            var max = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameMax, StringComparison.OrdinalIgnoreCase));
            var nameRes = "R" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                    Convert.ToString(address, 8).PadLeft(3, '0');
            var result = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameRes, StringComparison.OrdinalIgnoreCase));
            // The three values are passed in the constructor's order min, max, result. Swapping
            // them would put the limits in the wrong interface cells with no error.
            return new WordIntervalVorStruct(min, max, result);
        }
        /// <summary>
        /// Получить ключи для вывода данных в интерфейс
        /// </summary>
        /// <param name="addrStr"></param>
        /// <param name="input"></param>
        /// <param name="output"></param>
        /// <returns></returns>
        public static WordIntervalVorStruct GetWordKey(string addrStr, EInputSelectionEnum input, RruOutputChannel output)
        {
            // Works like the integer overload, but addrStr is appended unchanged, with no octal
            // conversion or padding. Callers must therefore pass the label already in three-digit
            // octal form: "27" produces "Min1127", which matches no member, while "027" produces
            // "Min11027".
            var nameMin = "Min" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") + addrStr;
            var min = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameMin, StringComparison.OrdinalIgnoreCase));
            var nameMax = "Max" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") + addrStr;
            var max = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameMax, StringComparison.OrdinalIgnoreCase));
            var nameRes = "R" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2") +
                (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") + addrStr;
            var result = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameRes, StringComparison.OrdinalIgnoreCase));
            return new WordIntervalVorStruct(min, max, result);
        }

        /// <summary>
        /// Unlike the word keys, the output digit comes first and the input digit last. Input
        /// Вход_2 on output Channel1 gives "Out1Total2", "Out1Err2" and "Out1Errp2", and output
        /// Both is treated like Channel1.
        /// </summary>
        public static WordTechnVorStruct GetTechKey(EInputSelectionEnum input, RruOutputChannel output)
        {
            var nameTotal = "Out" + (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                "Total" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2");
            var total = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameTotal, StringComparison.OrdinalIgnoreCase));
            var nameError = "Out" + (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                "Err" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2");
            var error = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameError, StringComparison.OrdinalIgnoreCase));
            var nameErrorPerc = "Out" + (output == RruOutputChannel.Channel1 || output == RruOutputChannel.Both ? "1" : "2") +
                "Errp" + (input == EInputSelectionEnum.Вход_1 ? "1" : "2");
            var errorPerc = Enum.GetValues(typeof(WordFreqVorResultKey)).Cast<WordFreqVorResultKey>().FirstOrDefault(a => a.ToString("G").Equals(nameErrorPerc, StringComparison.OrdinalIgnoreCase));
            return new WordTechnVorStruct(total, error, errorPerc);
        }

        /// <summary>
        /// Maps each key to the string used in the interface. Word keys put the octal address
        /// first. Min and Max keys become the address, then "min" or "max", then the input and
        /// output digits, as Max21027 becomes "027max21". R keys become the address, an underscore,
        /// the digits and "_r", as R12110 becomes "110_12_r".
        /// </summary>
        public static string GetStringName(this WordFreqVorResultKey key)
        {
            // Seven word labels are listed (034, 024, 027, 100, 110, 005 and 222), each with
            // twelve keys. These are a Min, a Max and an R key for each of the four input/output
            // digit pairs 11, 12, 21 and 22, followed by twelve counter keys.
            switch (key)
            {
                case WordFreqVorResultKey.Min11034:
                    return "034min11";
                case WordFreqVorResultKey.Max11034:
                    return "034max11";
                case WordFreqVorResultKey.Min12034:
                    return "034min12";
                case WordFreqVorResultKey.Max12034:
                    return "034max12";
                case WordFreqVorResultKey.Min21034:
                    return "034min21";
                case WordFreqVorResultKey.Max21034:
                    return "034max21";
                case WordFreqVorResultKey.Min22034:
                    return "034min22";
                case WordFreqVorResultKey.Max22034:
                    return "034max22";
                case WordFreqVorResultKey.R11034:
                    return "034_11_r";
                case WordFreqVorResultKey.R12034:
                    return "034_12_r";
                case WordFreqVorResultKey.R21034:
                    return "034_21_r";
                case WordFreqVorResultKey.R22034:
                    return "034_22_r";
                case WordFreqVorResultKey.Min11024:
                    return "024min11";
                case WordFreqVorResultKey.Max11024:
                    return "024max11";
                case WordFreqVorResultKey.Min12024:
                    return "024min12";
                case WordFreqVorResultKey.Max12024:
                    return "024max12";
                case WordFreqVorResultKey.Min21024:
                    return "024min21";
                case WordFreqVorResultKey.Max21024:
                    return "024max21";
                case WordFreqVorResultKey.Min22024:
                    return "024min22";
                case WordFreqVorResultKey.Max22024:
                    return "024max22";
                case WordFreqVorResultKey.R11024:
                    return "024_11_r";
                case WordFreqVorResultKey.R12024:
                    return "024_12_r";
                case WordFreqVorResultKey.R21024:
                    return "024_21_r";
                case WordFreqVorResultKey.R22024:
                    return "024_22_r";
                case WordFreqVorResultKey.Min11027:
                    return "027min11";
                case WordFreqVorResultKey.Max11027:
                    return "027max11";
                case WordFreqVorResultKey.Min12027:
                    return "027min12";
                case WordFreqVorResultKey.Max12027:
                    return "027max12";
                case WordFreqVorResultKey.Min21027:
                    return "027min21";
                case WordFreqVorResultKey.Max21027:
                    return "027max21";
                case WordFreqVorResultKey.Min22027:
                    return "027min22";
                case WordFreqVorResultKey.Max22027:
                    return "027max22";
                case WordFreqVorResultKey.R11027:
                    return "027_11_r";
                case WordFreqVorResultKey.R12027:
                    return "027_12_r";
                case WordFreqVorResultKey.R21027:
                    return "027_21_r";
                case WordFreqVorResultKey.R22027:
                    return "027_22_r";
                case WordFreqVorResultKey.Min11100:
                    return "100min11";
                case WordFreqVorResultKey.Max11100:
                    return "100max11";
                case WordFreqVorResultKey.Min12100:
                    return "100min12";
                case WordFreqVorResultKey.Max12100:
                    return "100max12";
                case WordFreqVorResultKey.Min21100:
                    return "100min21";
                case WordFreqVorResultKey.Max21100:
                    return "100max21";
                case WordFreqVorResultKey.Min22100:
                    return "100min22";
                case WordFreqVorResultKey.Max22100:
                    return "100max22";
                case WordFreqVorResultKey.R11100:
                    return "100_11_r";
                case WordFreqVorResultKey.R12100:
                    return "100_12_r";
                case WordFreqVorResultKey.R21100:
                    return "100_21_r";
                case WordFreqVorResultKey.R22100:
                    return "100_22_r";
                case WordFreqVorResultKey.Min11110:
                    return "110min11";
                case WordFreqVorResultKey.Max11110:
                    return "110max11";
                case WordFreqVorResultKey.Min12110:
                    return "110min12";
                case WordFreqVorResultKey.Max12110:
                    return "110max12";
                case WordFreqVorResultKey.Min21110:
                    return "110min21";
                case WordFreqVorResultKey.Max21110:
                    return "110max21";
                case WordFreqVorResultKey.Min22110:
                    return "110min22";
                case WordFreqVorResultKey.Max22110:
                    return "110max22";
                case WordFreqVorResultKey.R11110:
                    return "110_11_r";
                case WordFreqVorResultKey.R12110:
                    return "110_12_r";
                case WordFreqVorResultKey.R21110:
                    return "110_21_r";
                case WordFreqVorResultKey.R22110:
                    return "110_22_r";
                case WordFreqVorResultKey.Min11005:
                    return "005min11";
                case WordFreqVorResultKey.Max11005:
                    return "005max11";
                case WordFreqVorResultKey.Min12005:
                    return "005min12";
                case WordFreqVorResultKey.Max12005:
                    return "005max12";
                case WordFreqVorResultKey.Min21005:
                    return "005min21";
                case WordFreqVorResultKey.Max21005:
                    return "005max21";
                case WordFreqVorResultKey.Min22005:
                    return "005min22";
                case WordFreqVorResultKey.Max22005:
                    return "005max22";
                case WordFreqVorResultKey.R11005:
                    return "005_11_r";
                case WordFreqVorResultKey.R12005:
                    return "005_12_r";
                case WordFreqVorResultKey.R21005:
                    return "005_21_r";
                case WordFreqVorResultKey.R22005:
                    return "005_22_r";
                case WordFreqVorResultKey.Min11222:
                    return "222min11";
                case WordFreqVorResultKey.Max11222:
                    return "222max11";
                case WordFreqVorResultKey.Min12222:
                    return "222min12";
                case WordFreqVorResultKey.Max12222:
                    return "222max12";
                case WordFreqVorResultKey.Min21222:
                    return "222min21";
                case WordFreqVorResultKey.Max21222:
                    return "222max21";
                case WordFreqVorResultKey.Min22222:
                    return "222min22";
                case WordFreqVorResultKey.Max22222:
                    return "222max22";
                case WordFreqVorResultKey.R11222:
                    return "222_11_r";
                case WordFreqVorResultKey.R12222:
                    return "222_12_r";
                case WordFreqVorResultKey.R21222:
                    return "222_21_r";
                case WordFreqVorResultKey.R22222:
                    return "222_22_r";
                // Counter keys are their member names in lower case, for example Out2Errp1 becomes
                // "out2errp1".
                case WordFreqVorResultKey.Out1Total1:
                    return "out1total1";
                case WordFreqVorResultKey.Out2Total1:
                    return "out2total1";
                case WordFreqVorResultKey.Out1Total2:
                    return "out1total2";
                case WordFreqVorResultKey.Out2Total2:
                    return "out2total2";
                case WordFreqVorResultKey.Out1Err1:
                    return "out1err1";
                case WordFreqVorResultKey.Out2Err1:
                    return "out2err1";
                case WordFreqVorResultKey.Out1Err2:
                    return "out1err2";
                case WordFreqVorResultKey.Out2Err2:
                    return "out2err2";
                case WordFreqVorResultKey.Out1Errp1:
                    return "out1errp1";
                case WordFreqVorResultKey.Out2Errp1:
                    return "out2errp1";
                case WordFreqVorResultKey.Out1Errp2:
                    return "out1errp2";
                case WordFreqVorResultKey.Out2Errp2:
                    return "out2errp2";
                // Any value not listed above falls back to its "G" name, which for a value with no
                // named member is its number.
                default:
                    return key.ToString("G");
            }
        }
    }
}

/*
 * Shrinks the variable-length string items of a Tuple until its serialized size fits MaxLength.
 * tryCut measures the tuple by serializing it and collects the candidate strings that come after
 * the first UntouchableCount. It then checks that trimming every candidate down to MinItemLength
 * could be enough. If so, it hands the excess to the chosen strategy, which shortens the strings
 * in place. Removed characters are subtracted one-for-one from the measured byte count when the
 * new length is reported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Desc;
using Tormeno.Net.Libs;
using Tuple = Tormeno.Net.Desc.Tuple;

namespace Tormeno.Net.Gears
{
    /// <summary>
    /// Класс, урезающий длину строки в кортеже
    /// </summary>
    public class StringCutter
    {
        /// <summary>
        /// Порядок выбора, какую строку урезать
        /// </summary>
        public enum eStrategy
        {
            /// <summary>
            /// Выбирать соразмерно длине 
            /// </summary>
            Proportionally,
            /// <summary>
            /// поочередно c конца
            /// </summary>
            RemoveFromBack
        }

        /// <summary>
        /// Конструктор
        /// </summary>
        /// <param name="max_length_bytes">максимальная длина в байтах</param>
        /// <param name="strategy">Порядок выбора, какую строку урезать</param>
        /// <param name="min_string_length">Минимальная длина строки</param>
        /// <param name="untouchable_count">Начальное количество строковых элементов, неподлежащих сокращению</param>
        public StringCutter(int max_length_bytes, StringCutter.eStrategy strategy = StringCutter.eStrategy.Proportionally, 
            int min_string_length = 8, int untouchable_count = 0)
        {
            // Defaults: Proportionally, a floor of 8 characters per string, and no protected
            // leading strings.
            this.MaxLength = max_length_bytes;
            this.MinItemLength = min_string_length;
            this.Strategy = strategy;
            this.UntouchableCount = untouchable_count;
        }

        #region Свойства реализаии
        /// <summary>
        /// Максимальная длина передаваемого контейнера в байтах
        /// </summary>
        public int MaxLength { get; set; }
        /// <summary>
        /// Минимальной длине поля
        /// </summary>
        public int MinItemLength { get; set; }
        /// <summary>
        /// Начальное количество строковых элементов, неподлежащих сокращению
        /// </summary>
        public int UntouchableCount { get; set; }
        /// <summary>
        /// С чего начинать обрезание строк
        /// </summary>
        public eStrategy Strategy { get; set; }
        #endregion

        /// <summary>
        /// Truncates a string instance to at most max_length_char characters and returns its
        /// resulting length. A null instance gives 0, and a string that is already short enough is
        /// left unchanged.
        /// </summary>
        public static int cut(StringInstance v, int max_length_char)
        {
            if (v == null)
                return 0;
            if (v.StringValue.Length <= max_length_char)
                return v.StringValue.Length;
            v.StringValue = v.StringValue.Substring(0, max_length_char);
            return max_length_char;
        }

        public static int getByteLength(Instance inst)
        {
            if (inst == null)
                return 0;
            // The size is the length of a fresh stream after the instance has saved itself into
            // it, so it matches the serialized form rather than the character count.
            var stream = new SerialStream(8192);
            inst.save(stream);
            return stream.Length;
        }

        public bool tryCut(Tuple v, out int new_length)
        {
            if (v == null)
                throw new ArgumentNullException("v");
            // Nothing is changed when the serialized tuple already fits, and new_length is then
            // its current size.
            var cur_length = getByteLength(v);
            if (cur_length <= MaxLength)
            {
                new_length = cur_length;
                return true;
            }
            int min_full_length;
            var list = extract(v, out min_full_length);
            new_length = 0;
            // Fails with new_length 0 when there is no variable-length string beyond the
            // untouchable ones.
            if (list.Count == 0)
                return false;
            // min_full_length is the total number of characters that can be removed. For example,
            // with a size of 50, 15 removable characters and MaxLength 30, the best reachable size
            // is 35, which is still over 30, so the method gives up without touching any string.
            if (cur_length - min_full_length > MaxLength)
                return false;

            // cut_count is the exact excess. For a size of 40 and MaxLength 30, ten characters
            // must go.
            var cut_count = cur_length - MaxLength;
            if (this.Strategy == eStrategy.Proportionally)
                new_length = cur_length - smooth_cut_strategy(list, cut_count);
            else if (this.Strategy == eStrategy.RemoveFromBack)
                new_length = cur_length - remove_from_back_cut_strategy(list, cut_count);

            combine(v, list);

            return true;
        }

        public int getLength(Tuple v)
        {
            return getByteLength(v);
        }

        #region Private methods
        private List<StringInstance> extract(Tuple v, out int cutable_chars)
        {
            var list = new List<StringInstance>();
            cutable_chars = 0;
            int i = 0;

            foreach (var itm in v.Items)
            {
                if (isAppropriateItem(itm))
                {
                    // Only appropriate strings are counted, so UntouchableCount skips the first N
                    // strings in item order, not the first N items.
                    if (i++ >= UntouchableCount)
                    {
                        var s = itm as StringInstance;
                        // Each candidate contributes only the characters above MinItemLength. A
                        // 20-character string with a floor of 3 contributes 17, and an 8-character
                        // one contributes 5.
                        cutable_chars += (s.Length <= MinItemLength) ? 0 : s.Length - MinItemLength;
                        list.Add(s);
                    }
                }
            }

            return list;
        }

        private void combine(Tuple v, List<StringInstance> items)
        {
            int i = 0;
            foreach (var itm in v.Items)
            {
                if (isAppropriateItem(itm))
                {
                    if (i >= UntouchableCount)
                    {
                        ((StringInstance)itm).StringValue = items[i].StringValue;
                        i++;
                    }
                }
            }
        }

        /// <summary>
        /// Spreads the cut across candidates in proportion to each one's headroom above
        /// MinItemLength. With headroom 17 and 5 and cut_count 10, the shares are floor(7.7)=7 and
        /// floor(2.3)=2. The one leftover character goes round-robin from the last string, which
        /// still has room, giving final cuts of 7 and 3.
        /// </summary>
        private int smooth_cut_strategy(List<StringInstance> list, int cut_count)
        {
            int cutted_bytes = 0;

            var lenghts = new int[list.Count];
            var length_sum = 0;
            for (int i = 0; i < list.Count; i++)
            {
                int l = (list[i].Length < MinItemLength) ? 0 : list[i].Length - MinItemLength;
                lenghts[i] = l;
                length_sum += l;
            }

            int cut_sum = 0;
            var cuts = new int[list.Count];
            for (int i = 0; i < list.Count; i++)
            {
                int cut_len = (int)((double)lenghts[i] / (double)length_sum * cut_count);
                cuts[i] = cut_len;
                cut_sum += cut_len;
            }

            // Обрезаем пропорционально
            var cut_count2 = cut_count - cut_sum;
            // начинам обрезать с последнего строкового поля
            int start_index = list.Count - 1;
            while (cut_count2 > 0)
            {
                // A string receives an extra character only while its planned cut is below its
                // headroom, so no string is cut past MinItemLength.
                if (lenghts[start_index] - cuts[start_index] > 0)
                {
                    cuts[start_index]++;
                    cut_count2--;
                }
                start_index--;
                if (start_index < 0)
                    start_index = list.Count - 1;
            }

            for (int i = 0; i < list.Count; i++)
            {
                // Each string keeps its leading part, and the total number of removed characters
                // is returned to tryCut.
                list[i].StringValue = list[i].StringValue.Substring(0, list[i].Length - cuts[i]);
                cutted_bytes += cuts[i];
            }

            return cutted_bytes;
        }


        /// <summary>
        /// Trims the last candidate first, each string at most down to MinItemLength, then moves
        /// toward the front. With lengths 20 and 8, floor 3 and cut_count 10, the last string loses
        /// 5 and the first loses 5. It stops early if the list runs out.
        /// </summary>
        private int remove_from_back_cut_strategy(List<StringInstance> list, int cut_count)
        {
            // начинам обрезать с последнего строкового поля
            int start_index = list.Count - 1;
            int cutted_bytes = 0;
            while (cut_count > 0)
            {
                if (start_index < 0)
                    break;
                var l = list[start_index].Length;
                if (l > this.MinItemLength)
                {
                    var cuted = Math.Min(cut_count, l - MinItemLength);
                    list[start_index].StringValue = list[start_index].StringValue.Substring(0, l - cuted);
                    cut_count -= cuted;
                    cutted_bytes += cuted;
                }
                start_index--;
            }
            return cutted_bytes;
        }

        /// <summary>
        /// Only string-typed instances whose StringType is not fixed-length are treated as
        /// candidates.
        /// </summary>
        private bool isAppropriateItem(Instance inst)
        {
            return inst.Class.MetaType == eMetaType.String && !((StringType)inst.Class).FixedLength;
        }

        /// <summary>
        /// Builds a tuple of two u32 values and three strings and cuts it to 30 bytes with a floor
        /// of 3. Because one string is protected, "_2" stays whole and only "_3" and "_5" are
        /// shortened before the tuple is printed.
        /// </summary>
        public static void test()
        {
            var v = new Tuple();
            v.add(Types.u32.instantiate(), "_1");
            v.add(Types.String.instantiate(), "_2");
            v.add(Types.String.instantiate(), "_3");
            v.add(Types.u32.instantiate(), "_4");
            v.add(Types.String.instantiate(), "_5");
            v.getItem("_2").Value = "11111111";
            v.getItem("_3").Value = "01234567890123456789";
            v.getItem("_5").Value = "12345566";

            var cutter = new StringCutter(30, eStrategy.Proportionally, 3, 1);
            int new_length;
            cutter.tryCut(v, out new_length);
            getByteLength(v);
            Console.WriteLine(v.render());
        }
        #endregion
    }
}

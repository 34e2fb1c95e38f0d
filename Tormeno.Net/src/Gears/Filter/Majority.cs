using System;
using System.Collections.Generic;
using System.Text;

namespace Tormeno.Net.Gears.Filter {

    /// <summary>
    /// Мажоритарный предикат, состоит из некоторого 
    /// количества предикатов. В результате отдает true 
    /// если истинно больше половины из них.
    /// </summary>
    public class Majority<T> : iCondition<T> {

        /// <summary>
        /// Высказывания, из которых состоит 
        /// этот предикат.
        /// </summary>
        private List<iCondition<T>> conditions = new List<iCondition<T>>();

        /// <summary>
        /// Создает пустое, всегда ложное высказывание
        /// </summary>
        public Majority() {
        }

        /// <summary>
        /// Создает высказывание из списка функций 
        /// выбора v=>bool.
        /// </summary>
        /// <param name="items">Список функция</param>
        public Majority(params Func<T, bool>[] items) {
            // Each function is wrapped with a null name, so an empty params array yields an empty,
            // always-false majority.
            foreach (var f in items) {
                addCondition(f);
            }
        }

        /// <summary>
        /// Создает высказывание из списка 
        /// высказываний.
        /// </summary>
        /// <param name="items">Список высказываний</param>
        public Majority(params iCondition<T>[] items) {
            foreach (var f in items) {
                addCondition(f);
            }
        }

        /// <summary>
        /// Возвращает входные высказывания этого 
        /// высказывания.
        /// </summary>
        public IEnumerable<iCondition<T>> Conditions {
            get { return conditions; }
        }

        /// <summary>
        /// Добавляет еще одно высказывание 
        /// в состав входных данных.
        /// </summary>
        /// <param name="c">Высказывание</param>
        public void addCondition(iCondition<T> c) {
            // A null entry would throw later inside test, so it is rejected here, before the list
            // changes.
            if (c == null) {
                throw new ArgumentNullException(nameof(c));
            }
            conditions.Add(c);
        }

        /// <summary>
        /// Добавляет еще одно высказывание 
        /// в состав входных данных.
        /// </summary>
        /// <param name="c">Высказывание</param>
        public void addCondition(Func<T, bool> c) {
            if (c == null) {
                throw new ArgumentNullException(nameof(c));
            }
            conditions.Add(new Test<T>(c, null));
        }

        /// <summary>
        /// Выполняет логическое тестирование 
        /// для v.
        /// </summary>
        /// <param name="v">Данные</param>
        /// <returns>Истина или Ложь</returns>
        public bool test(T v) {
            if (conditions.Count == 0) {
                return false;
            }
            // Every condition is evaluated with no short-circuit, so each one's side effects
            // always run.
            int t = 0;
            foreach (var z in conditions) {
                if (z.test(v)) {
                    t++;
                }
            }
            // A strict majority is needed, so a tie is false: 2 of 4 gives 0.5, which fails, while
            // 3 of 5 gives 0.6, which passes.
            return ((double)t / (double)conditions.Count) > 0.5;
        }

        /// <summary>
        /// Возвращает текстовое представление 
        /// этого высказывания.
        /// </summary>
        public override string ToString() {
            var ret = new StringBuilder();
            ret.Append("majority(");
            foreach (var t in conditions) {
                ret.Append(t.ToString());
                ret.Append(", ");
            }
            if (conditions.Count > 0) {
                // This removes the trailing ", " left after the last item; with no items the
                // output is "majority()".
                ret.Length -= 2;
            }
            ret.Append(")");
            return ret.ToString();
        }
    }
}

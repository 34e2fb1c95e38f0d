using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears.Filter {

    /// <summary>
    /// Конструктор высказываний из функций и других 
    /// высказываний.
    /// </summary>
    public class ConditionBuilder<T> {

        /// <summary>
        /// Доступные операции, по возрастанию приоритета.
        /// Выше приоритет - больше число.
        /// </summary>
        private enum eOp {
            /// <summary>
            /// The order of these members is the precedence used by push: Not binds tightest, then
            /// Nand and And, then Xor, Nor and Or.
            /// </summary>
            Open,
            Close,
            Or,
            Nor,
            Xor,
            And,
            Nand,
            Not
        }

        /// <summary>
        /// Стек операций.
        /// </summary>
        private Stack<eOp> stack = new Stack<eOp>();

        /// <summary>
        /// Стек результирующих высказываний.
        /// </summary>
        private Stack<iCondition<T>> result = new Stack<iCondition<T>>();

        /// <summary>
        /// Конструктор высказываний.
        /// </summary>
        public ConditionBuilder() {
        }

        /// <summary>
        /// True.
        /// </summary>
        public ConditionBuilder<T> True {
            get {
                push(Filter.True<T>.Value);
                return this;
            }
        }

        /// <summary>
        /// False.
        /// </summary>
        public ConditionBuilder<T> False {
            get {
                push(Filter.False<T>.Value);
                return this;
            }
        }

        /// <summary>
        /// Добавляет новую функции выбора.
        /// </summary>
        /// <param name="c">Функция выбора</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> test(Func<T, bool> c, String name = null) {
            if (c == null) {
                // A null function throws NullReferenceException here, not ArgumentNullException as
                // in Majority.
                throw new NullReferenceException(nameof(c));
            }
            push(new Test<T>(c, name));
            return this;
        }
        
        /// <summary>
        /// Добавляет новое высказывание.
        /// </summary>
        /// <param name="c">Высказывание</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> test(iCondition<T> c) {
            if (c == null) {
                throw new NullReferenceException(nameof(c));
            }
            push(c);
            return this;
        }

        /// <summary>
        /// Оператор логического НЕ.
        /// </summary>
        public ConditionBuilder<T> NOT {
            get {
                push(eOp.Not);
                return this;
            }
        }

        /// <summary>
        /// Оператор логического И.
        /// </summary>
        public ConditionBuilder<T> AND {
            get {
                push(eOp.And);
                return this;
            }
        }

        /// <summary>
        /// Оператор логического И-НЕ.
        /// </summary>
        public ConditionBuilder<T> NAND {
            get {
                push(eOp.Nand);
                return this;
            }
        }

        /// <summary>
        /// Оператор логического ИЛИ.
        /// </summary>
        public ConditionBuilder<T> OR {
            get {
                push(eOp.Or);
                return this;
            }
        }

        /// <summary>
        /// Оператор логического ИЛИ-НЕ.
        /// </summary>
        public ConditionBuilder<T> NOR {
            get {
                push(eOp.Nor);
                return this;
            }
        }

        /// <summary>
        /// Оператор логического исключающего ИЛИ.
        /// </summary>
        public ConditionBuilder<T> XOR {
            get {
                push(eOp.Xor);
                return this;
            }
        }

        /// <summary>
        /// Кодирует "(".
        /// </summary>
        public ConditionBuilder<T> OPEN {
            get {
                push(eOp.Open);
                return this;
            }
        }

        /// <summary>
        /// Кодирует ")".
        /// </summary>
        public ConditionBuilder<T> CLOSE {
            get {
                push(eOp.Close);
                return this;
            }
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если хотя бы одна из функций c истина.
        /// </summary>
        /// <param name="cons">Функции выбора</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> any(params Func<T, bool>[] cons) {
            push(new Any<T>(cons));
            return this;
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если хотя бы одно из cons истина.
        /// </summary>
        /// <param name="cons">Высказывания</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> any(params iCondition<T>[] cons) {
            push(new Any<T>(cons));
            return this;
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если все функции c истина.
        /// </summary>
        /// <param name="cons">Функции выбора</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> all(params Func<T, bool>[] cons) {
            push(new All<T>(cons));
            return this;
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если все cons истина.
        /// </summary>
        /// <param name="cons">Высказывания</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> all(params iCondition<T>[] cons) {
            push(new All<T>(cons));
            return this;
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если истинно большинство функций из cons.
        /// </summary>
        /// <param name="cons">Функции выбора</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> majority(params Func<T, bool>[] cons) {
            push(new Majority<T>(cons));
            return this;
        }

        /// <summary>
        /// Добавляет высказывание, истинное, 
        /// если истинно большинство cons истинны.
        /// </summary>
        /// <param name="cons">Высказывания</param>
        /// <returns>Себя</returns>
        public ConditionBuilder<T> majority(params iCondition<T>[] cons) {
            push(new Majority<T>(cons));
            return this;
        }

        /// <summary>
        /// Заканчивает формирование высказывания 
        /// и возвращает его.
        /// </summary>
        /// <returns>Высказывание</returns>
        public iCondition<T> complete() {
            // Operators still pending are applied from highest to lowest, so an unmatched Open
            // reaches collapse and throws.
            while (stack.Count != 0) {
                collapse(stack.Pop());
            }
            // Zero results means nothing was pushed; more than one means operands are missing
            // operators between them.
            if (result.Count != 1) {
                throw new Exception("Нарушение структуры выражения");
            }
            var ret = result.Pop();
            // The builder is emptied so it can be reused for the next expression.
            stack.Clear();
            result.Clear();
            return ret;
        }

        /// <summary>
        /// Помещает новую функцию выбора в 
        /// результирующий стек.
        /// </summary>
        /// <param name="c">Функция выбора</param>
        private void push(iCondition<T> c) {
            result.Push(c);
        }

        /// <summary>
        /// Помещает новую операцию в стек 
        /// операций.
        /// </summary>
        /// <param name="c">Операция</param>
        private void push(eOp c) {
            // A close applies every pending operator back to the nearest open, and the open itself
            // is then dropped.
            if (c == eOp.Close) {
                while (true) {
                    if (stack.Count == 0) {
                        throw new Exception("Нарушение порядка скобок в выражении");
                    }
                    var t = stack.Pop();
                    if (t == eOp.Open) {
                        break;
                    }
                    collapse(t);
                }
                return;
            }
            if (c == eOp.Open) {
                stack.Push(c);
                return;
            }
            // Operators of equal or higher precedence are applied first, so binary operators group
            // left to right: a OR b OR c becomes (a OR b) OR c.
            while (stack.Count != 0 && stack.Peek() >= c) {
                collapse(stack.Pop());
            }
            stack.Push(c);
        }

        /// <summary>
        /// Обрабатывает полученную от push операцию op.
        /// </summary>
        /// <param name="op">Операция</param>
        private void collapse(eOp op) {
            if (op == eOp.Not) {
                if (result.Count < 1) {
                    throw new Exception("Нарушение структуры выражения");
                }
                // Not applies to the operand pushed last, so NOT must come before its operand.
                result.Push(new Not<T>(result.Pop()));
            } else {
                if (result.Count < 2) {
                    throw new Exception("Нарушение структуры выражения");
                }
                // The stack returns the right operand first, so b is the left one and the original
                // order is kept.
                var a = result.Pop();
                var b = result.Pop();
                iCondition<T> t = null;
                switch (op) {
                    case eOp.Or: t = new Or<T>(b, a); break;
                    case eOp.Nor: t = new Not<T>(new Or<T>(b, a)); break;
                    case eOp.Xor: t = new Xor<T>(b, a); break;
                    case eOp.And: t = new And<T>(b, a); break;
                    case eOp.Nand: t = new Not<T>(new And<T>(b, a)); break;
                    // An Open reaching collapse means a bracket was never closed.
                    case eOp.Open: throw new Exception("Нарушение порядка скобок в выражении");
                    default:
                        throw new Exception("Неизвестная операция");
                }
                result.Push(t);
            }
        }
    }
}

/*
 * Represents a call of an iMethod in the syntax graph. ExpressionBuilder sets TopOfResultStack
 * when the name is pushed and later adds the call's arguments in written order. evaluate checks
 * the argument count before invoking.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears.Script {

    /// <summary>
    /// Метод является iNode<T> в синтаксическом графе.
    /// </summary>
    public class MethodNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; set; }
        public eNodeType Type { get { return eNodeType.Method; } }
        /// <summary>
        /// 255 makes a pending call collapse before any binary operator pushed after it whose
        /// precedence is 255 or less.
        /// </summary>
        public int Precedence { get { return 255; } }
        public iMethod<T> Value { get; set; }
        private List<iNode<T>> args = new List<iNode<T>>();
        /// <summary>
        /// This is the result-stack depth at push time; collapse subtracts it from the current
        /// depth to get the argument count.
        /// </summary>
        public int TopOfResultStack { get; set; }
        public MethodNode(string name, iMethod<T> v) {
            Value = v;
            Name = name;
        }
        public void addArg(iNode<T> item) {
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }
            args.Add(item);
        }
        public T evaluate() {
            // A negative ArgsCount accepts any number of arguments.
            if (Value.ArgsCount >= 0) {
                if (args.Count < Value.ArgsCount) {
                    throw new Exception("В функцию " + Name +
                        " переданно меньше " + Value.ArgsCount + " аргументов.");
                }
                if (args.Count > Value.ArgsCount) {
                    throw new Exception("В функцию " + Name +
                        " переданно больше " + Value.ArgsCount + " аргументов.");
                }
            }
            // invoke receives the argument nodes unevaluated, and the node it returns is evaluated
            // for the result.
            return Value.invoke(args).evaluate();
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }
}

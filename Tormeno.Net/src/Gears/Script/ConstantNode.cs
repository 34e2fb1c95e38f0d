/*
 * Wraps a named constant from an iApi. Evaluating it evaluates the node held by the constant's
 * Value, and member lookups by name go to the constant itself.
 */
using System;

namespace Tormeno.Net.Gears.Script {
    /// <summary>
    /// Конcтанта якляется iNode<T> в синтаксическом графе.
    /// </summary>
    public class ConstantNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; set; }
        public eNodeType Type { get { return eNodeType.Const; } }
        public int Precedence { get { return -1; } }
        public iVariable<T> Value { get; set; }
        public ConstantNode(string name, iVariable<T> v) {
            Name = name;
            Value = v;
        }
        /// <summary>
        /// Constants are leaves: ExpressionBuilder puts them on its result stack and never adds
        /// arguments to them.
        /// </summary>
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            return Value.Value.evaluate();
        }
        public iNode<T> select(string item_name) {
            return Value.select(item_name);
        }
    }
}

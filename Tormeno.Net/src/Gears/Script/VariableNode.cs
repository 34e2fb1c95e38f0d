/*
 * Wraps a named variable from an iApi. evaluate reads the variable's Value node each time it runs,
 * not once at parse time, and evaluates it.
 */
using System;

namespace Tormeno.Net.Gears.Script {
    /// <summary>
    /// Переменная являтся iNode<T> в синтаксическом графе.
    /// </summary>
    public class VariableNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; set; }
        public eNodeType Type { get { return eNodeType.Variable; } }
        public int Precedence { get { return -1; } }
        public iVariable<T> Value { get; set; }
        public VariableNode(string name, iVariable<T> v) {
            Value = v;
            Name = name;
        }
        public void addArg(iNode<T> item) {
            throw new NotSupportedException();
        }
        public T evaluate() {
            return Value.Value.evaluate();
        }
        public iNode<T> select(string item_name) {
            // Member lookups by name are passed on to the variable.
            return Value.select(item_name);
        }
    }
}

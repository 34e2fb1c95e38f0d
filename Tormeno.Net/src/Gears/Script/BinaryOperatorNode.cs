/*
 * Represents a binary operator in the syntax graph. ExpressionBuilder.collapse fills its two
 * operand slots, left operand first. evaluate hands both operand nodes, not their values, to the
 * operator's calc and then evaluates the node that calc returns.
 */
using System;

namespace Tormeno.Net.Gears.Script {
    /// <summary>
    /// Бинарный оператор является iNode<T> в 
    /// синтаксическом графе.
    /// </summary>
    public class BinaryOperatorNode<T> : iNode<T>, iAggregate<T> {
        public string Name { get; set; }
        public eNodeType Type { get { return eNodeType.BinaryOperator; } }
        /// <summary>
        /// Taken from the operator, so ExpressionBuilder can decide from it when this node
        /// collapses ahead of the next operator.
        /// </summary>
        public int Precedence { get { return Value.Precedence; } }
        public iBinaryOperator<T> Value { get; set; }
        private int operands_count;
        private iNode<T>[] operands = new iNode<T>[2];
        public BinaryOperatorNode(string name, iBinaryOperator<T> v) {
            Value = v;
            Name = name;
            operands_count = 0;
        }
        public void addArg(iNode<T> item) {
            if (item == null) {
                throw new ArgumentNullException(nameof(item));
            }
            // A third operand is refused. Slot 0 holds the left operand and slot 1 the right, in
            // the order collapse adds them.
            if (operands_count >= 2) {
                throw new Exception("В бинарный оператор " + Name +
                    " передано больше 2 операндов.");
            }
            operands[operands_count++] = item;
        }
        public T evaluate() {
            if (operands_count != 2) {
                throw new Exception("В бинарный оператор " + Name +
                    " передано меньше 2 операндов.");
            }
            // Operands go in as nodes, so calc decides whether and when each is evaluated.
            return Value.calc(operands[0], operands[1]).evaluate();
        }
        public iNode<T> select(string item_name) {
            return null;
        }
    }
}

/*
 * Turns the flat stream of nodes from Script.parse into expression trees, using an operator stack
 * and a result stack as in the shunting-yard algorithm. Operands go straight to the result stack.
 * Operators, methods and open brackets wait on the operator stack until precedence, a closing
 * bracket, a comma or the end forces a collapse. A collapse pops the node's operands from the
 * result stack, attaches them with addArg and pushes the finished node back. Each ';' calls end,
 * which leaves one tree per statement, and complete returns those trees in source order.
 */
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Gears.Script {

    /// <summary>
    /// Конструктор выражений, на основании данных 
    /// поступющих от токинайзера.
    /// </summary>
    internal class ExpressionBuilder<T> {

        /// <summary>
        /// Стек операций.
        /// </summary>
        private Stack<iNode<T>> op_stack = new Stack<iNode<T>>();

        /// <summary>
        /// Результирующий стек.
        /// </summary>
        private Stack<iNode<T>> result_stack = new Stack<iNode<T>>();

        /// <summary>
        /// Создает конструктор выражений.
        /// </summary>
        public ExpressionBuilder() {
        }

        /// <summary>
        /// Заносит в конструктор node.
        /// </summary>
        /// <param name="node">Нод</param>
        /// <returns>Себя</returns>
        public ExpressionBuilder<T> push(iNode<T> node) {
            // With precedence 2 from Script, a waiting '(' stops any operator of higher precedence
            // from collapsing past it.
            if (node.Type == eNodeType.Open) {
                op_stack.Push(node);
                return this;
            }
            // ')' collapses everything back to the matching '(' and discards both brackets. If no
            // '(' is found, the brackets are unbalanced.
            if (node.Type == eNodeType.Close) {
                while (true) {
                    if (op_stack.Count == 0) {
                        throw new Exception("Нарушение порядка скобок в выражении");
                    }
                    var t = op_stack.Pop();
                    if (t.Type == eNodeType.Open) {
                        break;
                    }
                    collapse(t);
                }
                return this;
            }
            // ',' collapses the current argument but keeps the '(' on the stack. The argument
            // stays as its own entry on the result stack for the method to collect later.
            if (node.Type == eNodeType.Comma) {
                while (true) {
                    if (op_stack.Count == 0) {
                        throw new Exception("Нарушение порядка скобок в выражении");
                    }
                    if (op_stack.Peek().Type == eNodeType.Open) {
                        break;
                    }
                    collapse(op_stack.Pop());
                }
                return this;
            }
            if (node.Type == eNodeType.Method) {
                var met = node as MethodNode<T>;
                // Records the result count before the arguments. For f(a, b) with nothing before
                // it, this is 0 and the stack holds 2 after ')', so collapse finds 2 arguments.
                met.TopOfResultStack = result_stack.Count;
                op_stack.Push(met);
                return this;
            }
            if (node.Type == eNodeType.BinaryOperator) {
                var bop = node as BinaryOperatorNode<T>;
                while (op_stack.Count != 0) {
                    // Pending operators of equal or higher precedence collapse first, so x op y op
                    // z groups as (x op y) op z.
                    if (op_stack.Peek().Precedence < bop.Precedence) {
                        break;
                    }
                    collapse(op_stack.Pop());
                }
                op_stack.Push(bop);
                return this;
            }
            // Variables, constants, literals and values are operands and go straight to the result
            // stack.
            result_stack.Push(node);
            return this;
        }

        /// <summary>
        /// Сворачивает все выражения в конструкторе.
        /// </summary>
        /// <returns>Себя</returns>
        public ExpressionBuilder<T> end() {
            // Called at ';'. The finished statement stays on the result stack as a separate entry,
            // and the next statement builds on top of it.
            while (op_stack.Count != 0) {
                collapse(op_stack.Pop());
            }
            return this;
        }

        /// <summary>
        /// Сворачивает все выражения в конструкторе и 
        /// возвращает результат операции.
        /// </summary>
        /// <returns>Выражения</returns>
        public iNode<T>[] complete() {
            while (op_stack.Count != 0) {
                collapse(op_stack.Pop());
            }
            // Copies bottom-up so that ret[0] is the first statement: with 3 entries, i starts at
            // 2 and the top entry lands in ret[2].
            iNode<T>[] ret = new iNode<T>[result_stack.Count];
            int i = result_stack.Count - 1;
            while (result_stack.Count != 0) {
                ret[i--] = result_stack.Pop();
            }
            return ret;
        }

        /// <summary>
        /// Сворачивает структуру, строит цеочку нодов в синтаксическом графе.
        /// </summary>
        /// <param name="op">Оператор</param>
        private void collapse(iNode<T> op) {
            switch (op.Type) {
                case eNodeType.BinaryOperator: {
                        if (result_stack.Count < 2) {
                            throw new Exception("Нарушение структуры выражения");
                        }
                        // The top of the stack is the right operand because it was pushed last.
                        var operand2 = result_stack.Pop();
                        var operand1 = result_stack.Pop();
                        op.addArg(operand1);
                        op.addArg(operand2);
                        break;
                    }
                case eNodeType.Method:
                    var met = op as MethodNode<T>;
                    // Counts every result pushed since the method was pushed, so a call with no
                    // arguments gives 0.
                    int stepsToTop = result_stack.Count - met.TopOfResultStack;
                    if (met.Value.ArgsCount >= 0 && stepsToTop != met.Value.ArgsCount) {
                        throw new Exception("Число фактических аргументов фунции " +
                            met.Name + " не равно задекларированному.");
                    }
                    // Popping yields the arguments last-first, so they are collected from the end
                    // and added in their written order.
                    var args = new iNode<T>[stepsToTop];
                    for (int i = stepsToTop - 1; i >= 0; i--) {
                        args[i] = result_stack.Pop();
                    }
                    for (int i = 0; i < stepsToTop; i++) {
                        op.addArg(args[i]);
                    }
                    break;
                // An '(' reached here was never closed.
                case eNodeType.Open:
                    throw new Exception("Нарушение порядка скобок в выражении");
                default:
                    throw new Exception("Неизвестная операция");
            }
            // The finished node becomes an operand for whatever collapses next.
            result_stack.Push(op);
        }
    }
}

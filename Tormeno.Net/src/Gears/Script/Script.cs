/*
 * Compiles a script string once, at construction, into an array of expression trees, then
 * evaluates them on each run. parse reads tokens and resolves names against the iApi context,
 * following dotted paths into nested APIs. It wraps brackets, commas and literals in their own
 * nodes and feeds everything to an ExpressionBuilder, with ';' closing a statement. run evaluates
 * every statement in order and returns the last value.
 */
using System;

namespace Tormeno.Net.Gears.Script {
    /// <summary>
    /// Исполняемый скрипт, полностью трансформированный в высказывание.
    /// </summary>
    public class Script<Q> {

        /// <summary>
        /// Вычисляемые выражения, в порядке их вычисления.
        /// Результатом скрипта считается значение последнего 
        /// выражения в массиве.
        /// </summary>
        private iNode<Q>[] expressions;

        /// <summary>
        /// Создает исполняемый скрипт src в конктексте интерфейса context.
        /// </summary>
        /// <param name="src">Скрипт</param>
        /// <param name="context">Контекст</param>
        public Script(string src, iApi<Q> context) {
            // Api is set before parsing, and any parse error propagates out of the constructor.
            Api = context;
            parse(src, context);
        }

        /// <summary>
        /// Контекст исполнения.
        /// </summary>
        public iApi<Q> Api { get; private set; }

        /// <summary>
        /// Исполняет скрипт.
        /// </summary>
        /// <returns>Результат</returns>
        public Q run() {
            if (expressions == null) {
                throw new Exception("Unknown equation.");
            }
            // A script with no statements returns default(Q).
            Q ret = default(Q);

            // Every statement is evaluated in order, but only the value of the last one is
            // returned.
            foreach (var i in expressions) {
                ret = i.evaluate();
            }

            return ret;
        }

        /// <summary>
        /// Получает строковое представление скрипта, подготавливают вычислительные 
        /// граф, в десколько шагов.
        /// </summary>
        /// <param name="src">Скрипт</param>
        /// <param name="context">Контекст</param>
        private void parse(String src, iApi<Q> context) {
            ExpressionBuilder<Q> builder = new ExpressionBuilder<Q>();
            Libs.Tokenizer tok = new Libs.Tokenizer();
            tok.Source = new System.IO.StringReader(src);
            while (true) {
                var t = tok.popToken();
                if (t.Type == Libs.eToken.EOF) {
                    break;
                }
                // An atom may start a dotted path. For a.b.c, a and b are looked up as nested APIs
                // starting from the context, and c is resolved in the last one.
                if (t.Type == Libs.eToken.Atom) {
                    iApi<Q> api = context;
                    while (Libs.TokenizerHelper.trySkip(tok, Libs.eToken.Dot)) {
                        api = api.getApi(t.Value);
                        if (api == null) {
                            throw new Exception("Нет api с именем " + t.Value);
                        }
                        // After a dot, the next token must be another name.
                        t = tok.popToken();
                        if (t.Type != Libs.eToken.Atom) {
                            throw new Exception("Висящая точка");
                        }
                    }
                    // find checks variables, then methods, then operators, then constants, so the
                    // first kind that has the name wins.
                    var s = find(api, t.Value);
                    if (s == null) {
                        throw new Exception("Unknown symbol " + t.Value);
                    }
                    // Item2 builds a fresh node for each occurrence, since operator and method
                    // nodes keep their own arguments and stack position.
                    builder.push(s.Item2());
                    continue;
                }
                if (t.Type == Libs.eToken.BraceLeft) {
                    // With precedence 2 for '(', a binary operator of precedence 2 or less pushed
                    // after it would pop the '(', and collapse rejects that as a bracket error.
                    builder.push(new ControlNode<Q>("(", eNodeType.Open, 2));
                    continue;
                }
                if (t.Type == Libs.eToken.BraceRight) {
                    builder.push(new ControlNode<Q>(")", eNodeType.Close, 3));
                    continue;
                }
                if (t.Type == Libs.eToken.Comma) {
                    builder.push(new ControlNode<Q>(",", eNodeType.Comma, 1));
                    continue;
                }
                if (t.Type == Libs.eToken.Integer) {
                    // Literals keep only their text. Conversion is left to whatever method or
                    // operator receives the node.
                    builder.push(new LiteralNode<Q>(eNodeType.IntegerLiteral, t.Value));
                    continue;
                }
                if (t.Type == Libs.eToken.Real) {
                    builder.push(new LiteralNode<Q>(eNodeType.RealLiteral, t.Value));
                    continue;
                }
                if (t.Type == Libs.eToken.String) {
                    builder.push(new LiteralNode<Q>(eNodeType.StringLiteral, t.Value));
                    continue;
                }
                if (t.Type == Libs.eToken.Semi) {
                    // ';' ends the current statement so the next one builds a separate tree.
                    builder.end();
                    continue;
                }
                // Any other token, such as an operator symbol, is looked up by its text in the
                // root context only, never in a nested API.
                var so = find(context, t.Value);
                if (so == null) {
                    throw new Exception("Unknown symbol " + t.Value);
                }
                builder.push(so.Item2());
            }

            // Each ';'-separated statement becomes one array entry, in source order.
            expressions = builder.complete();
        }

        /// <summary>
        /// Возвращает кортеж, в первом значении обоозначает тип нода,
        /// во втором - метод, который этот нод может создать.
        /// </summary>
        private Tuple<eNodeType, Func<iNode<T>>> find<T>(iApi<T> self, string name) {
            var v = self.getVar(name);
            if (v != null) {
                return new Tuple<eNodeType, Func<iNode<T>>>(eNodeType.Variable,
                    () => { return new VariableNode<T>(name, v); });
            }
            var m = self.getFunc(name);
            if (m != null) {
                return new Tuple<eNodeType, Func<iNode<T>>>(eNodeType.Method,
                    () => { return new MethodNode<T>(name, m); });
            }
            var op = self.getOperator(name);
            if (op != null) {
                return new Tuple<eNodeType, Func<iNode<T>>>(eNodeType.BinaryOperator,
                    () => { return new BinaryOperatorNode<T>(name, op); });
            }
            var cnst = self.getConst(name);
            if (cnst != null) {
                return new Tuple<eNodeType, Func<iNode<T>>>(eNodeType.Const,
                    () => { return new ConstantNode<T>(name, cnst); });
            }
            // A null result makes parse report an unknown symbol.
            return null;
        }
    }
}

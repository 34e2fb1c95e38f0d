/*
 * Parses text conditions of the form "operand operator operand" and evaluates them against values
 * supplied by a resolver. ComparisonParser splits the text into two operand paths and an operator.
 * Comparison holds these and resolves both operands each time it is checked. Condition groups
 * comparisons into branches: comparisons inside a branch are ANDed and branches are ORed. The
 * parser is one static instance, so every Comparison.parse call reuses the same tokenizer and
 * replaces its source each time.
 */
using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Tormeno.Net.Desc.DSL.Scheme
{
    /// <summary>
    /// Keeps the operand text unparsed; its meaning comes only when a resolver looks it up, so the
    /// same comparison can be checked against different contexts.
    /// </summary>
    public class Operand
    {
        public Operand(string src)
        {
            this.Source = src;
        }

        public string Source { get; }

        public Instance resolve(iOperandResolver resolver)
        {
            return resolver.resolve(Source);
        }
    }

    public class Comparison
    {
        private static ComparisonParser parser = new ComparisonParser();
        public static Comparison parse(string src)
        {
            return parser.parse(src);
        }

        public Comparison(eComparisonOperator c, string a, string b)
        {
            this.Operation = c;
            this.A = new Operand(a);
            this.B = new Operand(b);
        }

        public eComparisonOperator Operation { get; }
        public Operand A { get; }
        public Operand B { get; }
        /// <summary>
        /// Resolves A before B, so a missing A is reported without touching B; both values and the
        /// operator then go to InstanceComparer.
        /// </summary>
        public bool compare(iOperandResolver resolver)
        {
            Instance op_a = A.resolve(resolver);
            if (op_a == null) throw new Exception(string.Format("Не удалось найти значение {0}", this.A.Source));
            Instance op_b = B.resolve(resolver);
            if (op_b == null) throw new Exception(string.Format("Не удалось найти значение {0}", this.B.Source));
            return InstanceComparer.compare(Operation, op_a, op_b);
        }

        /// <summary>
        /// For example, Less with operands "x.y" and "5" prints as "Less(x.y, 5)".
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}({1}, {2})", this.Operation, this.A.Source, this.B.Source);
        }

    }

    /// <summary>
    /// A disjunction of conjunctions: the condition holds when every comparison in at least one
    /// branch holds.
    /// </summary>
    public class Condition
    {
        /// <summary>
        /// Shared sentinel for the no-branch state. Empty tests identity with it, and both add
        /// methods swap in a fresh list before adding, so the shared instance is never filled.
        /// </summary>
        static List<List<Comparison>> empty = new List<List<Comparison>>(1);
        private List<List<Comparison>> branches = empty;

        public Condition()
        {
        }

        /// <summary>
        /// True only while no branch was ever added; a condition with one branch that holds no
        /// comparisons is not Empty.
        /// </summary>
        public bool Empty
        {
            get
            {
                return branches == empty;
            }
        }
        public IReadOnlyList<IReadOnlyList<Comparison>> Branches
        {
            get
            {
                return branches;
            }
        }
        /// <summary>
        /// Each call opens a new OR-branch. The given comparisons are copied, so later changes to
        /// the caller's sequence do not reach the condition.
        /// </summary>
        public void addBranch(IEnumerable<Comparison> branch = null)
        {
            if (branches == empty) branches = new List<List<Comparison>>();

            branches.Add(branch == null ? new List<Comparison>() : new List<Comparison>(branch));
        }

        /// <summary>
        /// Appends to the newest branch, creating the first branch when none exists.
        /// </summary>
        public void addComparisonToLastBranch(Comparison c)
        {
            if (c == null) throw new ArgumentNullException("c");
            if (branches == empty) branches = new List<List<Comparison>>();
            if (branches.isEmpty()) branches.Add(new List<Comparison>());
            branches.last().Add(c);
        }

        /// <summary>
        /// The return value reports only whether evaluation finished; the truth of the condition is
        /// in result. With no branches result stays true, and a branch with no comparisons also
        /// matches. Example: branches [[a,b],[c]] with a true, b false and c true: the first branch
        /// stops at b and sets result false, then the second branch matches and result becomes
        /// true.
        /// </summary>
        public bool tryCheckCondition(iOperandResolver resolver, out bool result, out Exception error)
        {
            error = null;
            result = true;
            try
            {
                for (int i = 0; i < branches.Count; i++)
                {
                    List<Comparison> sub = branches[i];
                    bool matched = true;
                    for (int j = 0; j < sub.Count; j++)
                    {
                        // Stops the branch at its first false comparison, so the later comparisons
                        // in it are never resolved.
                        if (sub[j].compare(resolver) == false)
                        {
                            matched = false;
                            break;
                        }
                    }
                    if (matched)
                    {
                        result = true;
                        return true;
                    }
                    result = false;
                }

            }
            catch(Exception e)
            {
                // Any resolver or comparer failure ends evaluation; result then holds whatever
                // value was reached before the throw.
                error = e;
                return false;
            }

            return true;
        }
    }

    class ComparisonParser
    {
        public const char cOptionalPrefixChar = '$';
        /// <summary>
        /// Tells the tokenizer which character pairs form one token, and turns operator tokens into
        /// eComparisonOperator values.
        /// </summary>
        class OperatorParser : iDigraphLibrary
        {
            public bool isDigraph(char c1, char c2)
            {
                // Accepts "==", "!=", "<=" and ">="; a single '<' or '>' arrives as an angle token
                // instead.
                return c2 == '=' && (c1 == '=' || c1 == '!' || c1 == '<' || c1 == '>');
            }
            public eComparisonOperator parse(Tokenizer st)
            {
                Token op = st.popToken();
                eComparisonOperator oper;

                if (tryParse(op, out oper) == false) throw new Exception(string.Format("Найден неизвестный оператор сравнения '{0}'", op.Value));
                return oper;
            }
            /// <summary>
            /// op is set to Equal even when false is returned, so callers must check the return
            /// value.
            /// </summary>
            public static bool tryParse(Token tok, out eComparisonOperator op)
            {
                op = eComparisonOperator.Equal;
                if (tok.Type == eToken.AngleLeft) op = eComparisonOperator.Less;
                else if (tok.Type == eToken.AngleRight) op = eComparisonOperator.Great;
                else if (tok.Type == eToken.Digraph)
                {
                    if (tok.Value == "==") op = eComparisonOperator.Equal;
                    else if (tok.Value == "!=") op = eComparisonOperator.NotEqual;
                    else if (tok.Value == "<=") op = eComparisonOperator.LessEqual;
                    else if (tok.Value == ">=") op = eComparisonOperator.GreatEqual;
                    else return false;
                }
                else return false;

                return true;
            }
        }
        Tokenizer parser = new Tokenizer();
        OperatorParser op_parser = new OperatorParser();

        /// <summary>
        /// Comments and end-of-line tokens are turned off, and the digraph library is installed so
        /// two-character operators arrive as single Digraph tokens.
        /// </summary>
        public ComparisonParser()
        {
            parser.UseCommentToken = false;
            parser.UseEndOfLineToken = false;
            parser.DigraphLibrary = op_parser;
        }

        /// <summary>
        /// For "$dev.mode == 3" this yields A "$dev.mode", operator Equal and B "3".
        /// </summary>
        public Comparison parse(String src)
        {
            TextReader tr = new StringReader(src);
            parser.Source = tr;
            // reset is called after Source is set on every parse, because one tokenizer serves all
            // calls.
            parser.reset();
            string a = parseOperand();
            eComparisonOperator op = op_parser.parse(parser);
            string b = parseOperand();
            return new Comparison(op, a, b);
        }

        /// <summary>
        /// Reads an optional '$' prefix, then dot-separated atoms; an integer ends the operand. So
        /// "a.0" gives "a.0" and a bare "5" gives "5". Any other token throws.
        /// </summary>
        private string parseOperand()
        {
            StringBuilder sb = new StringBuilder();
            if ( parser.trySkip(cOptionalPrefixChar))
            {
                sb.Append(cOptionalPrefixChar);
            }

            while(true)
            {
                Token t = parser.popToken();
                if (t.Type == eToken.Atom)
                {
                    sb.Append(t.Value);
                // Without a following dot the operand ends after this atom.
                if (parser.trySkip(eToken.Dot)) sb.Append('.');
                else return sb.ToString();
                }else if (t.Type== eToken.Integer)
                {
                    sb.Append(t.Value);
                    return sb.ToString();
                }
                else
                {
                    throw new Exception(string.Format("Неизвестный токен '{0}'", t.Value));
                }
            }
        }
    }
}

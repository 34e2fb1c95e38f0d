/*
 * Builds and walks trees of integer-field query conditions, and writes them out as a MongoDB-style
 * filter. QueryExpressionBuilder keeps a stack of open groups. Each comparison method appends a
 * leaf to the group on top, the open methods attach a new group there and push it, close pops it,
 * and done hands the lone root to a QueryExpression. Walking works as a visitor: a group reports
 * itself to the observer, then its children in insertion order, then a close, while a leaf reports
 * itself through item. MongoExporter implements that observer over a JsonWriter, and Observer
 * routes the three callbacks to optional delegates.
 */
using Tormeno.Net.Libs.Feature;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Tormeno.Net.Libs.JSON;

namespace Tormeno.Net.Data.Query
{
    public class QueryExpression
    {
        /// <summary>
        /// Starts a chain on a fresh builder whose root is an empty AND group; finish the chain
        /// with done.
        /// </summary>
        static public QueryExpressionBuilder cook()
        {
            return new QueryExpressionBuilder();
        }

        public QueryExpression()
        {
            // An empty AND root, so walking it yields one group call and one close call and
            // nothing else.
            Root = new QueryExpressionGroup(eMatchOp.AND);
        }

        public QueryExpression(QueryExpressionNode root)
        {
            this.Root = root;
        }

        public QueryExpressionNode Root { get; private set; }

        /// <summary>
        /// With a leaf as root only item is called; with a group the calls arrive in the nested
        /// order produced by QueryExpressionGroup.inspect.
        /// </summary>
        public void observe(iObserver obs)
        {
            Root.inspect(obs);
        }
    }

    public abstract class QueryExpressionNode : iComposite<QueryExpressionNode>
    {
        /// <summary>
        /// Sentinel list shared by every node that is not a group. It must stay empty, and IsGroup
        /// tells groups apart by comparing Items against this exact instance.
        /// </summary>
        static readonly List<QueryExpressionNode> _empty_list = new List<QueryExpressionNode>(1);

        protected QueryExpressionNode(eMatchOp op)
        {
            this.Op = op;
            this.Items = _empty_list;
        }

        public eMatchOp Op { get; }


        public IReadOnlyList<QueryExpressionNode> Items { get; protected set; }
        /// <summary>
        /// This is a reference comparison, not a count. A group points Items at its own child list,
        /// so an empty group still counts as a group, while each leaf keeps the sentinel and gives
        /// false.
        /// </summary>
        public bool IsGroup { get => Items != _empty_list; }

        abstract public void inspect(iObserver inspector);
    }

    public class QueryExpressionItem : QueryExpressionNode
    {
        /// <summary>
        /// Keeps the single value as a one-element array; the exporter reads single-value operators
        /// from Values[0].
        /// </summary>
        public QueryExpressionItem(eMatchOp op, string field, Int64 v) : base(op)
        {
            this.FieldName = field;
            this.Values = new Int64[] { v };
        }

        /// <summary>
        /// Copies the sequence, so later changes to the caller's collection do not reach the node;
        /// an empty sequence is accepted and gives an empty list.
        /// </summary>
        public QueryExpressionItem(eMatchOp op, string field, IEnumerable<Int64> v) : base(op)
        {
            this.FieldName = field;
            this.Values = new List<Int64>(v);
        }

        public String FieldName { get; set; }
        public IReadOnlyList<Int64> Values { get; }

        public override void inspect(iObserver inspector)
        {
            inspector.item(this);
        }
    }

    public class QueryExpressionGroup : QueryExpressionNode
    {
        /// <summary>
        /// Items points at this same list, so children added after construction show through Items.
        /// </summary>
        List<QueryExpressionNode> childs = new List<QueryExpressionNode>();

        public QueryExpressionGroup(eMatchOp op) : base(op) { Items = childs; }

        /// <summary>
        /// Children stay in the order added, which is the order inspect visits them in.
        /// </summary>
        public void addChild(QueryExpressionNode n)
        {
            if (n == null)
                throw new ArgumentNullException("n");

            childs.Add(n);
        }

        /// <summary>
        /// Pre-order walk. Every group call is matched by exactly one close after all its
        /// descendants, and MongoExporter needs that pairing to end the array or object it opened
        /// for this group.
        /// </summary>
        public override void inspect(iObserver inspector)
        {
            inspector.group(this);

            foreach (var i in Items)
                i.inspect(inspector);

            inspector.close();
        }
    }


    /// <summary>
    /// Callbacks left unset are skipped, so a caller can listen to only the events it needs.
    /// </summary>
    public class Observer : iObserver
    {
        public Observer() 
        { }

        public Action<QueryExpressionGroup> Group { get; set; }
        public Action<QueryExpressionItem> Item { get; set; }
        public Action Close { get; set; }

        public void group(QueryExpressionGroup v) => Group?.Invoke(v);
        public void item(QueryExpressionItem v) => Item?.Invoke(v);
        public void close() => Close?.Invoke();

    }


    public class QueryExpressionBuilder
    {
        /// <summary>
        /// The root stays at the bottom and the top is the group that receives new conditions; a
        /// count of one means no group is open.
        /// </summary>
        Stack<QueryExpressionGroup> stack = new Stack<QueryExpressionGroup>();


        public QueryExpressionBuilder()
        {
            stack.Push(new QueryExpressionGroup(eMatchOp.AND));
        }

        /// <summary>
        /// Appends to an existing group instead of a new root; done then returns an expression over
        /// that same object.
        /// </summary>
        public QueryExpressionBuilder(QueryExpressionGroup root)
        {
            if (root == null)
                throw new ArgumentNullException("root");

            stack.Push(root);
        }


        /// <summary>
        /// Any group opened without a matching close leaves the count above one. For example,
        /// openOr().Equal("a", 1).done() throws, while adding close() before done succeeds. Popping
        /// the root empties the stack, so any further call on this builder throws from Stack.Peek.
        /// </summary>
        public QueryExpression done()
        {
            if (stack.Count != 1)
                throw new Exception("Нарушение баланса скобок при конструировании QueryExpression");

            return new QueryExpression(stack.Pop());
        }


        /// <summary>
        /// Each comparison method appends to the innermost open group and returns the builder so
        /// calls can chain.
        /// </summary>
        public QueryExpressionBuilder Equal(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.EQ, field, v));

            return this;
        }

        public QueryExpressionBuilder NotEqual(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.NE, field, v));

            return this;
        }

        /// <summary>
        /// Меньше
        /// </summary>
        /// <param name="field"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public QueryExpressionBuilder Less(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.LT, field, v));

            return this;
        }

        /// <summary>
        /// Меньше или равно (знаешь же ^_^). Лессончик-lте
        /// </summary>
        /// <param name="field"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public QueryExpressionBuilder LessOrEqual(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.LTE, field, v));

            return this;
        }

        /// <summary>
        /// Больше
        /// </summary>
        /// <param name="field"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public QueryExpressionBuilder Greater(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.GT, field, v));

            return this;
        }

        /// <summary>
        /// Больше или равно
        /// </summary>
        /// <param name="field"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public QueryExpressionBuilder GreaterOrEqual(string field, Int64 v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.GTE, field, v));

            return this;
        }


        /// <summary>
        /// Нужно что бы значение field было среди заданных значений (values array in field)
        /// </summary>
        /// <param name="field"></param>
        /// <param name="v"></param>
        /// <returns></returns>
        public QueryExpressionBuilder In(string field, IEnumerable<Int64> v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.IN, field, v));

            return this;
        }

        public QueryExpressionBuilder NotIn(string field, IEnumerable<Int64> v)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.NIN, field, v));

            return this;
        }

        /// <summary>
        /// Stores min and max as Values[0] and Values[1]. The exporter treats min as inclusive and
        /// max as exclusive, so Range("t", 10, 20) matches 10 &lt;= t &lt; 20.
        /// </summary>
        public QueryExpressionBuilder Range(string field, Int64 min, Int64 max)
        {
            stack.Peek().addChild(new QueryExpressionItem(eMatchOp.RANGE, field, new Int64[] { min, max }));

            return this;
        }

        public QueryExpressionBuilder close()
        {
            // Fewer than two entries means only the root is left, and the root must not be popped
            // here.
            if (stack.Count < 2)
                throw new Exception("Нарушение баланса скобок при конструировании QueryExpression");

            stack.Pop();
            return this;
        }

        /// <summary>
        /// The new group is attached to its parent before it is pushed, so it is part of the tree
        /// even if nothing is added to it.
        /// </summary>
        public QueryExpressionBuilder openAnd()
        {
            var n = new QueryExpressionGroup(eMatchOp.AND);
            stack.Peek().addChild(n);
            stack.Push(n);
            return this;
        }

        public QueryExpressionBuilder openOr()
        {
            var n = new QueryExpressionGroup(eMatchOp.OR);
            stack.Peek().addChild(n);
            stack.Push(n);
            return this;
        }

        public QueryExpressionBuilder openNOr()
        {
            var n = new QueryExpressionGroup(eMatchOp.NOR);
            stack.Peek().addChild(n);
            stack.Push(n);
            return this;
        }

        public QueryExpressionBuilder openNot()
        {
            var n = new QueryExpressionGroup(eMatchOp.NOT);
            stack.Peek().addChild(n);
            stack.Push(n);
            return this;
        }
    }


    public class MongoExporter : iObserver
    {
        public MongoExporter(bool quotted_name = true, bool pretty_json = false)
        {
            this.QuottedName = quotted_name;
            PrettyFormating = pretty_json;
        }

        public bool QuottedName { get; set; }
        public bool PrettyFormating { get; set; }

        JsonWriter json;
        Stack<bool> stack;

        /// <summary>
        /// Collects the output in a string through a StringWriter over a StringBuilder.
        /// </summary>
        public String export(QueryExpression exp)
        {
            var sb = new StringBuilder(1024);
            var sw = new System.IO.StringWriter(sb);
            export(exp, sw);

            return sb.ToString();
        }

        public void export(QueryExpression exp, System.IO.TextWriter dest)
        {
           
            // Creates a new writer on each call, bound to dest with this exporter's quoting and
            // formatting flags as they are at the time of the call.
            json = new JsonWriter(dest);
            json.Pretty = this.PrettyFormating;
            json.QuottedFieldName = this.QuottedName;

            // Opens the outer JSON object before the walk and closes it after; the root group's
            // own key is written inside it.
            json.open();
            exp.observe(this);
            json.close();
        }

        #region iObserver
        void iObserver.group(QueryExpressionGroup g)
        {
            // NOT opens an object and the other group operators open arrays; the close callback
            // later ends either kind through closeAuto. A group carrying any other operator
            // throws.
            switch (g.Op)
            {
                case eMatchOp.NOT:
                    json.openObject("$not");
                    return;

                case eMatchOp.AND:
                    json.openArray("$and");
                    return;

                case eMatchOp.OR:
                    json.openArray("$or");
                    return;

                case eMatchOp.NOR:
                    json.openArray("$nor");
                    return;


                default:
                    throw new ArgumentOutOfRangeException("Op", g.Op, null);
            }
        }

        void iObserver.item(QueryExpressionItem v)
        {

            // EQ writes field: value directly. The other single-value operators write field: {
            // $op: value }, so LessOrEqual("a", 5) gives a: { $lte: 5 }.
            switch (v.Op)
            {
                case eMatchOp.EQ:
                    json.pushInteger(v.FieldName, v.Values[0]);
                    return;

                case eMatchOp.NE:
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$ne", v.Values[0]);
                    json.closeObject(); // }
                    return;

                case eMatchOp.GT:
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$gt", v.Values[0]);
                    json.closeObject(); // }
                    return;

                case eMatchOp.GTE:
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$gte", v.Values[0]);
                    json.closeObject(); // }
                    return;

                case eMatchOp.LT:
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$lt", v.Values[0]);
                    json.closeObject(); // }
                    return;

                case eMatchOp.LTE:
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$lte", v.Values[0]);
                    json.closeObject(); // }
                    return;

                // The list forms write each value as an unnamed array element, so In("a", [1, 2])
                // gives a: { $in: [1, 2] }; an empty list gives an empty array.
                case eMatchOp.IN:
                    json.openObject(v.FieldName); // field:{
                    json.openArray("$in");
                    foreach (var a in v.Values)
                        json.pushInteger(null, a);

                    json.closeArray();
                    json.closeObject(); // }
                    return;

                case eMatchOp.NIN:
                    json.openObject(v.FieldName); // field:{
                    json.openArray("$nin");
                    foreach (var a in v.Values)
                        json.pushInteger(null, a);

                    json.closeArray();
                    json.closeObject(); // }
                    return;

                // Expands into its own $and array of two one-condition objects, so Range("t", 10,
                // 20) gives $and: [ { t: { $gte: 10 } }, { t: { $lt: 20 } } ].
                case eMatchOp.RANGE:
                    json.openArray("$and");
                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$gte", v.Values[0]);
                    json.closeObject(); // }

                    json.openObject(v.FieldName); // field:{
                    json.pushInteger("$lt", v.Values[1]);
                    json.closeObject(); // }
                    json.closeArray();
                    return;

                // Group operators such as AND that reach item throw here.
                default:
                    throw new ArgumentOutOfRangeException("Op", v.Op, null);
            }
        }

        void iObserver.close()
        {
            json.closeAuto();
        }

        #endregion
    }
}

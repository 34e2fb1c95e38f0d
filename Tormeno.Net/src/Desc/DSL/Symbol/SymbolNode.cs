/*
 * Builds a tree of symbol nodes from a type description. The constructor copies name, title and
 * text, then load reads the node's symbol.* attributes. Unless a reference was set, load
 * recursively creates a child node for each struct item. Errors raised through _exception travel
 * up through bubbleException until the root throws them, while validate collects reference errors
 * into a log and walks the whole tree. SymbolNodeCombiner presents a referencing node and the
 * symbol it refers to as one merged node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// A node of a symbol: one item of the symbol's struct (nested structs give nested nodes).
    /// Its symbol.* attributes give its name, features, context values and reference to another
    /// symbol; a node with a reference has no children of its own.
    /// </summary>
    public class SymbolNode : iSymbolNode, iValidable<iSymbol, Exception>
    {
        /// <summary>
        /// The source type proxy; Attributes reads it again on every access rather than caching it.
        /// </summary>
        private readonly iTypeProxy description;
        private readonly List<iSymbolNode> items = new List<iSymbolNode>();
        /// <summary>
        /// Context actions from symbol.context, kept in attribute order, and exposed mutably
        /// through Actions.
        /// </summary>
        private readonly List<KeyValuePair<String, iContextAction<String>>> actions = new List<KeyValuePair<String, iContextAction<String>>>();

        public SymbolNode(iSymbolNode parent, iTypeProxy item)
        {
            Parent = parent;
            description = item;
            Name = item.Name;
            Title = item.Title;
            Text = item.Text;
            Feature = new EnumSet<eSymbolFeature>(0);
            // load runs last because symbol.name may overwrite Name, and because child nodes
            // receive this as their parent. The whole subtree exists once the constructor returns.
            load();
        }

        public iSymbolNode Parent { get; }
        public String Name { get; private set; }
        public String Title { get; }
        public String Text { get; }

        public IEnumerable<Tormeno.UDDB.Attribute> Attributes { get { return description.getAttributes(); } }

        public IList<KeyValuePair<string, iContextAction<string>>> Actions { get { return actions; } }

        public EnumSet<eSymbolFeature> Feature { get; set; }

        public iSymbolReference Reference { get; private set; }

        public IReadOnlyList<iSymbolNode> Childs { get { return items; } }

        public iSymbolNode getChildByName(string name)
        {
            return items.FirstOrDefault(it => it.Name == name);
        }

        public void bubbleException(Exception e)
        {
            // Each node hands the error to its parent until the root, which throws it; nothing in
            // this class catches it on the way.
            if (Parent != null) Parent.bubbleException(e);
            else throw e;
        }

        /// <summary>
        /// Reports a description error of node (declared in ifc) up its tree.
        /// </summary>
        public static void _exception(Exception e, iSymbolNode node, iInterface ifc)
        {
            // An existing SymbolException keeps whatever fields are already set, and only the null
            // ones are filled. Any other exception is wrapped with its message and kept as the
            // inner exception.
            var se = e as SymbolException ?? new SymbolException(node, e.Message, e);
            if (se.Node == null) se.Node = node;
            if (se.DeclInterface == null) se.DeclInterface = ifc;
            if (se.FullName == null) se.FullName = node.getFullName();
            node.bubbleException(se);
        }

        /// <summary>
        /// A reference to a symbol must name a symbol of the library.
        /// </summary>
        public void validate(iSymbol ctx, iExceptionLog<Exception> dst)
        {
            // Only references of type Symbol are checked against the library; other reference
            // types pass. The error is added to dst instead of being thrown, so validation carries
            // on over the rest of the tree.
            if (Reference != null && Reference.Type == eSymbolReferenceType.Symbol && ctx.Library.getSymbol(Reference.Link) == null)
                dst.addException(new SymbolException(this, $"Символ '{Reference.Link}', на который ссылается узел, не найден") { FullName = this.getFullName(), DeclInterface = ctx.HostInterface });
            // Children are validated recursively against the same symbol; a child that is not
            // iValidable is skipped.
            foreach (var c in items)
                (c as iValidable<iSymbol, Exception>)?.validate(ctx, dst);
        }

        private void load()
        {
            foreach (var attr in Attributes)
            {
                // Each attribute goes to the first parser that claims it. A later symbol.name, ref
                // or feature replaces an earlier one, and attributes with other prefixes pass
                // every parser unused.
                if (SymbolNameAttr.tryApply(attr, name => Name = name)) continue;
                if (SymbolRefAttr.tryApply(attr, r => Reference = r)) continue;
                if (SymbolContextAttr.tryApply(attr, (name, act) => actions.Add(new KeyValuePair<String, iContextAction<String>>(name, act)))) continue;
                if (SymbolFeatureAttr.tryApply(attr, f => Feature = f)) continue;
                // The alias parser runs with a null host and an empty callback only to detect the
                // attribute, which is an error on a node. An alias with no name throws the
                // parser's own exception before this one.
                if (SymbolAliasAttr.tryApply(attr, null, a => { }))
                    throw new SymbolException(this, $"Атрибут {SymbolAliasAttr.cPrefix}.{SymbolAliasAttr.cName} применим только к символу.");
            }
            // A node with a reference gets no children of its own, even when its type is a struct.
            if (Reference != null) return;
            var st = description.Type as StructType;
            // Non-struct types give leaf nodes.
            if (st == null) return;
            foreach (var item in st.Items)
            {
                var node = new SymbolNode(this, item);
                // The child and its whole subtree are built before Ignore is checked, so an error
                // inside an ignored child is still raised.
                if (!node.Feature.contains(eSymbolFeature.Ignore)) items.Add(node);
            }
        }

        public override string ToString() { return this.getFullName(); }
    }

    /// <summary>
    /// An inline reference: the referencing node (its name, place, title and context) merged with
    /// the referenced symbol (its children, context and features).
    /// </summary>
    public class SymbolNodeCombiner : iSymbolNode
    {
        public SymbolNodeCombiner(iSymbolNode host, iSymbol target)
        {
            Host = host;
            Target = target;
            // The target symbol's actions come first, followed by the host's. ToList takes a
            // snapshot, so later additions to either source are not seen here.
            Actions = target.Actions.Concat(host.Actions).ToList();
            // Features are the union of both masks: for example, host 0b01 and target 0b10 give
            // 0b11, so an Ignore on either side carries over.
            var f = new EnumSet<eSymbolFeature>(host.Feature.Mask | target.Feature.Mask);
            Feature = f;
        }

        public iSymbolNode Host { get; }
        public iSymbol Target { get; }

        public iSymbolNode Parent { get { return Host.Parent; } }
        public String Name { get { return Host.Name; } }
        /// <summary>
        /// The host's title wins whenever it is not null, even if it is empty; the target's title
        /// is used only as a fallback.
        /// </summary>
        public String Title { get { return Host.Title ?? Target.Title; } }
        public String Text { get { return Host.Text ?? Target.Text; } }
        /// <summary>
        /// Host attributes come first, followed by the target's.
        /// </summary>
        public IEnumerable<Tormeno.UDDB.Attribute> Attributes { get { return Host.Attributes.Concat(Target.Attributes); } }
        public IList<KeyValuePair<string, iContextAction<string>>> Actions { get; }
        public EnumSet<eSymbolFeature> Feature { get; set; }
        /// <summary>
        /// A combined node carries no reference, so it is not resolved again as a reference.
        /// </summary>
        public iSymbolReference Reference { get { return null; } }
        public IReadOnlyList<iSymbolNode> Childs { get { return Target.Childs; } }
        public iSymbolNode getChildByName(string name) { return Target.getChildByName(name); }
        /// <summary>
        /// Errors travel up the host's chain of parents, not the target symbol's.
        /// </summary>
        public void bubbleException(Exception e) { Host.bubbleException(e); }
    }
}

/*
 * Builds a symbol from a struct type declared in an interface and sends its problems to the
 * library's exception log. The constructor wraps the type in a read-through proxy and copies its
 * title and text. It then calls load, which walks the type's attributes to set the name, aliases,
 * context actions and features, and turns each struct item into a child SymbolNode. An error in
 * one attribute or item is handed to SymbolNode._exception, and loading goes on with the rest.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.Net.Libs;
using Tormeno.Net.Gears;

using Tormeno.UDDB;


namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class Symbol : iSymbol, iValidable<iSymbol, System.Exception>
    {
        private readonly TypeProxy description;
        private readonly List<iSymbolNode> items = new List<iSymbolNode>();
        /// <summary>
        /// Ordered name/action pairs from context attributes; a name may repeat, and insertion
        /// order is kept.
        /// </summary>
        private readonly List<KeyValuePair<String, iContextAction<String>>> actions = new List<KeyValuePair<string, iContextAction<string>>>();

        public Symbol(SymbolLibrary lib, iInterface host, StructType type)
        {
            Library = lib;

            HostInterface = host;

            description = new TypeProxy(type);

            // Default feature set. A symbol.feature attribute replaces it wholesale, so when
            // several such attributes are present the last one wins.
            Feature = new EnumSet<eSymbolFeature>(0);

            Aliases = new AliasList();

            Title = description.getExplicitTitle();

            Text = description.getExplicitText();

            // Must run last: load reads description, HostInterface, Aliases and Feature, which are
            // all assigned above.
            load();
        }

        /// <summary>
        /// Only the private setter can assign this, and nothing in the class does, so a symbol's
        /// Parent stays null.
        /// </summary>
        public iSymbolNode Parent { get; private set;}
        public AliasList Aliases { get; private set; }

        public iInterface HostInterface { get; }
        public SymbolLibrary Library { get; private set; }

        public String Title { get; set; }
        public String Text { get; set; }
        public String Name { get; private set; }
        public IEnumerable<Tormeno.UDDB.Attribute> Attributes
        {
            get
            {
                return description.getAttributes();
            }
        }

        public EnumSet<eSymbolFeature> Feature { get; set; }

        public IReadOnlyList<iSymbolNode> Childs { get { return items; } }

        public iSymbolNode getChildByName(string name)
        {
            return items.FirstOrDefault(it => it.Name == name);
        }

        public iSymbolReference Reference { get { return null; } }
        public IList<KeyValuePair<string, iContextAction<string>>> Actions { get { return actions; } }

        #region --------- Internals

        /// <summary>
        /// Tags a SymbolException with this symbol's interface before logging, so the entry shows
        /// where the declaration lives; other exceptions are logged unchanged.
        /// </summary>
        public void bubbleException(System.Exception e)
        {
            if (e is SymbolException) (e as SymbolException).DeclInterface = HostInterface;
            Library.ExceptionLog.addException(e);
        }
 
        #endregion

        #region -------- iValidable<iSymbol, Exception>

        /// <summary>
        /// ctx is not read. Each child is validated with this symbol as its context, and children
        /// that are not validable are skipped.
        /// </summary>
        public void validate(iSymbol ctx, iExceptionLog<System.Exception> dst)
        {
            foreach(var c in this.Childs)
            {
                (c as iValidable<iSymbol, System.Exception>)?.validate(this, dst);
            }
        }

        #endregion

        private void addAction(String name, iContextAction<String> act)
        {
            if (act == null) throw new System.ArgumentNullException("act");
            actions.Add(new KeyValuePair<String, iContextAction<String>>(name, act));
        }

        private void load()
        {

            // применить метаданные симвоала.
            foreach (var attr in Attributes)
            {
                // Each tryApply returns true only for the attribute kind it handles, so continue
                // stops the chain at the first match; the feature check comes last and needs no
                // continue.
                try
                {
                    // название.
                    if (SymbolNameAttr.tryApply(attr, delegate (String name)
                    {
                        Name = name;
                    })) continue;

                    // алиасы
                    if(SymbolAliasAttr.tryApply(attr, this, delegate(Alias alias)
                        {
                            addDefaultArgToAlias(alias);
                            this.Aliases.add(alias);
                        }))  continue;

                    // A reference attribute is recognized here only to be refused: the delegate
                    // throws, and the catch below logs it like any other bad attribute.
                    if (SymbolRefAttr.tryApply(attr, delegate (iSymbolReference refer)
                   {
                       throw new SymbolException(this, $"Атрибут {SymbolRefAttr.cPrefix}.{SymbolRefAttr.cName} не может быть применен к символу.");
                   }))
                        continue;

                    // действия
                    if(SymbolContextAttr.tryApply(attr, delegate(String name, iContextAction<String> act) 
                    {
                        addAction(name, act);
                    }))  continue;

                    // фичи
                    SymbolFeatureAttr.tryApply(attr, delegate(EnumSet<eSymbolFeature> f)
                    {
                        this.Feature = f;
                    });
                }
                catch (System.Exception e)
                {
                    // Errors are caught per attribute, so one malformed attribute does not stop
                    // the remaining ones from being applied.
                    SymbolNode._exception(e, this, HostInterface);
                }
            }

            // наполнить себя узлами.
            foreach (var item in (description.Type as StructType).Items)
            {
                try
                {
                    SymbolNode node = new SymbolNode(this, item);
                    // The constructor takes a StructType, so the cast above succeeds. Nodes with
                    // the Ignore feature are built but not kept, and a node that throws is logged
                    // and left out.
                    if(!node.Feature.contains(eSymbolFeature.Ignore)) items.Add(node);
                }
                catch (System.Exception e)
                {
                    SymbolNode._exception(e, this, HostInterface);
                }
            }
        }

        /// <summary>
        /// Adds a vid constraint only when the alias has none, so a vid given in the attribute is
        /// kept. For example, on an interface whose VID is 5, an alias without constraints gets vid
        /// "5".
        /// </summary>
        private void addDefaultArgToAlias(Alias alias)
        {
            if (!alias.Constraints.ContainsKey("vid")) alias.addConstraint("vid", HostInterface.VID.ToString());
        }

        /* оболочка для элементов контейнера типо struct и enum симуляция наследования общего предка для всех типов с целью отвязки
         * от структуры данных. 
         * 
         * осуществлена путем реализации бОльшей части iTypeProxy
         * 
         * конечной целью является распространение различных данных внутри контейнера.
         */
        private class TypeProxy: iTypeProxy
        {
            /// <summary>
            /// Every getter reads the wrapped type on each access and every setter discards its
            /// value, so the proxy reflects the current type and cannot change it.
            /// </summary>
            public TypeProxy(iType type)
            {
                Type = type;
                Name = type.Name;
            }

            // iEntity
            public int ID { get { return Type.ID; } set { } }
            public String Name { get { return Type.Name; } set { } }
            public String Title { get { return Type.Title; } set { } }
            public String Text { get { return Type.Text; } set { } }
            public AttributeList Attributes { get { return Type.Attributes; } set { } }

            // iTypeProxy.
            public iType Type { get; }
        }



    }
}

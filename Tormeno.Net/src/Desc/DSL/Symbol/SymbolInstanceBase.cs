/*
 * Base for instance trees built from symbol nodes, where T is the derived type itself. Each
 * instance mirrors one symbol node and gets a context seeded with that node's actions. When an
 * instance is attached through addChildren, its parent is set and its context is chained below the
 * parent's.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Tormeno.UDDB;
using Tormeno.Net.Libs;
using Tormeno.Net.Gears;


namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class SymbolInstanceBase<T> : iFertile<T>, iProxy<T>, iNode<T> where T:SymbolInstanceBase<T>
    {
        private String dispaly_name;
        private List<T> items = new List<T>();

        public SymbolInstanceBase(iSymbolNode type)
        {
            Type = type;
            Context = new Context<String>(type.Actions);
        }

        public iSymbolNode Type { get; private set; }

        public T Parent { get; private set; }

        public String Name { get { return Type.Name; } }

        public IReadOnlyList<T> Childs { get { return items; } }

        public T getChildByName(String name)
        {
            return items.FirstOrDefault(it => it.Name == name);
        }

        public String DispalyName
        {
            get
            {
                // Built on first read and cached, so the context should be linked to its parent
                // before that read; later context changes do not alter the cached text.
                if (dispaly_name == null) dispaly_name = SymbolNodeExtension.makeDisplayText(Type.Title, Context);
                return dispaly_name;
            }
        }

        public void addChildren(T child)
        {
            if (child == null) throw new ArgumentNullException("child");
            // The cast succeeds only when T is the concrete type of this object.
            child.Parent = (T)this;
            items.Add(child);
            child.Context.Parent = Context;
        }

        public iContext<String> Context { get; private set; }

        public T Reference { get; set; }

    }
}

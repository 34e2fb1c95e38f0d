using Tormeno.Net.Libs;
using System;
using System.Collections.Generic;
using Tormeno.Net.Libs.Feature;

namespace Tormeno.Net.Desc.DSL.Scheme.Reader
{
    /// <summary>
    /// Базовый класс всех узлов Scheme 
    /// </summary>
    public abstract class ReaderNode : iBegotten<ReaderNode>, iComposite<ReaderNode>, iNamed
    {
        /// <summary>
        /// A shared placeholder list, so leaf nodes do not each allocate an empty list. It must
        /// never be modified.
        /// </summary>
        static List<ReaderNode> dummy_list = new List<ReaderNode>(1);

        public abstract Instance read(SerialStream data, iContext ctx);
        public static ReaderNode factory(SchemeItem si)
        {
            // Returns null for every item.
            return null;
        }


        public ReaderNode()
        {
            this.items = dummy_list;
        }

        public ReaderNode Parent { get; set; }


        List<ReaderNode> items;
        public IReadOnlyList<ReaderNode> Items { get => items; }

        public String Name { get; protected set; }


        public ReaderNode getParent() { return Parent; }

        protected void addItem(ReaderNode n)
        {
            if (n == null)
                throw new ArgumentNullException("n");

            // The node gets its own list on the first child, so the shared placeholder stays
            // empty.
            if (items == dummy_list)
                items = new List<ReaderNode>();

            items.Add(n);
            // Setting Parent here keeps the parent link and the child list consistent with each
            // other.
            n.Parent = this;
        }
    }


    /// <summary>
    /// Простой read-item. Просто пакует / распаковывает данные
    /// </summary>
    public class SimpleReaderNode : ReaderNode
    {
        public SimpleReaderNode(SchemeItem si)
        {

        }

        public override Instance read(SerialStream data, iContext ctx)
        {
            throw new NotImplementedException();
        }
    }




    /// <summary>
    /// Scheme-Reader для конкретной схемы. Предназначен для встраивания в пакет
    /// с помощью SchemeExplorer
    /// </summary>
    public class SchemeReader : ReaderNode, iUnique
    {
        public SchemeReader(SchemeReadersLibrary lib, Scheme sch)
        {
            this.Library = lib;
            this.Scheme = sch;
        }

        public SchemeReadersLibrary Library { get; }
        public Scheme Scheme { get; }


        /// <summary>
        /// Same as the scheme ID, which is what the reader cache uses as its key.
        /// </summary>
        public int ID => Scheme.ID;

        /// <summary>
        /// Читает данные
        /// </summary>
        /// <param name="data"></param>
        /// <param name="ctx"></param>
        /// <returns>Данные возвращаются как Composite-Xxx, название композита 
        /// берется из описания agregator-а. Для некомпозитного вернутся данные в
        /// виде запакованной структуры (Composite-Tuple)</returns>
        public override Instance read(SerialStream data, iContext ctx)
        {
            throw new NotImplementedException();
        }
    }
}

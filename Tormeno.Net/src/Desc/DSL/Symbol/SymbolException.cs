/*
 * Carries the context of a symbol problem to the exception log: the interface where it was found,
 * the node, the node's declaring type and its full name. Each constructor fills only the interface
 * or the node; the other properties are set afterward.
 */
using System;
using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public class SymbolException : Exception
    {
        public SymbolException(iInterface src, String msg, Exception inner = null)
        : base(msg, inner)
        {
            DeclInterface = src;
        }

        public SymbolException(iSymbolNode node, String msg, Exception inner = null)
        : base(msg, inner)
        {
            Node = node;
        }

        // интерфейс, отколько выявлена проблема
        public iInterface DeclInterface { get; set; }

        // объявление проблемного узла.
        public iType Desc { get; set; }

        // полное имя проблемного узла.
        public String FullName { get; set; }

        // проблемный узел.
        public iSymbolNode Node { get; set; }
    }
}

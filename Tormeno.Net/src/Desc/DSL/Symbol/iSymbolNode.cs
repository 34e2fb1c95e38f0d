/*
 * Node in the symbol tree. It has a name, a parent and children, a title, text, attributes, named
 * string context actions, a settable feature set and a reference to a parameter or a symbol, and
 * it passes exceptions on through bubbleException.
 */
using Tormeno.Net.Libs;
using Tormeno.UDDB;
using System;
using System.Collections.Generic;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iSymbolNode : iNode<iSymbolNode>,
        iNamed, iBegotten<iSymbolNode>, iParent<iSymbolNode>
    {
        string Title { get; }
        string Text { get; }
        IEnumerable<Tormeno.UDDB.Attribute> Attributes { get; }

        /// <summary>
        /// Held as an IList of pairs rather than a dictionary, so the order is kept and the same
        /// key may appear more than once.
        /// </summary>
        IList<KeyValuePair<string, iContextAction<string>>> Actions { get; }

        EnumSet<eSymbolFeature> Feature { get; set; }



        iSymbolReference Reference { get; }

        void bubbleException(Exception e);
    }

    /// <summary>
    /// The values are stored in the node's EnumSet Feature, so a node can hold several of them.
    /// </summary>
    public enum eSymbolFeature
    {
        Ignore, Private, Invisible
    }

    /// <summary>
    /// Tells whether an iSymbolReference points at a parameter or at a symbol.
    /// </summary>
    public enum eSymbolReferenceType { Parameter, Symbol }
}

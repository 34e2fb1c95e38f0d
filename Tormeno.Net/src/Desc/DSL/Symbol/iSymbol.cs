using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// Символ
    /// </summary>
    public interface iSymbol : iSymbolNode, iNode<iSymbolNode>, iNamed, iBegotten<iSymbolNode>, iParent<iSymbolNode>
    {
        /// <summary>
        /// Symbol bound to an interface, held in a symbol library.
        /// </summary>
        iInterface HostInterface { get; }
        SymbolLibrary Library { get; }

        /// <summary>
        /// Множество псевдонимов этого символа
        /// </summary>
        AliasList Aliases { get; }
    }
}

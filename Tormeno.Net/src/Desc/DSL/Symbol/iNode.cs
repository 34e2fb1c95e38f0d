using Tormeno.Net.Libs;

namespace Tormeno.Net.Desc.DSL.Symbol
{
    /// <summary>
    /// Named tree node: its parent and its children by position and by name. (Symbols and their
    /// instances are such trees; Libs.iNode is the linked-list node of other trees.)
    /// </summary>
    public interface iNode<out T> : iNamed, iBegotten<T>, iParent<T> where T : iNamed
    {
    }
}

/*
 * Contract for taking a message bubbled from a sender; both type parameters are contravariant.
 */
namespace Tormeno.Net.Desc.DSL.Symbol
{
    public interface iBubble<in T,in TMessage>
    {
        void bubbling(T sender, TMessage msg);
    }
}

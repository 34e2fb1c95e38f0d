/*
 * Handler contract for TMessage; the in modifier lets base-type handlers accept derived messages.
 */
using Caliburn.Micro;

namespace ElbeBex.View
{
    public interface IEventHanlde<in TMessage>
    {
        void Hanlde(TMessage message);
    }
}

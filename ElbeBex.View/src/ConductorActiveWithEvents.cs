/*
 * Routes messages through a Caliburn.Micro conductor with one active item. Buble handles a message
 * here when this class implements IEventHanlde for its type, then forwards it to an IEventHub
 * parent; Tunnel handles it here, then sends it to each item that is an IEventHub.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class ConductorActiveWithEvents<T> : Conductor<T>.Collection.OneActive, IEventHub where T : class
    {
        protected virtual IEnumerable<object> GetChilds()
        {
            return Items;
        }

        protected virtual void BubleOnlyParent<TMessage>(TMessage msg)
        {
            (Parent as IEventHub)?.Buble(msg);
        }

        public virtual void Buble<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            BubleOnlyParent(msg);
        }

        public virtual void Tunnel<TMessage>(TMessage msg)
        {
            (this as IEventHanlde<TMessage>)?.Hanlde(msg);
            TunnelOnlyChilds(msg);
        }

        protected void TunnelOnlyChilds<TMessage>(TMessage msg)
        {
            // ToArray copies the items before the loop, so a handler that adds or removes items
            // does not disturb the iteration.
            var childs = GetChilds()
                    .ToArray()
                    .Where(a => a is IEventHub)
                    .Cast<IEventHub>();

            foreach (var child in childs)
            {
                child.Tunnel(msg);
            }
        }
    }
}

/*
 * A Caliburn.Micro screen that joins the same message routing. Buble handles a message here when
 * this class implements IEventHanlde for its type, then forwards it to an IEventHub parent; Tunnel
 * handles it here, then passes it to each IEventHub child.
 */
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class ScreenWithEvents : Screen, IEventHub
    {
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
            var childs = GetChilds()
                 .Where(a => a is IEventHub)
                 .Cast<IEventHub>();
            foreach (var child in childs)
            {
                child.Tunnel(msg);
            }
        }

        /// <summary>
        /// Yields nothing, so a tunnelled message stops here unless a subclass overrides this
        /// method.
        /// </summary>
        protected virtual IEnumerable<object> GetChilds()
        {
            yield break;
        }
    }
}

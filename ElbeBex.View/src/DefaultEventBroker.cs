/*
 * Routes EventMessage objects through a tree of IEventable nodes. Publish runs on the UI thread
 * and hands the message to this broker's local subscribers through an Rx subject. Unless a
 * subscriber marked it Handled, it then forwards the same instance to the parent's broker when it
 * bubbles, or to each non-null child's broker when it tunnels. Each forwarded call repeats these
 * steps, so a message travels until it is handled or runs out of nodes. Parent and children are
 * read through callbacks at publish time, so the tree can change after construction.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Subjects;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public class DefaultEventBroker : IEventBroker
    {
        private readonly Func<IEventable> _parent;
        private readonly Func<IEnumerable<IEventable>> _childs;
        private readonly Subject<EventMessage> _publisher = new Subject<EventMessage>();

        /// <summary>
        /// Null callbacks are replaced with ones returning null, which Publish treats as no parent
        /// or no children.
        /// </summary>
        public DefaultEventBroker(Func<IEventable> parent, Func<IEnumerable<IEventable>> childs = null)
        {
            _parent = parent ?? (() => null);
            _childs = childs ?? (() => null);
        }

        public IEventable Parent => _parent();

        public IEnumerable<IEventable> Childs => _childs();

        public IObservable<EventMessage> OnEvent => _publisher;

        public void Publish(EventMessage msg)
        {
            Execute.OnUIThread(() =>
                               {
                                   _publisher.OnNext(msg);
                                   // The check follows local delivery, so this broker's own
                                   // subscribers always see the message even when forwarding is
                                   // about to stop.
                                   if (msg.Handled)
                                   {
                                       return;
                                   }

                                   switch (msg.Direction)
                                   {
                                       case EventDirection.Bubble:
                                           if (Parent != null)
                                           {
                                               Parent.Broker.Publish(msg);
                                           }
                                           break;
                                       case EventDirection.Tunnel:
                                           // Read once so the callback is invoked only once per
                                           // publish; null child entries are skipped below.
                                           var childs = Childs;
                                           if (childs == null)
                                           {
                                               return;
                                           }
                                           foreach (var eventable in childs)
                                           {
                                               eventable?.Broker.Publish(msg);
                                           }
                                           break;
                                       default:
                                           // Thrown inside the UI-thread callback for a direction
                                           // that is neither Bubble nor Tunnel.
                                           throw new ArgumentOutOfRangeException();
                                   }
                               });
        }
    }
}

/*
 * Broker contract linking an eventable node to its parent and children, publishing messages
 * observable through OnEvent.
 */
using System;
using System.Collections.Generic;

namespace ElbeBex.View
{
    public enum EventDirection
    {
        Bubble,
        Tunnel
    }

    public interface IEventBroker
    {
        IEventable Parent { get; }

        IEnumerable<IEventable> Childs { get; }

        IObservable<EventMessage> OnEvent { get; }

        void Publish(EventMessage msg);
    }
}

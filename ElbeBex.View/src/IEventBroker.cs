/*
 * Contract for a node's event router: its parent, its children, a stream of received messages and
 * Publish.
 */
using System;
using System.Collections.Generic;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public interface IEventBroker
    {
        IEventable Parent { get; }

        IEnumerable<IEventable> Childs { get; }

        IObservable<EventMessage> OnEvent { get; }

        void Publish(EventMessage msg);
    }
}

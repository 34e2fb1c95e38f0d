/*
 * Hub contract sending messages upward (Buble) or downward (Tunnel), plus the IEventable
 * broker-owner contract.
 */
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using Caliburn.Micro;

namespace ElbeBex.View
{
    public interface IEventHub
    {
        void Buble<TMessage>(TMessage msg);

        void Tunnel<TMessage>(TMessage msg);
    }

    public interface IEventable
    {
        IEventBroker Broker { get; }
    }
}

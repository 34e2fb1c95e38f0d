/*
 * Exercises event routing in the view layer. Tunnel sends a message to the conductor and then down
 * to every child, and Buble sends it from a child up to its conductor. DefaultEventBroker forwards
 * published events to parents or children depending on the event type, and stops where a
 * subscriber marks the event handled. All handlers log to one shared list so that the order of
 * delivery can be asserted.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using ElbeBex.View;
using Xunit;

namespace ElbeBex.View.Tests
{
    public class EventFlowTests
    {
        private class Ping
        {
        }

        private class Node : ScreenWithEvents, IEventHanlde<Ping>
        {
            /// <summary>
            /// This is the root's own log, so one list records the whole order of delivery.
            /// </summary>
            public readonly List<string> Log;

            public Node(string name, List<string> log)
            {
                DisplayName = name;
                Log = log;
            }

            public void Hanlde(Ping message) => Log.Add(DisplayName);
        }

        private class Root : ConductorActiveWithEvents<Node>, IEventHanlde<Ping>
        {
            public readonly List<string> Log = new List<string>();

            public void Hanlde(Ping message) => Log.Add("root");
        }

        [Fact]
        public void Tunnel_reaches_every_child_and_bubble_climbs_to_the_conductor()
        {
            var root = new Root();
            var first = new Node("first", root.Log);
            var second = new Node("second", root.Log);
            root.Items.Add(first);
            root.Items.Add(second);

            root.Tunnel(new Ping());
            Assert.Equal(new[] { "root", "first", "second" }, root.Log);

            root.Log.Clear();
            second.Buble(new Ping());
            Assert.Equal(new[] { "second", "root" }, root.Log);
        }

        private class Item : IEventable
        {
            public IEventBroker Broker { get; set; }
        }

        [Fact]
        public void Broker_forwards_by_direction_until_a_subscriber_handles_the_message()
        {
            var parent = new Item();
            var child = new Item();
            var leaf = new Item();
            // Each broker gets a getter for its parent and one for its children; the parent's
            // broker has none above it, and the leaf's broker has no children getter.
            parent.Broker = new DefaultEventBroker(null, () => new[] { child });
            child.Broker = new DefaultEventBroker(() => parent, () => new[] { leaf });
            leaf.Broker = new DefaultEventBroker(() => child);

            var seen = new List<string>();
            parent.Broker.OnEvent.Subscribe(m => seen.Add("parent " + m.GetType().Name));
            child.Broker.OnEvent.Subscribe(m => seen.Add("child " + m.GetType().Name));
            leaf.Broker.OnEvent.Subscribe(m => seen.Add("leaf " + m.GetType().Name));

            // ValueChangedByUserEvent climbs from leaf to parent, and ValueUpdatedEvent descends
            // from parent to leaf, as the expected order shows.
            leaf.Broker.Publish(new ValueChangedByUserEvent());
            parent.Broker.Publish(new ValueUpdatedEvent());
            Assert.Equal(new[]
            {
                "leaf ValueChangedByUserEvent", "child ValueChangedByUserEvent", "parent ValueChangedByUserEvent",
                "parent ValueUpdatedEvent", "child ValueUpdatedEvent", "leaf ValueUpdatedEvent"
            }, seen);

            seen.Clear();
            // Setting Handled in the child stops the forwarding, so the parent never sees this
            // AcceptChangesEvent.
            child.Broker.OnEvent.OfType<AcceptChangesEvent>().Subscribe(m => m.Handled = true);
            leaf.Broker.Publish(new AcceptChangesEvent());
            Assert.Equal(new[] { "leaf AcceptChangesEvent", "child AcceptChangesEvent" }, seen);
        }
    }
}

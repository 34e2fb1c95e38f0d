using System;
using Caliburn.Micro;
using Xunit;

namespace Caliburn.Micro.Tests
{
    public class LifecycleTests
    {
        private class Item : Screen
        {
            public bool AllowClose = true;
            public bool Closed;
            public override void CanClose(Action<bool> callback) => callback(AllowClose);
            protected override void OnDeactivate(bool close) => Closed |= close;
        }

        private class Conductor : Conductor<Item>.Collection.OneActive
        {
            public Conductor() => ((IActivate)this).Activate();
        }

        [Fact]
        public void OneActive_activates_the_new_item_and_deactivates_the_previous()
        {
            var conductor = new Conductor();
            var first = new Item();
            var second = new Item();
            conductor.ActivateItem(first);
            conductor.ActivateItem(second);
            Assert.Same(second, conductor.ActiveItem);
            Assert.True(second.IsActive);
            Assert.False(first.IsActive);
            Assert.False(first.Closed);
            Assert.Equal(new[] { first, second }, conductor.Items);
        }

        [Fact]
        public void Item_whose_CanClose_says_no_stays_open()
        {
            var conductor = new Conductor();
            var item = new Item { AllowClose = false };
            conductor.ActivateItem(item);
            item.TryClose();
            Assert.True(item.IsActive);
            Assert.Same(item, conductor.ActiveItem);
            Assert.Contains(item, conductor.Items);
        }

        [Fact]
        public void TryClose_closes_the_active_item_and_removes_it()
        {
            var conductor = new Conductor();
            var item = new Item();
            conductor.ActivateItem(item);
            item.TryClose();
            Assert.True(item.Closed);
            Assert.Null(conductor.ActiveItem);
            Assert.Empty(conductor.Items);
        }

        private class Handler : IHandle<string>
        {
            public int Count;
            public void Handle(string message) => Count++;
        }

        [Fact]
        public void Published_event_reaches_a_subscribed_handler_once()
        {
            var aggregator = new EventAggregator();
            var handler = new Handler();
            aggregator.Subscribe(handler);
            aggregator.Subscribe(handler);
            aggregator.PublishOnCurrentThread("event");
            Assert.Equal(1, handler.Count);
        }
    }
}

// Stand-in for Caliburn.Micro 3 (core): the event aggregator. A subscriber receives each published
// message through every IHandle<T> it implements whose T the message is; subscribers are held weakly.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Caliburn.Micro
{
    /// <summary>Marks a subscriber of the event aggregator.</summary>
    public interface IHandle
    {
    }

    public interface IHandle<TMessage> : IHandle
    {
        void Handle(TMessage message);
    }

    public interface IEventAggregator
    {
        void Subscribe(object subscriber);
        void Unsubscribe(object subscriber);
        /// <summary>Publishes the message; marshal runs the delivery (on the UI thread, the current thread ...).</summary>
        void Publish(object message, Action<Action> marshal);
    }

    public class EventAggregator : IEventAggregator
    {
        private readonly List<WeakReference> _subscribers = new List<WeakReference>();

        public virtual void Subscribe(object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (_subscribers)
            {
                if (_subscribers.Any(a => a.Target == subscriber))
                    return;
                _subscribers.Add(new WeakReference(subscriber));
            }
        }

        public virtual void Unsubscribe(object subscriber)
        {
            if (subscriber == null)
                throw new ArgumentNullException(nameof(subscriber));
            lock (_subscribers)
                _subscribers.RemoveAll(a => a.Target == subscriber || !a.IsAlive);
        }

        public virtual void Publish(object message, Action<Action> marshal)
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));
            object[] targets;
            lock (_subscribers)
            {
                _subscribers.RemoveAll(a => !a.IsAlive);
                targets = _subscribers.Select(a => a.Target).Where(a => a != null).ToArray();
            }
            var messageType = message.GetType();
            marshal(() =>
            {
                foreach (var target in targets)
                {
                    var handlers = target.GetType().GetInterfaces()
                        .Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IHandle<>)
                                    && i.GetGenericArguments()[0].IsAssignableFrom(messageType));
                    foreach (var handler in handlers)
                    {
                        try
                        {
                            handler.GetMethod("Handle").Invoke(target, new[] { message });
                        }
                        catch (TargetInvocationException e) when (e.InnerException != null)
                        {
                            // Rethrows the handler's own exception with its stack trace; in
                            // Caliburn.Micro the TargetInvocationException from Invoke reaches the
                            // caller.
                            ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                        }
                    }
                }
            });
        }
    }

    public static class EventAggregatorExtensions
    {
        public static void PublishOnCurrentThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, action => action());
        }

        public static void PublishOnUIThread(this IEventAggregator eventAggregator, object message)
        {
            eventAggregator.Publish(message, Execute.OnUIThread);
        }
    }
}

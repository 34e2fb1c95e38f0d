using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace CommonKit
{
    /// <summary>
    /// Runs every task queued to it on one dedicated background thread, in queue order.
    /// The queue holds at most maxQueueLength waiting tasks; queueing more blocks the caller.
    /// </summary>
    public sealed class SingleThreadTaskScheduler : TaskScheduler, IDisposable
    {
        private readonly BlockingCollection<Task> _tasks;
        private readonly Thread _thread;

        public SingleThreadTaskScheduler(string threadName, int maxQueueLength)
        {
            _tasks = new BlockingCollection<Task>(new ConcurrentQueue<Task>(), maxQueueLength);
            _thread = new Thread(Run) { Name = threadName, IsBackground = true };
            _thread.Start();
        }

        public override int MaximumConcurrencyLevel => 1;

        private void Run()
        {
            foreach (var task in _tasks.GetConsumingEnumerable())
            {
                TryExecuteTask(task);
            }
        }

        /// <summary>
        /// Throws unless called on this scheduler's thread.
        /// </summary>
        public void VerifyAccess()
        {
            if (Thread.CurrentThread != _thread)
                throw new InvalidOperationException($"The call must run on the thread '{_thread.Name}'.");
        }

        protected override void QueueTask(Task task) => _tasks.Add(task);

        protected override bool TryExecuteTaskInline(Task task, bool taskWasPreviouslyQueued)
        {
            return Thread.CurrentThread == _thread && TryExecuteTask(task);
        }

        protected override IEnumerable<Task> GetScheduledTasks() => _tasks.ToArray();

        /// <summary>
        /// Tasks already queued still run; the thread ends after them.
        /// </summary>
        public void Dispose()
        {
            if (!_tasks.IsAddingCompleted) _tasks.CompleteAdding();
        }
    }
}

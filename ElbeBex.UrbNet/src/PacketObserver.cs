/*
 * Relays trace packets from one tracer subscription to any number of observers. The constructor
 * bridges the tracer's onTrace event into an observable delivered on the task pool and feeds it
 * into a subject. Subscribe attaches callers to that subject, and Dispose cancels the bridge,
 * which detaches the handler, and then completes the subject.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Concurrency;
using System.Threading;
using Tormeno.Net;
using NLog;

namespace ElbeBex.UrbNet
{
    public class PacketObserver : System.Windows.Threading.DispatcherObject, IPacketObserver
    {
        private readonly Subject<PacketTraceInfo> _onMessage = new Subject<PacketTraceInfo>();
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        public PacketObserver(iTracer tracer, string destination)
        {
            if (destination == null)
            {
                throw new ArgumentNullException("destination");
            }
            Destination = destination;
            Name = tracer.Name;
            var observer = Observable.FromEvent<Action<PacketTraceInfo>, PacketTraceInfo>(
                a => tracer.onTrace += a,
                a => tracer.onTrace -= a, TaskPoolScheduler.Default);
            // Cancelling _cancel disposes this subscription. Callers who subscribe later see only
            // packets that arrive after they attach.
            observer.Subscribe(_onMessage, _cancel.Token);
            _logger.Trace("Create packet observer for {0}", destination);
        }

        public IDisposable Subscribe(IObserver<PacketTraceInfo> observer)
        {
            return _onMessage.Subscribe(observer);
        }

        public string Destination { get; private set; }
        public string Name { get; private set; }

        public void Dispose()
        {
            _cancel.Cancel();
            _cancel.Dispose();
            _onMessage.OnCompleted();
        }
    }
}

/*
 * Resolves a network service from the host's IoC container at construction and arranges for
 * Dispose to run when the given cancellation token is cancelled.
 */
using Net.Services;
using ElbeBex.View;
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;

namespace ElbeBex.Probe {
    public class TimeLineViewModel : ScreenWithEvents, IEventHanlde<NewProbeEvent>, IDisposable {
        readonly object _sync = new object();
        readonly IUddbNetService _net;

        public TimeLineViewModel(CancellationToken cancelToken, IUrbHost host) {
            _net = host.IoC.Resolve<IUddbNetService>();
            // If the token is already cancelled, Register runs Dispose immediately on this thread.
            cancelToken.Register(Dispose);
        }

        public void Hanlde(NewProbeEvent message) {
          
        }

        public void Dispose() {
           
        }
    }
}

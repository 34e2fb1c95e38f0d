/*
 * Wraps one remote method request so it can be called as a task. Call atomically claims a running
 * flag on the caller's thread. A worker task then copies the arguments into the request, sends it
 * through the object's Dispatcher and blocks on an auto-reset event for up to 3000 ms. The reply,
 * fail and timeout callbacks store a result or an exception in shared fields and signal the event.
 * The worker then returns or throws what they stored, and the generic overloads add serialization
 * around that path.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Tormeno.Net.Desc;
using Tormeno.Net.FrontEnd;
using ElbeBex.Core;
using ElbeBex.Core.Extentions;
using Tormeno.Net;
using System.Windows.Threading;

namespace ElbeBex.UrbNet
{
    public class UrbMethod : DispatcherObject, IUrbMethod, iReplyReceiver<iMethodRequest>
    {
        /// <summary>
        /// The same number of milliseconds is both the request's send timeout and the local wait
        /// limit.
        /// </summary>
        private const int TimeOutOperation = 3000;
        private readonly EventWaitHandle _syncEvent = new AutoResetEvent(false);
        private readonly iMethodRequest _call;
        private Instance _lastResult;
        private bool _isLastError;
        private Exception _lastError;
        /// <summary>
        /// It is 0 when idle and 1 while a call runs, and it is changed only with Interlocked, so
        /// the check and the claim happen as one step.
        /// </summary>
        private int _running;

        public UrbMethod(iMethodRequest call)
        {
            _call = call;
            Info = new MethodInfo(call.Method.Description);
            // Registers this object as the completion receiver of the request, so its reply, fail
            // and timeout handlers get the outcome.
            _call.OnComplete = this;
        }

        public void Dispose()
        {
        }

        public MethodInfo Info { get; private set; }

        public bool IsBusy { get; private set; }

        public bool IsDisposed { get; private set; }

        private void CheckBusy()
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Доступ к ликвидированному методу невозможен");
            // The running flag is taken atomically here and released when the worker finishes,
            // so only one caller can start.
            if (Interlocked.CompareExchange(ref _running, 1, 0) != 0)
                throw new BusyOperationException("Couldn't call {0}. Wait until the previous operation complete.".FormatWith(this));
        }

        public Task<Instance> Call(Instance args = null)
        {
            CheckBusy();
            // CheckBusy runs before the task starts, so a second concurrent Call throws
            // synchronously instead of returning a faulted task.
            return Task.Factory.StartNew(() => InternalCall(args));
        }

        private Instance InternalCall(Instance args)
        {
            try
            {
                IsBusy = true;
                Dispatcher.Invoke(() => InternalCopyArgs(args));
                // Resetting before the send means a signal left by an earlier callback cannot end
                // this wait early.
                _syncEvent.Reset();
                Dispatcher.Invoke(() => _call.send(TimeOutOperation,null));
                // If the wait runs out with no callback, the call fails with a timeout.
                if (!_syncEvent.WaitOne(TimeOutOperation))
                    throw new TimeoutException("Timeout to call {0}".FormatWith(this));
                IsBusy = false;
                // The callback fields are read only after the event was signalled, so they hold
                // this call's outcome.
                if (_isLastError) throw _lastError;
                return _lastResult;
            }
            finally
            {
                IsBusy = false;
                // Releasing the flag in finally frees the method even when copying, sending or
                // waiting throws.
                Interlocked.Exchange(ref _running, 0);
            }
        }

        public async Task<Instance> Call<TArg>(TArg arg) where TArg : IUrbSerializable
        {
            // The argument instance is a clone of the request's own argument template, so it
            // already has the expected shape before serialization.
            var instance = CreateArgs();
            arg.SerializeTo(instance);
            return await Call(instance);
        }

        public async Task<TResult> Call<TArg, TResult>(TArg arg) where TArg : IUrbSerializable where TResult : IUrbDeserializable, new()
        {
            var retval = await Call(arg);
            var ret = new TResult();
            ret.DeserializeFrom(retval);
            return ret;
        }

        private void InternalCopyArgs(Instance value)
        {
            if (value == null) return;
            _call.Args.copyFrom(value);
        }

        public Instance CreateArgs()
        {
            return Dispatcher.Invoke(()=>_call.Args.clone());
        }

        public Instance CreateReturn()
        {
            // Builds an empty value of the method's declared return type on the dispatcher thread.
            return Dispatcher.Invoke(()=>_call.Method.Description.RetType.instantiate());
        }

        #region Implementation of iReplyReceiver<in iMethodRequest>

        public void reply(iMethodRequest request, Instance retValue, int senderVid, NetPath replyBackpath, object tag)
        {
            IsBusy = false;
            _isLastError = false;
            _lastResult = retValue;
            _lastError = null;
            _syncEvent.Set();
        }

        public bool delivery(iMethodRequest request, NetPath backpath, object tag)
        {
            return true;
        }

        public void fail(iMethodRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            IsBusy = false;
            var msg = string.Format(@"Fail to call {0}.{1}.{2}({3}). RC={4}. Side={5}", request.Address, request.Method.Interface.Description.Name, request.Method.Description.Name, request.Args, rc,side);
            _isLastError = true;
            _lastResult = null;
            _lastError = new FailException(msg);
            _syncEvent.Set();
        }

        public int timeout(iMethodRequest request, object tag)
        {
            IsBusy = false;
            var msg = string.Format("Timeout to call {0}.{1}.{2}({3})", request.Address, request.Method.Interface.Description.Name, request.Method.Description.Name, request.Args);
            _isLastError = true;
            _lastResult = null;
            _lastError = new TimeoutException(msg);
            _syncEvent.Set();
            return -1;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("URB_METHOD[{0}.{1}.{2}]", _call.Address, _call.Method.Interface.Description.Name, _call.Method.Description.Name);
        }
    }
}

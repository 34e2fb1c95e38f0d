/*
 * Wraps a remote property's getter and setter requests so the property can be read and written as
 * tasks. Both requests report to this one object, so reads and writes share a busy flag, an
 * auto-reset event and the fields holding the last result or error. Each operation runs on a
 * worker task: it atomically claims the flag, does its request work through the Dispatcher, sends,
 * and then waits up to 5000 ms. During that wait the reply, fail or timeout callback stores an
 * outcome and signals the event. Typed overloads wrap this path with serialization,
 * deserialization or direct value assignment, and Dispose detaches both callbacks.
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
    public class UrbProperty : DispatcherObject, IUrbProperty, iReplyReceiver<iPropertyRequest>
    {
        private const int TimeOutOperation = 5000;
        private readonly EventWaitHandle _syncEvent = new AutoResetEvent(false);
        private readonly iPropertyRequest _get;
        private readonly iPropertyRequest _set;
        private Instance _lastResult;
        private bool _isLastError;
        private Exception _lastError;
        /// <summary>
        /// It is 0 when idle and 1 while a read or write runs, and it is claimed and cleared only
        /// with Interlocked.
        /// </summary>
        private int _busyFlag;

        public UrbProperty(iPropertyRequest get, iPropertyRequest set)
        {
            _get = get;
            _set = set;
            Info = new PropertyInfo(get.Property.Description);
            _get.OnComplete = this;
            _set.OnComplete = this;
        }

        public void Dispose()
        {
            // Repeated Dispose calls return here. After the first call the callbacks are detached,
            // and CheckBusy throws ObjectDisposedException.
            if (IsDisposed) return;
            _get.OnComplete = null;
            _set.OnComplete = null;
            IsDisposed = true;
        }


        public bool IsDisposed { get; private set; }

        private void CheckBusy(string action)
        {
            if (IsDisposed)
                throw new ObjectDisposedException("Доступ к ликвидированному свойству невозможен.");
            // IsBusy alone gives a quick refusal. The atomic flag in EnterOperation is what stops
            // two operations that pass this check at the same moment.
            if (IsBusy)
                throw new BusyOperationException("Couldn't {0} {1}. Wait until the previous operation complete.".FormatWith(action, this));
        }

        private void EnterOperation(string action)
        {
            CheckBusy(action);
            if (Interlocked.CompareExchange(ref _busyFlag, 1, 0) != 0)
                throw new BusyOperationException("Couldn't {0} {1}. Wait until the previous operation complete.".FormatWith(action, this));
        }

        #region Implementation of IPropertyInterface

        public PropertyInfo Info { get; private set; }

        public bool IsBusy { get; private set; }

        public Task<Instance> Read()
        {
            return Task.Factory.StartNew(InternalRead);
        }

        private Instance InternalRead()
        {
            // This is called before the try, so a refused read leaves the running operation's flag
            // alone instead of clearing it in finally.
            EnterOperation("read");
            try
            {
                IsBusy = true;
                _syncEvent.Reset();
                Dispatcher.Invoke(() => _get.send(TimeOutOperation,null));
                // A timed-out wait raises a TimeoutException instead of returning old results.
                if (!_syncEvent.WaitOne(TimeOutOperation))
                    throw new TimeoutException("Timeout to read {0}.".FormatWith(this));
                // An error stored by the fail or timeout callback is rethrown as the task's
                // exception.
                if (_isLastError) throw _lastError;
                IsBusy = false;
                return _lastResult;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                IsBusy = false;
                Interlocked.Exchange(ref _busyFlag, 0);
            }
        }

        public async Task<T> Read<T>() where T : IUrbDeserializable,new()
        {
            var instance = await Read();
            // Only deserialization sits inside the try. Transport errors from Read pass through
            // unchanged, while format errors become a FormatException that holds the original.
            try
            {
                var retval = new T();
                retval.DeserializeFrom(instance);
                return retval;
            }
            catch (Exception exception)
            {
                throw new FormatException("Couldn't read {0}. Wrong format".FormatWith(this), exception);
            }
        }

        public async Task<T> ReadSimple<T>() where T : struct
        {
            var instance = await Read();
            // This is an unboxing cast, so T must match the boxed type exactly; for example, a
            // boxed int read as long throws InvalidCastException.
            return (T)instance.Value;
        }
        public Task Write(Instance value = null)
        {
            return Task.Factory.StartNew(() => InternalWrite(value));
        }

        public Task WriteSimple<T>(T value)
        {
            var instance = CreateValue();
            // The value is assigned directly, without serialization, to a fresh instance of the
            // property's type.
            instance.Value = value;
            return Write(instance);
        }

        public Task Write<T>(T value) where T : IUrbSerializable
        {
            // Checking on the caller's thread makes a busy or disposed property fail before
            // serializing. The worker still claims the flag in InternalWrite.
            CheckBusy("write");
            var inst = CreateValue();
            value.SerializeTo(inst);
            return Task.Factory.StartNew(() => InternalWrite(inst));
        }

        private Instance InternalWrite(Instance value)
        {
            EnterOperation("write");
            try
            {
                IsBusy = true;
                _syncEvent.Reset();
                // Clearing this first stops an error left by an earlier operation from aborting
                // this write before it is sent.
                _isLastError = false;
                // A failed copy records an ArgumentException, which is thrown before any send.
                Dispatcher.Invoke(() => InternalCopyArgs(value));
                if (_isLastError) throw _lastError;
                Dispatcher.Invoke(() => _set.send(TimeOutOperation,null));
                // InternalWrite returns the setter's reply result, but Write exposes only a plain
                // Task.
                if (!_syncEvent.WaitOne(TimeOutOperation))
                    throw new TimeoutException("Timeout to write {0}.".FormatWith(this));
                if (_isLastError) throw _lastError;
                IsBusy = false;
                return _lastResult;
            }
            finally
            {
                IsBusy = false;
                Interlocked.Exchange(ref _busyFlag, 0);
            }
        }

        private void InternalCopyArgs(Instance value)
        {
            try
            {
                _set.Value.copyFrom(value);
            }
            catch (Exception exc)
            {
                _isLastError = true;
                _lastResult = null;
                _lastError = new ArgumentException($"Exception occured, when copy instance to write property {this}. Property instance:{value}. Input instance:{_set.Value}", exc);
                // Set here leaves the handle signalled; the next operation resets it before sending.
                _syncEvent.Set();
            }
        }

        public Instance CreateValue()
        {
            // Builds an empty instance of the getter's property type, which serves as the target
            // for writes.
            return Dispatcher.Invoke(()=>_get.Property.Description.Type.instantiate());
        }

        #endregion

        #region Implementation of iReplyReceiver<in iPropertyRequest>

        public void reply(iPropertyRequest request, Instance retValue, int senderVid, NetPath replyBackpath, object tag)
        {
            _isLastError = false;
            _lastResult = retValue;
            _lastError = null;
            IsBusy = false;
            _syncEvent.Set();
        }

        public bool delivery(iPropertyRequest request, NetPath backpath, object tag)
        {
            return true;
        }

        public void fail(iPropertyRequest request, eErrorSide side, ResultCode rc, NetPath backpath, object tag)
        {
            // Placeholder 5 picks the verb from isGetter, so one handler reports both reads and
            // writes. The side and rc values are also kept on the exception.
            var msg = string.Format(@"Fail to {5} {0}.{1}.{2}. Result code:{3}. Side :{4}", request.Address, request.Property.Interface.Description.Name, request.Property.Description.Name, rc, side, request.isGetter ? "read" : "write");
            _isLastError = true;
            _lastResult = null;
            _lastError = new FailException(msg,side,rc);
            IsBusy = false;
            _syncEvent.Set();
        }

        public int timeout(iPropertyRequest request, object tag)
        {
            // VerifyAccess throws unless this callback runs on the thread that owns this object's
            // Dispatcher.
            VerifyAccess();
            var msg = string.Format("Timeout to {3} {0}.{1}.{2}.", request.Address, request.Property.Interface.Description.Name, request.Property.Description.Name, request.isGetter ? "read" : "write");
            _isLastError = true;
            _lastResult = null;
            _lastError = new TimeoutException(msg);
            IsBusy = false;
            _syncEvent.Set();
            return -1;
        }

        #endregion

        public override string ToString()
        {
            return string.Format("URB_PROPERTY[{0}.{1}.{2}]", _get.Address, _get.Property.Interface.Description.Name, _get.Property.Description.Name);
        }
    }
}

/*
 * Base class for panels that edit a device output selector by read-modify-write. Subclasses supply
 * WriteValue and the get and set calls. Each item posted to WriteRequested starts
 * WriteChangesAsync on a long-running task, which reads the device value, runs WriteChanges on it
 * and writes it back, with the items disabled meanwhile. IsInit and IsInProgress are shared with
 * subclasses to gate writes and incoming samples.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public abstract class OutputSelectorViewModel<T> : ControlsGroupViewModel<T>, IObserver<EConnectedBlocksEnum>, IDisposable
    {
        private readonly IWindowManager _windowManager;

        /// <summary>
        /// 0 when idle and 1 while a write runs; it is changed only through Interlocked.
        /// </summary>
        private int _requestNotComplete;
        protected bool IsInProgress;
        protected bool IsInit;
        private readonly IDisposable _writeReqSubscr;

        protected abstract T WriteValue { get; set; }
        protected abstract Task SetOutputSelector(T values);
        protected abstract Task<T> GetOutputSelector();

        protected readonly Subject<Unit> WriteRequested = new Subject<Unit>();
        protected OutputSelectorViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            DisplayName = "Входные дискретные сигналы";
            _writeReqSubscr = WriteRequested.Subscribe(_ => { Task.Factory.StartNew(WriteChangesAsync, TaskCreationOptions.LongRunning); });
            // This call runs before any derived constructor body, so it sees the derived
            // WriteValue before that class has assigned it.
            Update(WriteValue);
        }

        private async void WriteChangesAsync()
        {
            if (!IsInit) { return; }
            // Only one write runs at a time. A request arriving while one is running is dropped,
            // not queued, so two quick toggles produce one write if the second lands before the
            // first finishes.
            if (Interlocked.CompareExchange(ref _requestNotComplete, 1, 0) != 0) { return; }
            SetInProgress(true);
            try
            {
                var tmp = await GetOutputSelector().ConfigureAwait(false);

                var t = tmp;
                WriteChanges(t);

                await SetOutputSelector(t).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _windowManager.ShowError("Ошибка", "Ошибка при управлении", e);
            }
            finally
            {
                Interlocked.Exchange(ref _requestNotComplete, 0);
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool value)
        {
            IsInProgress = value;
            // Only items implementing ICanDisable are touched; others keep their state.
            foreach (var variable in Items.Select(a => a as ICanDisable).IgnoreNulls())
            {
                variable.IsEnabled = !value;
            }
        }

        /// <summary>
        /// Shows the panel when OnlyRpm or AllBlocks is connected and hides it for the other listed
        /// values; any unlisted value throws.
        /// </summary>
        public virtual void OnNext(EConnectedBlocksEnum value)
        {
            switch (value)
            {
                case EConnectedBlocksEnum.OnlyMrm:
                case EConnectedBlocksEnum.OnlyRprm:
                case EConnectedBlocksEnum.None:
                    IsVisible = false;
                    break;
                case EConnectedBlocksEnum.OnlyRpm:
                    IsVisible = true;
                    break;
                case EConnectedBlocksEnum.AllBlocks:
                    IsVisible = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnError(Exception error) { }

        public void OnCompleted() { }

        public void Dispose()
        {
            WriteRequested?.Dispose();
            _writeReqSubscr?.Dispose();
        }
    }

    public class RightPanelView : VerticalPanelView
    {
        public RightPanelView()
        {
        }
    }
}

/*
 * Receives trace messages on the dispatcher of the thread that built it and wraps each in a
 * TraceEventViewModel. Every message goes to all IFilter instances so they can collect tag values,
 * and it is then appended to Items, with the oldest entries dropped beyond MaxSize. The grid's
 * default collection view is filtered by ANDing the predicates from all filters. That predicate is
 * rebuilt on each message and whenever the tools panel closes, and closing the window cancels the
 * subscription.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Windows.Data;
using System.Windows.Threading;
using Caliburn.Micro;
using Net.Services;
using Net.Services.Trace;

namespace ElbeBex.TraceViewer
{
    [Export]
    [PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class TraceViewerWindowViewModel : Conductor<TraceEventViewModel>.Collection.OneActive, IDisposable
    {
        private bool _isToolsOpened;
        /// <summary>
        /// Its token ends the trace subscription, and TraceReceived also checks it so messages
        /// already queued are dropped after cancellation.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();

        /// <summary>
        /// Filled from every IFilter export that MEF supplies.
        /// </summary>
        public IObservableCollection<IFilter> Filters { get; } = new BindableCollection<IFilter>();

        [ImportingConstructor]
        public TraceViewerWindowViewModel(IUrbHost host, [ImportMany]IEnumerable<IFilter> filters)
        {
            DisplayName = Properties.Resources.TraceViewerToolLink_Display_Name_Tormeno;

            Filters.AddRange(filters);
            // ObserveOn with the current dispatcher runs TraceReceived on the constructing thread,
            // and the token unsubscribes once _cancel is cancelled.
            TraceHelper.GetTraceService(host).OnMessage.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(TraceReceived, () => { }, _cancel.Token);
        }

        private void UpdateFilter()
        {
            var collectionView = CollectionViewSource.GetDefaultView(Items);
            // Predicates are built now, so tag checkbox changes are seen only on the next
            // UpdateFilter.
            var combineFilter = Filters.Select(o => o.GenerateFilter()).ToArray();
            if (collectionView != null && collectionView.CanFilter)
            {
                // An event is shown only if every filter accepts it; with no filters, All returns
                // true and everything shows.
                collectionView.Filter = o => combineFilter.All(w => w((TraceEventViewModel)o));
            }            
        }

        private void TraceReceived(TraceMessageInfo obj)
        {
            try
            {
                if (_cancel.IsCancellationRequested)
                {
                    return;
                }
                var viewModel = new TraceEventViewModel(obj);
                // Filters see the event before it is listed, so its tag is already in their lists.
                Filters.OnMessage(viewModel);

                Execute.OnUIThread(UpdateFilter);
                Items.Add(viewModel);
                // Trims from the front; with MaxSize 1024 the 1025th message removes the oldest,
                // and lowering MaxSize drops the surplus on the next message.
                while (Items.Count > MaxSize)
                {
                    Items.RemoveAt(0);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The number of events kept in Items, 1024 by default.
        /// </summary>
        private int _maxSize = 1024;

        public int MaxSize
        {
            get { return _maxSize; }
            set
            {
                if (value == _maxSize) return;
                _maxSize = value;
                NotifyOfPropertyChange(() => MaxSize);
            }
        }

        public bool IsToolsOpened
        {
            get { return _isToolsOpened; }
            set
            {
                if (value == _isToolsOpened) return;
                _isToolsOpened = value;
                NotifyOfPropertyChange(() => IsToolsOpened);
                // Closing the tools panel applies whatever was changed in it while it was open.
                if (value == false)
                {
                    UpdateFilter();    
                }
            }
        }

        public void OpenFilters()
        {
            IsToolsOpened = !IsToolsOpened;
        }

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Only a real close disposes; a plain deactivation keeps receiving messages.
            if (close)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            if (!_cancel.IsCancellationRequested)
            {
                // Cancelling ends the subscription and makes TraceReceived return early.
                _cancel.Cancel();
            }
            _cancel?.Dispose();
        }
    }

    public static class ObservableCollectionHelper
    {
        /// <summary>
        /// Passes one message to each filter in collection order.
        /// </summary>
        public static void OnMessage(this IObservableCollection<IFilter> filters, TraceEventViewModel msg)
        {
            foreach (var i in filters)
            {
                i.OnMessage(msg);
            }
        }
    }
}

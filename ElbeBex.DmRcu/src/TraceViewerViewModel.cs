/*
 * Shows a bounded log of user-action trace messages, with a set of pluggable IFilter instances
 * injected through MEF. TraceReceived wraps each message in a TraceEventViewModel, lets every
 * filter see it, re-applies the combined filter on the UI thread, then appends it and drops the
 * oldest entries above MaxSize. Closing the filter panel through IsToolsOpened also re-applies the
 * filter. Closing the screen disposes the cancellation source.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Data;
using Caliburn.Micro;
using Net.Services;
using Net.Services.DmV4;
using Net.Services.Trace;
using ElbeBex.Core;
using ElbeBex.View;

namespace ElbeBex.DmRcu
{
    [Export]
    [PartCreationPolicy(CreationPolicy.NonShared)]
    public class TraceViewerViewModel : Conductor<TraceEventViewModel>.Collection.OneActive, ITileContent, IDisposable
    {
        #region Private fields

        private bool _isToolsOpened;
        private readonly System.Threading.CancellationTokenSource _cancel = new System.Threading.CancellationTokenSource();
        /// <summary>
        /// Holds the default MaxSize, which TraceReceived uses when trimming the log.
        /// </summary>
        private int _maxSize = 1024;

        #endregion

        #region Public properties

        public IObservableCollection<IFilter> Filters { get; } = new BindableCollection<IFilter>();

        #endregion

        #region Ctor

        [ImportingConstructor]
        public TraceViewerViewModel(IUrbHost host, [ImportMany]IEnumerable<IFilter> filters)
        {
            DisplayName = "Действия пользователей";
            Execute.OnUIThread(() =>
            {
                Icon = Application.Current.Resources["account-network"];
            });
            IsEnabled = true;
            Filters.AddRange(filters);
        }

        #endregion

        #region Public properties

        public object Icon { get; set; }

        public bool IsEnabled { get; set; }

        #endregion

        #region Private methods

        private void UpdateFilter()
        {
            // Filtering goes through the default collection view of Items, so the items themselves
            // stay in place and only the displayed set changes.
            var defaultView = CollectionViewSource.GetDefaultView(Items);

            // Each filter's predicate is built now and stored as an array, so later changes to a
            // filter take effect only on the next UpdateFilter call.
            var combineFilter = (from filter in Filters
                select filter.GenerateFilter()).ToArray();

            if (defaultView != null && defaultView.CanFilter)
            {
                // An item is shown only if every predicate accepts it. With no filters, All
                // returns true and every item is shown.
                defaultView.Filter = o =>
                    combineFilter.All(f => f((TraceEventViewModel)o));
            }
        }

        private void TraceReceived(TraceMessageInfo obj)
        {
            try
            {
                if (_cancel.IsCancellationRequested) return;
                var message = new TraceEventViewModel(obj);

                // The filters see the message before the filter is rebuilt, so predicates that
                // depend on seen messages include this one.
                Filters.OnMessage(message);
                Execute.OnUIThread(this.UpdateFilter);

                Items.Add(message);
                // This trims from the front, oldest first. With MaxSize 1024 and 1025 items, index
                // 0 is removed once. Lowering MaxSize trims only when the next message arrives.
                while (this.Items.Count > MaxSize)
                {
                    this.Items.RemoveAt(0);
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Уставка максимального размера журнала
        /// </summary>
        public int MaxSize
        {
            get => _maxSize;
            set
            {
                if (value == _maxSize)
                {
                    return;
                }
                _maxSize = value;
                NotifyOfPropertyChange(() => MaxSize);
            }
        }

        public bool IsToolsOpened
        {
            get => _isToolsOpened;
            set
            {
                if (value == _isToolsOpened)
                {
                    return;
                }
                _isToolsOpened = value;
                NotifyOfPropertyChange(() => IsToolsOpened);

                // The filter is re-applied only when the panel closes, so edits made while it is
                // open do not apply until then.
                if (value == false)
                    UpdateFilter();
            }
        }

        public void OpenFilters()
        {
            IsToolsOpened = !IsToolsOpened;
        }

        /// <summary>
        /// The base deactivation runs first. Only a real close disposes; a plain deactivation keeps
        /// the view model for reuse.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            if (close) Dispose();
        }

        public void Dispose()
        {
            _cancel?.Dispose();
        }
        #endregion
    }
}

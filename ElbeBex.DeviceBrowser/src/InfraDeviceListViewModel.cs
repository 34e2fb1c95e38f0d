/*
 * Shows infrastructure devices as two trees, Layout and Rest, kept in step with the add, update
 * and remove streams of an IInfraDeviceMapService. The constructor subscribes to these streams on
 * the dispatcher. Each event finds or attaches a node by Id through GetAllNodes, which walks only
 * the tree the event belongs to. Selection arrives from a clicked node as a bubbled event and is
 * sent back down as a tunnel event, so each node can set its IsSelected flag. Search text is
 * pushed to the top-level nodes, which filter their own subtrees.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Extentions;
using ElbeBex.UrbNet;
using ElbeBex.View;
using ElbeBex.DeviceBrowser.Properties;

namespace ElbeBex.DeviceBrowser
{
    [System.ComponentModel.Composition.Export(typeof (InfraDeviceListViewModel))]
    [System.ComponentModel.Composition.PartCreationPolicy(System.ComponentModel.Composition.CreationPolicy.NonShared)]
    public class InfraDeviceListViewModel : ScreenWithEvents, IDeviceListViewModel, IEventHanlde<SelectedNewItemBubleEvent>
    {
        private static readonly NLog.Logger Logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Observers get null when the selection is cleared or is an offline device, not the device
        /// itself.
        /// </summary>
        private readonly Subject<IDeviceViewModel> _onSelectionChanged = new Subject<IDeviceViewModel>();
        private readonly Subject<DeviceViewChangedEvent> _onViewChanged = new Subject<DeviceViewChangedEvent>();
        /// <summary>
        /// Cancelled in Dispose, which also ends every subscription made with its token in the
        /// constructor.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        private System.Windows.Controls.SelectionMode _selectionMode;
        private bool _isRefreshing;
        private IDeviceViewModel _selectedDevice;
        private readonly IInfraDeviceMapService _infra;
        private bool _isContainAnyDevices;
        private string _searchText;
        private bool _isEmptySearch = true;

        /// <summary>
        /// Top-level nodes of the layout tree; children hang off each node's Items.
        /// </summary>
        public IObservableCollection<InfraDeviceViewModel> Layout { get; } = new BindableCollection<InfraDeviceViewModel>();

        public IObservableCollection<InfraDeviceViewModel> Rest { get; } = new BindableCollection<InfraDeviceViewModel>();

        public InfraDeviceListViewModel()
        {
            // The service is created here and lives as long as this view model; all tree changes
            // come from its streams.
            _infra = UrbNetService.Instance.CreateService<IInfraDeviceMapService>();
            // Only add and remove events can change the device count, so update events are left
            // out of this merge. It is observed at Background priority so the recount is queued
            // behind the collection changes that the same events post to the dispatcher below.
            Observable.Merge(Observable.Merge(Observable.Merge(_infra.LayoutOnRemove, _infra.LayoutOnAdd), _infra.RestOnAdd), _infra.RestOnRemove)
                .ObserveOn(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher, DispatcherPriority.Background))
                .Subscribe((m) => IsContainAnyDevices = Layout.Count + Rest.Count != 0, this._cancel.Token);

            // Each stream is marshalled to the dispatcher of the constructing thread, because the
            // bound collections must be changed on the UI thread.
            _infra.LayoutOnAdd.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => AddNewItem(Layout, a), _cancel.Token);
            _infra.LayoutOnUpdate.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => UpdateExitItem(Layout, a), _cancel.Token);
            _infra.LayoutOnRemove.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => RemoveOldItem(Layout, a), _cancel.Token);
            _infra.RestOnAdd.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => AddNewItem(Rest, a), _cancel.Token);
            _infra.RestOnUpdate.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => UpdateExitItem(Rest, a), _cancel.Token);
            _infra.RestOnRemove.ObserveOn(Dispatcher.CurrentDispatcher).Subscribe(a => RemoveOldItem(Rest, a), _cancel.Token);
        }

        public string SearchText
        {
            get { return _searchText; }
            set
            {
                if (value == _searchText) return;
                _searchText = value;
                NotifyOfPropertyChange(() => SearchText);

                // A null or whitespace-only value counts as an empty search; the text is still
                // passed down as it is.
                IsEmptySearch = value.IsNullOrWhiteSpace();
                UpdateSearch(_searchText);
            }
        }

        public bool IsEmptySearch
        {
            get { return _isEmptySearch; }
            set
            {
                if (value == _isEmptySearch) return;
                _isEmptySearch = value;
                NotifyOfPropertyChange(() => IsEmptySearch);
            }
        }

        /// <summary>
        /// Only top-level nodes are set here; each node's own SearchText setter passes the text on
        /// to its children.
        /// </summary>
        private void UpdateSearch(string searchText)
        {
            foreach (var item in this.Layout)
            {
                item.SearchText = searchText;
            }

            foreach (var item in this.Rest)
            {
                item.SearchText = searchText;
            }
        }

        /// <summary>
        /// Adds the top-level nodes of both trees to the children reported by the base class, base
        /// children first.
        /// </summary>
        protected override IEnumerable<object> GetChilds()
        {
            foreach (var item in base.GetChilds())
                yield return item;
            foreach (var item in Layout)
                yield return item;
            foreach (var item in Rest)
                yield return item;
        }

        /// <summary>
        /// Sorting is applied to the default views, so the bound collections keep their insertion
        /// order. Layout sorts by path length and then by path, which puts shorter paths such as
        /// "A" before "A/B". Rest sorts by path only.
        /// </summary>
        protected override void OnViewLoaded(object view)
        {
            var layoutSource = CollectionViewSource.GetDefaultView(Layout);
            layoutSource?.SortDescriptions.Add(new SortDescription("VirtualPathLength", ListSortDirection.Ascending));
            layoutSource?.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Ascending));
            base.OnViewLoaded(view);
            var restSource = CollectionViewSource.GetDefaultView(Rest);
            restSource?.SortDescriptions.Add(new SortDescription("VirtualPath", ListSortDirection.Ascending));
            base.OnViewLoaded(view);
            if (layoutSource != null && restSource != null)
            {
                // Also recomputes IsContainAnyDevices on every view change, beside the
                // stream-based recount in the constructor. This handler is attached only when both
                // default views exist.
                layoutSource.CollectionChanged += (s, a) => IsContainAnyDevices = !layoutSource.IsEmpty || !restSource.IsEmpty;
                restSource.CollectionChanged += (s, a) => IsContainAnyDevices = !layoutSource.IsEmpty || !restSource.IsEmpty;
            }
        }

        /// <summary>
        /// A missing Id makes First throw, and the catch logs it, so unknown removals are ignored.
        /// </summary>
        private void RemoveOldItem(IObservableCollection<InfraDeviceViewModel> collection, InfraNodeModel item)
        {
            try
            {
                var itemPath = GetAllNodes(collection).First(a => a.Key.Id == item.Id);
                // The removed node's subtree is removed with it, because children live in its
                // Items.
                itemPath.Value.Remove(itemPath.Key);

                // Clearing the selection also publishes null to OnSelectionChanged.
                if (itemPath.Key.IsSelected)
                    SelectedDevice = null;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error to found infra node with id= {item.Id}");
            }
        }

        /// <summary>
        /// Walks the tree depth first, yielding children before their parent. It pairs each node
        /// with the collection that directly holds it, which lets a removal take the node from its
        /// own parent's list.
        /// </summary>
        private IEnumerable<KeyValuePair<InfraDeviceViewModel, IObservableCollection<InfraDeviceViewModel>>> GetAllNodes(IObservableCollection<InfraDeviceViewModel> collection)
        {
            foreach (var infra in collection)
            {
                foreach (var a in GetAllNodes(infra.Items))
                    yield return a;
                yield return new KeyValuePair<InfraDeviceViewModel, IObservableCollection<InfraDeviceViewModel>>(infra, collection);
            }
        }

        private void UpdateExitItem(IObservableCollection<InfraDeviceViewModel> collection, InfraNodeModel item)
        {
            try
            {
                var itemPath = GetAllNodes(collection).First(a => a.Key.Id == item.Id);
                itemPath.Key.UpdateInfo(item);
                // A selected device that has gone offline is deselected; a selected device whose
                // update keeps it online stays selected.
                if (itemPath.Key.IsSelected && !itemPath.Key.IsOnline)
                    SelectedDevice = null;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error to found infra node with id= {item.Id}");
            }
        }

        /// <summary>
        /// The parent must already be in the same tree. If it is not, First throws and the node is
        /// logged and dropped.
        /// </summary>
        private void AddNewItem(IObservableCollection<InfraDeviceViewModel> collection, InfraNodeModel item)
        {
            try
            {
                object parent = null;
                IObservableCollection<InfraDeviceViewModel> collecionToAdd;
                // A negative ParentId marks a top-level node, whose parent is this list view
                // model.
                if (item.ParentId < 0)
                {
                    parent = this;
                    collecionToAdd = collection;
                }
                else
                {
                    var parentDevice = GetAllNodes(collection).First(a => a.Key.Id == item.ParentId).Key;
                    parent = parentDevice;
                    collecionToAdd = parentDevice.Items;
                }

                InfraDeviceViewModel itemToAccount;
                switch (item.NodeType)
                {
                    case InfraModelNodeType.Complex:
                        itemToAccount = new InfraComplexDeviceViewModel(item);
                        break;
                    case InfraModelNodeType.Group:
                        itemToAccount = new InfraGroupDeviceViewModel(item);
                        break;
                    case InfraModelNodeType.Device:
                        itemToAccount = new InfraSingleDeviceViewModel(item);
                        break;
                    default:
                        // An unknown node type lands in the catch below and is only logged.
                        throw new ArgumentOutOfRangeException();
                }

                collecionToAdd.Add(itemToAccount);
                // Top-level collections have no handler that sets Parent, so it is set here. For
                // nested nodes, the parent's Items handler has already set the same value.
                itemToAccount.Parent = parent;
            }
            catch (Exception e)
            {
                Logger.Error(e, $"Error to found infra node with id= {item.Id}");
            }
        }

        public SelectionMode SelectionMode
        {
            get { return _selectionMode; }
            set
            {
                if (value == _selectionMode)
                    return;
                _selectionMode = value;
                NotifyOfPropertyChange(() => SelectionMode);
            }
        }

        public void SetFilter(Func<DeviceInfo, bool> filter)
        {
        }

        public bool IsContainAnyDevices
        {
            get { return _isContainAnyDevices; }
            set
            {
                if (value == _isContainAnyDevices)
                    return;
                _isContainAnyDevices = value;
                NotifyOfPropertyChange(() => IsContainAnyDevices);
            }
        }

        public void RefreshDevices()
        {
            IsRefreshing = true;
            // Marks refreshing before the work starts, so the UI sees the flag at once.
            Task.Factory.StartNew(_ => InternalRefreshDevices(), _cancel.Token, TaskCreationOptions.LongRunning);
        }

        /// <summary>
        /// The finally clears IsRefreshing whether the refresh succeeds or throws.
        /// </summary>
        private async void InternalRefreshDevices()
        {
            try
            {
                await _infra.RefeshDevices().ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Logger.Error(e, "Error to refresh infra devices");
            }
            finally
            {
                IsRefreshing = false;
            }
        }

        public bool IsRefreshing
        {
            get { return _isRefreshing; }
            set
            {
                if (value == _isRefreshing)
                    return;
                _isRefreshing = value;
                NotifyOfPropertyChange(() => IsRefreshing);
            }
        }


        /// <summary>
        /// Any value that is not an InfraDeviceViewModel is stored as null.
        /// </summary>
        public IDeviceViewModel SelectedDevice
        {
            get { return _selectedDevice; }
            set
            {
                if (Equals(value, _selectedDevice))
                    return;

                var newDevice = value as InfraDeviceViewModel;

                _selectedDevice = newDevice;
                NotifyOfPropertyChange(() => SelectedDevice);
                // An offline device is still stored and reported through PropertyChanged. No
                // tunnel event is sent, so node IsSelected flags keep their old values, and
                // observers get null.
                if (newDevice == null || !newDevice.IsOnline)
                {
                    _onSelectionChanged.OnNext(null);
                    return;
                }

                // Tunnels the new selection down so every node updates its IsSelected flag before
                // observers hear of it.
                Tunnel(new SelectedNewItemTunnelEvent(newDevice));
                _onSelectionChanged.OnNext(newDevice);
            }
        }

        public IObservable<IDeviceViewModel> OnSelectionChanged
        {
            get { return this._onSelectionChanged; }
        }

        public IObservable<DeviceViewChangedEvent> OnViewChanged
        {
            get { return this._onViewChanged; }
        }

        /// <summary>
        /// Always yields exactly one element, which is null when nothing is selected.
        /// </summary>
        public IEnumerable<IDeviceViewModel> SelectedDevices
        {
            get { yield return this.SelectedDevice; }
        }

        public void Dispose()
        {
            this._cancel.Cancel();
            this._cancel.Dispose();
            this._onSelectionChanged?.Dispose();
        }

        /// <summary>
        /// Clears the selection before announcing the view change, so observers see null first.
        /// </summary>
        public void ChangeView(object sender, MouseEventArgs e)
        {
            this.SelectedDevice = null;
            this._onViewChanged.OnNext(new DeviceViewChangedEvent());
        }

        /// <summary>
        /// Receives clicks bubbled up from nodes; only an online device is accepted, and anything
        /// else clears the selection.
        /// </summary>
        public void Hanlde(SelectedNewItemBubleEvent message)
        {
            SelectedDevice = (message.Device?.IsOnline ?? false) ? message.Device : null;
        }
    }
}

/*
 * Mirrors the net's infrastructure tree as two flat collections of InfraNodeModel, one for the
 * Layout branch and one for the Restlist branch, and reports changes through add, update and
 * remove observables for each. Whenever the Infrastructure raises onUpdated, each branch is walked
 * with InfraNodeModelObserver and the result is compared with the stored dictionary.
 * NodeIdComaprer, matching on node Id and type, decides additions and removals, while
 * InfraNodeModel's full equality decides updates. Callers read snapshots, resolve display names
 * and start refreshes through the object's dispatcher.
 */
using System.Threading;
using Tormeno.Net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows.Threading;
using Tormeno.Net.Service.Infra;
using Tormeno.UDDB;
using Tormeno.UDDB.Imp;
using Tormeno.Net.FrontEnd;
using Instance = Tormeno.Net.Service.Infra.Instance;
using NLog;


namespace ElbeBex.UrbNet
{
    /// <summary>
    /// Treats two nodes as the same when Id and NodeType match, ignoring every other field, so a
    /// node whose content changes is not counted as removed and added again. Two nulls compare
    /// equal.
    /// </summary>
    internal class NodeIdComaprer : IEqualityComparer<InfraNodeModel>
    {
        public bool Equals(InfraNodeModel x, InfraNodeModel y)
        {
            return x?.Id == y?.Id && x?.NodeType == y?.NodeType;
        }

        public int GetHashCode(InfraNodeModel obj)
        {
            // The Id hash times 397, XORed with the type value; this uses only the two fields
            // Equals compares, so equal nodes always hash alike.
            return obj.Id.GetHashCode() * 397 ^ (int) obj.NodeType;
        }
    }

    /// <summary>
    /// Walk observer that keeps each complex or device instance the filter accepts; group nodes are
    /// never passed to the filter.
    /// </summary>
    public class InfraNodeCallbackObserver : iInfraObserver
    {
        private readonly Func<Instance, bool> _filter;
        public List<Instance> Filtered { get; } = new List<Instance>();

        public InfraNodeCallbackObserver(Func<Instance, bool> filter)
        {
            _filter = filter;
        }

        public bool group(InfraNode node)
        {
            return true;
        }

        public bool complex(Instance node)
        {
            if (_filter(node))
            {
                Filtered.Add(node);
            }
            return true;
        }

        public void device(Instance node)
        {
            if (_filter(node))
            {
                Filtered.Add(node);
            }
        }

        public void close()
        {
        }
    }

    /// <summary>
    /// Walk observer that flattens the tree into InfraNodeModel items in visit order, storing each
    /// node's depth relative to _minLevel.
    /// </summary>
    public class InfraNodeModelObserver : iInfraObserver
    {
        private readonly int _minLevel;
        public List<InfraNodeModel> Items { get; } = new List<InfraNodeModel>();
        /// <summary>
        /// Current depth: group and complex raise it and close lowers it, so it matches nesting
        /// only when the walk calls close once for each group or complex it entered.
        /// </summary>
        private int _level;

        public InfraNodeModelObserver(int minLevel = 0)
        {
            _minLevel = minLevel;
        }

        public bool group(InfraNode node)
        {
            // Nodes shallower than _minLevel are skipped but still counted. With minLevel 1, the
            // root group at depth 0 is dropped, its children are stored with Level 0 and
            // grandchildren with Level 1.
            if (_level >= _minLevel)
            {
                Items.Add(new InfraNodeModel(node, InfraModelNodeType.Group, _level - _minLevel));
            }
            _level++;
            return true;
        }

        public bool complex(Instance node)
        {
            if (_level >= _minLevel)
            {
                Items.Add(new InfraNodeModel(node, InfraModelNodeType.Complex, _level - _minLevel));
            }
            _level++;
            return true;
        }

        /// <summary>
        /// Devices are leaves here: they are stored at the current level but do not change _level.
        /// </summary>
        public void device(Instance node)
        {
            if (_level >= _minLevel)
            {
                Items.Add(new InfraNodeModel(node, InfraModelNodeType.Device, _level - _minLevel));
            }
        }

        public void close()
        {
            _level--;
        }
    }

    public class InfraDeviceMapService: DispatcherObject, IInfraDeviceMapService, iInfraLocaliseService
    {
        private readonly iVirtualNet _defaultNet;
        private readonly Infrastructure _infra;
        
        private readonly Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Last published snapshot of each branch, keyed by node Id; CheckUpdatesForNodes compares
        /// against these, and GetLayoutDevices and GetRestlistDevices copy them out.
        /// </summary>
        private readonly Dictionary<long, InfraNodeModel> _layoutNodes = new Dictionary<long, InfraNodeModel>();
        private readonly Dictionary<long, InfraNodeModel> _restlistNodes = new Dictionary<long, InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _layoutOnAddSubject = new Subject<InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _layoutOnUpdate = new Subject<InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _layoutOnRemoveSubject = new Subject<InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _restOnAddSubject = new Subject<InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _restOnUpdate = new Subject<InfraNodeModel>();
        private readonly Subject<InfraNodeModel> _restOnRemoveSubject = new Subject<InfraNodeModel>();


        public InfraDeviceMapService(iVirtualNet defaultNet)
        {
            _defaultNet = defaultNet;
            _infra = new Infrastructure(defaultNet);
            // This object, as an iInfraLocaliseService, becomes the Infrastructure's
            // LocaliseService, and every onUpdated event runs the comparison in Update.
            _infra.LocaliseService = this;
            _infra.onUpdated += _ => Update();
            _infra.addAllHubAndConsoleDevice2Blacklist(true, false);
        }

        public IObservable<InfraNodeModel> LayoutOnAdd { get { return _layoutOnAddSubject; } }

        public IObservable<InfraNodeModel> LayoutOnUpdate { get { return _layoutOnUpdate; } }

        public IObservable<InfraNodeModel> LayoutOnRemove { get { return _layoutOnRemoveSubject; } }

        public Task<InfraNodeModel[]> GetLayoutDevices()
        {
            return Dispatcher.InvokeAsync(() => _layoutNodes.Values.ToArray()).Task;
        }

        public IObservable<InfraNodeModel> RestOnAdd { get { return _restOnAddSubject; } }

        public IObservable<InfraNodeModel> RestOnUpdate { get { return _restOnUpdate; } }

        public IObservable<InfraNodeModel> RestOnRemove { get { return _restOnRemoveSubject; } }

        public Task<InfraNodeModel[]> GetRestlistDevices()
        {
            return Dispatcher.InvokeAsync(() => _restlistNodes.Values.ToArray()).Task;
        }

        public Task<IReadOnlyList<string>> GetDeviceFullName(string infoVirtualPath)
        {
           return Dispatcher.InvokeAsync(()=>InternalGetDeviceName(infoVirtualPath)).Task;
        }

        /// <summary>
        /// Returns null when the infrastructure has no instance at that path, otherwise the
        /// instance's full display name parts.
        /// </summary>
        private IReadOnlyList<string> InternalGetDeviceName(string infoVirtualPath)
        {
            var instance = _infra.getInstance(new NetPath(infoVirtualPath));
            if (instance == null)
            {
                return null;
            }
            return instance.getFullDisplayName();
        }

        private void Update()
        {
            // Both branches are checked in turn; each call catches its own exceptions, so a
            // failure in Layout still lets Restlist be processed.
            _infra.observe(new ConsObserver());
            CheckUpdatesForNodes(_infra.Layout, _layoutNodes, _layoutOnAddSubject, _layoutOnRemoveSubject, _layoutOnUpdate);
            CheckUpdatesForNodes(_infra.Restlist, _restlistNodes, _restOnAddSubject, _restOnRemoveSubject, _restOnUpdate);
        }

        private void CheckUpdatesForNodes(InfraNode rootNode, IDictionary<long, InfraNodeModel> src, 
            IObserver<InfraNodeModel> add, IObserver<InfraNodeModel> remove, IObserver<InfraNodeModel> udpate)
        {
            try
            {
                // minLevel 1 leaves out the branch root itself, so its direct children get Level
                // 0.
                var observer = new InfraNodeModelObserver(1);
                rootNode.inspect(observer);
                // toRemove holds stored nodes with no Id and NodeType match in the new walk; toAdd
                // holds walked nodes with no such match among the stored ones.
                var toRemove = new HashSet<InfraNodeModel>(src.Values, new NodeIdComaprer());
                toRemove.ExceptWith(observer.Items);
                var toAdd = new HashSet<InfraNodeModel>(observer.Items, new NodeIdComaprer());
                toAdd.ExceptWith(src.Values);
                if (toAdd.Count != 0 || toRemove.Count != 0)
                {
                    // Removals are applied before additions because a node that keeps its Id but
                    // changes NodeType lands in both sets, and removing first lets Add succeed
                    // without a duplicate key error.
                    foreach (var t in toRemove)
                    {
                        src.Remove(t.Id);
                    }
                    foreach (var t in toAdd)
                    {
                        src.Add(t.Id, t);
                    }
                    // Removals are published deepest first and additions shallowest first, so
                    // observers see children leave before their parents and parents arrive before
                    // their children.
                    foreach (var t in toRemove.OrderByDescending(a=>a.Level))
                    {
                        remove.OnNext(t);
                    }
                    foreach (var t in toAdd.OrderBy(a=>a.Level))
                    {
                        add.OnNext(t);
                    }
                }
                // This set uses InfraNodeModel's full equality: a node just added is the same
                // instance now stored in src and drops out, while a node whose fields changed
                // replaces the stored entry and goes to the update observer.
                var toUpdate = new HashSet<InfraNodeModel>(observer.Items);
                toUpdate.ExceptWith(src.Values);
                foreach (var t in toUpdate)
                {
                    src[t.Id] = t;
                    udpate.OnNext(t);
                }
            }
            catch (Exception e)
            {
                // Errors are logged at Fatal level and swallowed; the dictionary keeps whatever
                // changes were applied before the failure.
                _logger.Fatal(e, string.Format("Exception occure to check nodes update:{0}", e.Message));
            }
        }

        public bool IsDisposed { get; set; }

        public Task DisposeAsync()
        {
            // Only sets the flag; the subjects stay usable until DisposeOnceAsync.
            IsDisposed = true;
            return Task.FromResult(true);
        }

        public Task DisposeOnceAsync()
        {
            IsDisposed = true;
            // Once disposed, these Rx subjects throw ObjectDisposedException on any further OnNext
            // or Subscribe.
            _layoutOnAddSubject.Dispose();
            _layoutOnUpdate.Dispose();
            _layoutOnRemoveSubject.Dispose();
            _restOnAddSubject.Dispose();
            _restOnUpdate.Dispose();
            _restOnRemoveSubject.Dispose();
            return Task.FromResult(true);
        }

        public Task RefeshDevices()
        {
            // The wait runs on a LongRunning task instead of the dispatcher, which leaves the
            // dispatcher free to run the refresh; the returned task completes once the refresh
            // callback sets the event.
            return Task.Factory.StartNew(() =>
            {
                var ev = new AutoResetEvent(false);
                Dispatcher.InvokeAsync(() => InternalRefreshDevices(() => ev.Set()));
                ev.WaitOne();
            }, TaskCreationOptions.LongRunning);
        }

        private void InternalRefreshDevices(Action onComplete)
        {
            // Must run on the dispatcher thread; onComplete is called from the refresh callback,
            // and the sender it receives is ignored.
            VerifyAccess();
            _infra.refresh(sender => onComplete());
        }

        /// <summary>
        /// Display names read from the RS resource class each time they are requested.
        /// </summary>
        public string Kit1 { get { return RS.InfraDeviceMapService_Kit1_DisplayName; } }
        public string Kit2 { get { return RS.InfraDeviceMapService_Kit2_DisplayName; } }
        public string KitC { get { return RS.InfraDeviceMapService_KitC_DisplayName; } }
        public string Unit { get { return RS.InfraDeviceMapService_Unit_DisplayName; } }
    }
}

/*
 * Each node of the diagnostic tree holds the links declared by its symbol attributes and folds
 * their mapped states, together with its children's states, into its own State and Disabled. init
 * checks the attributes against the device library and fixes the node's VID and poll time. start
 * builds the network path and subscribes to one device, attaching links once the device Map
 * exists. Links and children only set a dirty flag. tick visits children first and then recomputes
 * this node if dirty, so a change climbs to the root within one tick. The aggregator classes apply
 * the same counting rules to plain lists.
 */
namespace Tormeno.Net.Service.Diag
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Tormeno.Net.Desc.DSL.Symbol;
    using Tormeno.Net.Libs;

    public class OrdinaryStateAggregator<T> : iDiagStateAggregator<T> where T : iDiagState
    {
        /// <summary>
        /// A null list counts as disabled, and an empty list counts as Ok and enabled. Disabled
        /// elements are counted but not merged, and the result is disabled only when every element
        /// is. For example, Alarm (disabled), Alarm (disabled) and Warning (enabled) give Warning,
        /// not disabled.
        /// </summary>
        public DiagState aggregate(IEnumerable<T> list)
        {
            if (list == null)
                return new DiagState(eCauseState.Ok, true);

            int sum = 0, 
                sum_dis = 0;
            eCauseState agg = eCauseState.Ok;

            foreach (var e in list) {
                sum++;
                if (e.Disabled)
                    sum_dis++;
                else {
                    agg = CauseStateExtension.acc(agg, e.State);
                }
            }

            if (sum == 0)
                return new DiagState(eCauseState.Ok, false);

            return new DiagState(agg, sum == sum_dis);
        }
    }

    public class LinkAggregator: iDiagStateAggregator<DiagLink>
    {
        public DiagState aggregate(IEnumerable<DiagLink> list)
        {
            if (list == null)
                return new DiagState(eCauseState.Ok, true);

            int sum     = 0,
                sum_dis = 0;
            eCauseState agg = eCauseState.Ok;
            DiagState ds;

            foreach (var e in list) {
                // A link whose mapper returns false is left out of both counts, exactly as if it
                // were absent.
                if (e.Mapper.map(e, out ds)) {
                    sum++;
                    if (ds.Disabled)
                        sum_dis++;
                    else {
                        agg = CauseStateExtension.acc(agg, ds.State);
                    }
                }
            }

            if (sum == 0)
                return new DiagState(eCauseState.Ok, false);

            return new DiagState(agg, sum == sum_dis);
        }
    }

    public class DiagSymbolNode : SymbolInstanceBase<DiagSymbolNode>, iDiagState
    {
        public      DiagSymbolNode(iSymbolNode type): base(type)
        {
            // VID 0 means no device is fixed yet; the first link in init sets it. The node starts
            // disabled with Ok until its first recalculation.
            VID = 0;
            this.refresh_time = 10000;
            LastDeviceState = eDiagDeviceEvent.ConnectionLost;
            Disabled = true;
            State = eCauseState.Ok;
            PrevState = new DiagState(State, Disabled);
        }

        public bool Disabled {
            get; private set;
        }

        public eCauseState State {
            get; private set;
        }

        public DiagSymbol Symbol {
            get; private set;
        }

        public string NetPath {
            get; private set;
        }

        private bool subscribed;

        private string full_name;
        public string FullName {
            get {
                // The full name is computed once on first read and cached, so later changes to the
                // tree path are not reflected.
                if (full_name == null)
                    return full_name = this.getFullName('.');

                return full_name;
            }
        }

        public int VID {
            get; private set;
        }

        private static readonly iDiagStateAggregator<iDiagState> default_child_aggregator = new OrdinaryStateAggregator<iDiagState>();
        private static readonly iDiagStateAggregator<DiagLink> default_link_aggregator = new LinkAggregator();

        private int refresh_time;
        public int RefreshTime {
            get {
                return refresh_time;
            }
            set {
                refresh_time = value;
                // The value is also pushed to the live device, so a change takes effect without
                // restarting.
                if (DeviceInstance != null)
                    DeviceInstance.RefreshTime = value;
            }
        }

        public event Action<DiagSymbolNode> onStateChanged;

        public DiagState PrevState {
            get; private set;
        }

        public iDiagDevice DeviceInstance {
            get; private set;
        }

        private readonly List<DiagLink> links = new List<DiagLink>();
        public IReadOnlyList<DiagLink> Links {
            get { return links; }
        }

        public eDiagDeviceEvent LastDeviceState {
            get; private set;
        }

        public void tick(int dt)
        {
            // Children tick first. A child whose state changes calls childUpdated on this node, so
            // this node recomputes in the same pass.
            foreach (var ch in Childs) {
                ch.tick(dt);
            }

            if (dirty) {
                dirty = false;
                recalcState();
            }
        }

        public void init(DiagSymbol sym)
        {
            Symbol = sym;

            int poll_time = int.MaxValue;
            var unique_dict = new Dictionary<string, int>();
            // A failing attribute is logged to ExceptionLog and only its link is lost. The
            // remaining attributes are still processed.
            foreach (var attr in Type.Attributes) {
                try {
                    Model.LinkAttr.tryApply(attr, (string dev, string channel, string cause, int? timer, string mapper_table) => {

                        var diag_dev = dev == null ? null : sym.DiagLibrary.getDevice(dev);

                        if (diag_dev == null)
                            throw new Exception($"Не найдено описание диагностики для устройства '{dev}'. Путь {FullName}.");

                        // The first link fixes VID, and every later link on the node must come
                        // from a device with the same VID.
                        if (VID == 0)
                            VID = diag_dev.Description.VID;
                        else if (VID != diag_dev.Description.VID)
                            throw new Exception($"Обнаружено смешивание диагностик из разных устройств на одном уровне.  Путь {FullName}.");

                        var chan = diag_dev.Channels.Values.FirstOrDefault(it => it.Type.Name == channel);

                        if (chan == null)
                            throw new Exception($"Не найдено описание канала диагностики '{channel}' для устройства '{dev}'. Путь {FullName}.");

                        var cau = chan.Causes.FirstOrDefault(it => it.Type.Name == cause);

                        if (cau == null)
                            throw new Exception($"Не найдено описание источника диагностики '{cause}' в канале '{channel}' устройства '{dev}'. Путь {FullName}.");

                        var id = new DiagLink(this, cau);

                        if (mapper_table != null) {
                            try {
                                id.Mapper = StateMapper.make(mapper_table);
                            } catch (Exception e) {
                                throw new Exception($"Ошибка при инициализации конвертора состоянии для #DiagLink:{FullName} со ссылкой на {dev}.{channel}.{cause}. Подробности: {e.Message}.");
                            }
                        }

                        // Checking the UID rejects the same cause listed twice on one node.
                        if (unique_dict.ContainsKey(id.UID))
                            throw new Exception($"Обнаружено дублирование источников диагностики на одном уровне, источник {id.Type.FullName} встречается несколько раз. Путь {FullName}.");

                        links.Add(id);

                        unique_dict.Add(id.UID, 0);

                        // poll_time keeps the smallest positive timer. For example, timers 500 and
                        // 2000 give 500.
                        if (timer.HasValue && timer.Value > 0) {

                            poll_time = Math.Min(poll_time, timer.Value);
                        }
                    });
                }
                catch (Exception e) {
                    sym.ExceptionLog.addException(e);
                }
            }


            // With no timers, poll_time stays at int.MaxValue and fails this check, so RefreshTime
            // keeps its default of 10000.
            if (poll_time.inRange(100, 3600000)) {
                RefreshTime = poll_time;
            }

            foreach (var ch in Childs) {
                ch.init(sym);
            }

            // Children are initialised first, so their flags are already set when hasIndirectState
            // reads them.
            hasState = links.Count != 0;
            hasIndirectState = Childs.FirstOrDefault(ch => ch.hasState || ch.hasIndirectState) != null;
        }


        public bool ProblemCause {
            get; private set;
        }

        public bool hasState {
            get;
            private set;
        }

        public bool hasIndirectState {
            get;
            private set;
        }

        public void start(DiagSymbol sym, DiagnosticService svc)
        {
            // Only nodes with links get a device. Nodes without links just pass start on to their
            // children.
            if (links.Count > 0) {

                if (!updateNetPath(sym.SymbolContextNetPathVariableName, sym.NetPathOrigin))
                    throw new Exception("Не удалось построить путь до источника диагностики для элемента " + FullName);

                // On a restart, the previous device's handler and links are detached and the
                // device is disposed before a new subscription replaces it.
                if (DeviceInstance != null) {
                    DeviceInstance.onEvent -= deviceOnEvent;
                    unsubscribe();
                    DeviceInstance.Dispose();
                }

                DeviceInstance = svc.subscribe(new MailAddress(NetPath), VID, false);
                DeviceInstance.onEvent += deviceOnEvent;
                DeviceInstance.RefreshTime = RefreshTime;

                // If the Map is not available yet, links are attached later, on a Poll or
                // MapTypeChanged event.
                if (DeviceInstance.Map != null)
                    subscribe();
            }

            foreach (var ch in Childs) {
                ch.start(sym, svc);
            }

            // Setting dirty forces a recalculation on the next tick, even if nothing has changed
            // yet.
            dirty = true;
        }

        public void stop()
        {
            foreach (var ch in Childs) {
                ch.stop();
            }

            unsubscribe();

            if (DeviceInstance != null) {
                DeviceInstance.onEvent -= deviceOnEvent;
                DeviceInstance.Dispose();
            }

            DeviceInstance = null;
            LastDeviceState = eDiagDeviceEvent.ConnectionLost;
        }

        private void subscribe()
        {
            if (DeviceInstance == null)
                return;

            if (DeviceInstance.Map == null)
                return;

            foreach (var c in links) {
                c.subscribe(DeviceInstance.Map);
            }

            // The flag stops later Poll and MapTypeChanged events from subscribing the links
            // again.
            subscribed = true;
        }

        private void unsubscribe()
        {
            foreach (var c in links) {
                c.unsubscribe();
            }

            subscribed = false;
        }

        private bool dirty;

        public void linkUpdated(DiagLink sender)
        {
            dirty = true;
        }

        public void childUpdated(DiagSymbolNode sender)
        {
            dirty = true;
        }

        public void recalcState()
        {
            var state = eCauseState.Ok;
            int sum = 0, 
                sum_dis = 0;

            DiagState ds;

            foreach (var c in links) {

                if (c.Mapper.map(c, out ds)) {

                    sum++;

                    if (ds.Disabled)
                        sum_dis++;
                    else {
                        state = CauseStateExtension.acc(state, ds.State);
                    }
                }
            }

            // ProblemCause is taken from the node's own links before the children are folded in,
            // so a child's problem does not set it.
            ProblemCause = state != eCauseState.Ok;


            foreach (var c in Childs) {
                sum++;
                if (c.Disabled)
                    sum_dis++;
                else {
                    state             = CauseStateExtension.acc(state, c.State);
                }
            }


            // The node is disabled when every counted entry is disabled or nothing was counted.
            // Example: one link mapped to enabled Warning and one disabled child in Alarm give sum
            // 2 and sum_dis 1, so the node is not disabled, its state is Warning and ProblemCause
            // is true.
            var is_disabled = sum_dis == sum || sum == 0;
            if (is_disabled)
                ProblemCause = false;

            updateState(state, is_disabled);
        }

        public void debugSetState(eCauseState state, bool disabled)
        {
            // This sets the state directly without a recalculation. The next recalcState, after a
            // link or child marks the node dirty, overwrites it.
            updateState(state, disabled);
        }

        private bool updateNetPath(string path_variable_name, string origin)
        {
            string path;

            // NetPath is the origin followed by the value of the context variable, or just the
            // origin when the variable is missing.
            if (Context.tryGet(path_variable_name, out path))
                NetPath = origin + path;
            else
                NetPath = origin;

            return true;
        }

        private void deviceOnEvent(iDiagDevice dev, eDiagDeviceEvent eve)
        {
            switch (eve)
            {
                case eDiagDeviceEvent.UnsuportedDevice:
                    LastDeviceState = eDiagDeviceEvent.UnsuportedDevice;
                    break;
                case eDiagDeviceEvent.MissingDevice:
                    LastDeviceState = eDiagDeviceEvent.MissingDevice;
                    break;
                case eDiagDeviceEvent.ConnectionLost:
                    LastDeviceState = eDiagDeviceEvent.ConnectionLost;
                    break;
                case eDiagDeviceEvent.MapTypeChanged:
                    // MapTypeChanged and Poll both attach the links, but only when they are not
                    // attached yet.
                    if (subscribed)
                        break;

                    subscribe();
                    break;
                case eDiagDeviceEvent.VidChanged:
                    break;
                case eDiagDeviceEvent.Poll:
                    LastDeviceState = eDiagDeviceEvent.Poll;

                    if (subscribed)
                        break;

                    subscribe();
                    break;
                case eDiagDeviceEvent.StartHandshake:
                case eDiagDeviceEvent.StartSyncing:
                case eDiagDeviceEvent.DoneSyncing:
                    break;

                default:
                    // Any event value not listed above throws.
                    throw new ArgumentOutOfRangeException(nameof(eve), eve, null);
            }
        }

        private void updateState(eCauseState state, bool disabled)
        {
            // Nothing is raised when neither value changes, so listeners, the symbol and the
            // parent hear only about real changes.
            if (State == state && Disabled == disabled)
                return;

            // PrevState is saved before the overwrite, so listeners can compare the old and new
            // states.
            PrevState = new DiagState(State, Disabled);

            State = state;
            Disabled = disabled;

            onStateChanged?.Invoke(this);

            Symbol?._nodeChanged(this);
            // The parent is notified last, which only marks it dirty for its own recalculation in
            // the same tick.
            Parent?.childUpdated(this);
        }
    }
}

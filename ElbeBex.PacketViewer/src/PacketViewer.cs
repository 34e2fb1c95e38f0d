/*
 * Shows a live trace of network packets in a WPF list and keeps traffic statistics for it.
 * PacketTraceViewModel opens one or more packet tracers, each a stream of PacketTraceInfo. Every
 * packet is first forwarded to the statistics view model; then, unless paused, it is wrapped in a
 * PacketViewModel on the dispatcher thread and appended to a list capped at 1024 rows. A predicate
 * from the filter command line hides rows through the list's default collection view, and a
 * two-argument classifier from the classifier command line marks rows related to the selected
 * packet through IsSelected. TraceStat keeps per-direction byte and packet counts in a ring buffer
 * advanced by tick, and the remaining classes hold window, list and command-line settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Caliburn.Micro;
using Tormeno.Net;
using MahApps.Metro.Controls.Dialogs;
using NLog;
using ElbeBex.UrbNet;
using ElbeBex.View;
using Key = System.Windows.Input.Key;

namespace ElbeBex.PacketViewer
{
    /// <summary>
    /// Row model for one traced packet. Its properties are dependency properties, so WPF bindings
    /// and triggers see every change, and the trace record stays reachable through Info for filters
    /// and classifiers.
    /// </summary>
    public class PacketViewModel : DependencyObject
    {
        /// <summary>
        /// IsSelected is not copied from the trace record; the owning list view model sets it when
        /// the classifier relates this packet to the selected one.
        /// </summary>
        public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected", typeof (bool), typeof (PacketViewModel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsErrorProperty = DependencyProperty.Register(
            "IsError", typeof (bool), typeof (PacketViewModel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsSuccessProperty = DependencyProperty.Register(
            "IsSuccess", typeof (bool), typeof (PacketViewModel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty IsSystemProperty = DependencyProperty.Register(
            "IsSystem", typeof (bool), typeof (PacketViewModel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty DateTimeProperty = DependencyProperty.Register(
            "DateTime", typeof (DateTime), typeof (PacketViewModel), new PropertyMetadata(default(DateTime)));

        public static readonly DependencyProperty SenderProperty = DependencyProperty.Register(
            "Sender", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty IsRequestProperty = DependencyProperty.Register(
            "IsRequest", typeof (bool), typeof (PacketViewModel), new PropertyMetadata(default(bool)));

        public static readonly DependencyProperty RecipientProperty = DependencyProperty.Register(
            "Recipient", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty PidProperty = DependencyProperty.Register(
            "Pid", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty IfcNameProperty = DependencyProperty.Register(
            "IfcName", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty ElementNameProperty = DependencyProperty.Register(
            "ElementName", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty DataProperty = DependencyProperty.Register(
            "Data", typeof (string), typeof (PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty ChannellDataProperty = DependencyProperty.Register(
            "ChannellData", typeof(string), typeof(PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty TrnDataProperty = DependencyProperty.Register(
            "TrnData", typeof(string), typeof(PacketViewModel), new PropertyMetadata(default(string)));

        public static readonly DependencyProperty UrbDataProperty = DependencyProperty.Register(
            "UrbData", typeof(string), typeof(PacketViewModel), new PropertyMetadata(default(string)));

        readonly PacketTraceInfo _info;

        /// <summary>
        /// Maps the trace record into bindable properties. Exactly one of IsSystem, IsError or
        /// IsSuccess becomes true, chosen by packet type; any other type throws
        /// ArgumentOutOfRangeException before any field is copied.
        /// </summary>
        public PacketViewModel(PacketTraceInfo view)
        {
            switch (view.View.type)
            {
                case PacketView.eType.System:
                    IsSystem = true;
                    break;
                case PacketView.eType.Error:
                    IsError = true;
                    break;
                case PacketView.eType.Command:
                    IsSuccess = true;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
            _info = view;
            DateTime = view.Time;
            Sender = view.View.sender;
            // The record flags replies, so a request is any packet whose reply flag is false.
            IsRequest = !view.View.reply;
            Recipient = view.View.recipient;
            Pid = view.View.pid;
            IfcName = view.View.inter_face;
            ElementName = view.View.element;
            Data = view.View.args;
            UrbData = view.View.urb_field;
            ChannellData = view.View.chn_field;
            TrnData = view.View.trn_field;
        }

        /// <summary>
        /// Filter and classifier predicates receive this record, not the view model itself.
        /// </summary>
        public PacketTraceInfo Info => _info;

        /// <summary>
        /// Leaves every property at its default value and Info null.
        /// </summary>
        public PacketViewModel()
        {
        }

        public bool IsSelected { get { return (bool) GetValue(IsSelectedProperty); } set { SetValue(IsSelectedProperty, value); } }

        public bool IsError { get { return (bool) GetValue(IsErrorProperty); } set { SetValue(IsErrorProperty, value); } }

        public bool IsSuccess { get { return (bool) GetValue(IsSuccessProperty); } set { SetValue(IsSuccessProperty, value); } }

        public bool IsSystem { get { return (bool) GetValue(IsSystemProperty); } set { SetValue(IsSystemProperty, value); } }

        public DateTime DateTime { get { return (DateTime) GetValue(DateTimeProperty); } set { SetValue(DateTimeProperty, value); } }

        public string Sender { get { return (string) GetValue(SenderProperty); } set { SetValue(SenderProperty, value); } }

        public bool IsRequest { get { return (bool) GetValue(IsRequestProperty); } set { SetValue(IsRequestProperty, value); } }

        public string Recipient { get { return (string) GetValue(RecipientProperty); } set { SetValue(RecipientProperty, value); } }

        public string Pid { get { return (string) GetValue(PidProperty); } set { SetValue(PidProperty, value); } }

        public string IfcName { get { return (string) GetValue(IfcNameProperty); } set { SetValue(IfcNameProperty, value); } }

        public string ElementName { get { return (string) GetValue(ElementNameProperty); } set { SetValue(ElementNameProperty, value); } }

        public string Data { get { return (string) GetValue(DataProperty); } set { SetValue(DataProperty, value); } }

        public string ChannellData { get { return (string) GetValue(ChannellDataProperty); } set { SetValue(ChannellDataProperty, value); } }

        public string TrnData { get { return (string) GetValue(TrnDataProperty); } set { SetValue(TrnDataProperty, value); } }

        public string UrbData { get { return (string)GetValue(UrbDataProperty); } set { SetValue(UrbDataProperty, value); } }

    }

    /// <summary>
    /// Conductor whose Items are the visible packet rows; activating an item appends it. NonShared
    /// gives each import its own instance, with its own tracers and statistics.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.NonShared)]
    [Export]
    public class PacketTraceViewModel : Conductor<PacketViewModel>.Collection.OneActive
    {
        private readonly IWindowManager _windowManager;
        private Predicate<object> _filter;
        private Func<object, object, bool> _calassifier;
        private PacketViewModel _selectedPacket;
        /// <summary>
        /// Upper bound on the rows kept; ActivateItem drops the oldest row once the count goes past
        /// it.
        /// </summary>
        private const int MaxItemsCount = 1024;
        private bool _isPause;
        private IDisposable _filterSubscribe;
        private IDisposable _classSubscribe;
        /// <summary>
        /// Starts true, so new rows scroll into view until the user turns the option off.
        /// </summary>
        private bool _isScrollToLast = true;
        private readonly Logger _logger = NLog.LogManager.GetCurrentClassLogger();
        /// <summary>
        /// Tracers opened by this window, kept so they can be disposed on removal or when the
        /// window closes.
        /// </summary>
        private readonly List<IPacketObserver> _tracers = new List<IPacketObserver>();

        /// <summary>
        /// Creates the filter and classifier command lines and the statistics model; they are wired
        /// to this model only in OnInitialize.
        /// </summary>
        [ImportingConstructor]
        public PacketTraceViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            FilterView = new FilterCmdLineViewModel(IoC.Get<IWindowManager>());
            ClassifierView = new ClassifierCmdLineViewModel(IoC.Get<IWindowManager>());
            Stat = new TraceStatusViewModel();
        }

        /// <summary>
        /// The subscriptions route every later filter or classifier change into the Filter and
        /// Classifier setters, which re-apply it to the list. The current filter is assigned
        /// explicitly so rows are filtered from the start. Both subscriptions are released in
        /// OnDeactivate when closing.
        /// </summary>
        protected override void OnInitialize()
        {
            base.OnInitialize();
            _filterSubscribe = FilterView.OnFilterChanged.Subscribe(a => Filter = a);
            _classSubscribe = ClassifierView.OnClassifierChanged.Subscribe(a => Classifier = a);
            ((IActivate)Stat).Activate();
            Filter = FilterView.CurrentFilter;
        }

        public ClassifierCmdLineViewModel ClassifierView { get; set; }

        public FilterCmdLineViewModel FilterView { get; set; }

        protected override void OnDeactivate(bool close)
        {
            if (close)
            {
                // Closing disposes every attached tracer and both command-line subscriptions,
                // and closes the statistics. Deactivating without closing keeps them running.
                foreach (var tracer in _tracers)
                    tracer.Dispose();
                _filterSubscribe.Dispose();
                _classSubscribe.Dispose();
                ((IDeactivate)Stat).Deactivate(true);
            }
            base.OnDeactivate(close);
        }

        /// <summary>
        /// Returns to the main shell window and closes this one.
        /// </summary>
        public void OpenShell()
        {
            IoC.Get<IWindowManager>().BackToShell();
            this.TryClose();
        }

        /// <summary>
        /// Always allows closing without asking.
        /// </summary>
        public override void CanClose(Action<bool> callback)
        {
            callback.Invoke(true);
        }

        /// <summary>
        /// Asks the service for trace destinations, removes those already connected, and lets the
        /// user pick several in a dialog; each pick is opened by the private overload. A cancelled
        /// dialog returns null and nothing happens. Because the method is async void, no caller can
        /// observe its errors, so they are caught here, logged and shown.
        /// </summary>
        public async void AddTracer()
        {
            try
            {
                var traceDestination = (await UrbNetHelper.GetPacketTracer(UrbNetService.Instance)
                    .GetTraceDestination()); //Список точек прослушивания от СРВ
                // Compared by value with Contains, so a destination counts as connected when an
                // open tracer reports the same string.
                var plugedDest = _tracers.Select(a => a.Destination).ToArray(); //Подключённые сейчас

                // Оставляем доступные для подключения
                var activeDest = traceDestination
                    .Where(a => !plugedDest.Contains(a))
                    .Select(a => new SelectItemModel("Точка подключения", a, a)).ToArray();

                if (activeDest.Length == 0)
                {
                    _windowManager.ShowWarning("Точек подключения не обнаружено",
                        "Все доступные в данный момент точки прослушивания\nуже подключены. Попробуйте позже.");
                    return;
                }

                var dialogResult = _windowManager.ShowSelectManyDialog("Добавление точки прослушивания", "Укажите точки прослушивания:", "Выбрать", "Отмена", activeDest);
                if (dialogResult == null)
                    return;

                // Each call starts its own asynchronous open and is not awaited, so several
                // destinations open concurrently and one failure does not stop the others.
                foreach (var selectItemModel in dialogResult)
                    AddTracer((string) selectItemModel.Tag);
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error to AddTracer");
                _windowManager.ShowError("Ошибка добавления",
                    "Произошла ошибка добавления новой точки подключения\nВозможно сетевой сервис не инициализирован.\nПодробности в логах программы.");
            }
        }

        /// <summary>
        /// Opens one tracer and wires its stream. Every packet first updates the statistics.
        /// Packets that arrive while paused are then dropped, and the rest are marshalled to the
        /// dispatcher thread, because ActivateItem changes a collection bound to the UI.
        /// </summary>
        private async void AddTracer(string destination)
        {
            try
            {
                var tracer = await UrbNetHelper.GetPacketTracer(UrbNetService.Instance)
                    .CreatePacketTracer(destination);
                // Registered before subscribing, so RemoveTracer or closing the window can dispose
                // it.
                _tracers.Add(tracer);
                // Do runs before Where, so statistics keep counting during a pause; only the list
                // stops growing.
                tracer.Do(UpdateStat).Where((_) => !IsPause).ObserveOnDispatcher().Subscribe(a => ActivateItem(new PacketViewModel(a)));
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Error to AddTracer");
                _windowManager.ShowError("Ошибка добавления",
                    "Произошла ошибка добавления новой точки подключения\nВозможно сетевой сервис не инициализирован.\nПодробности в логах программы.");
            }
        }

        /// <summary>
        /// Lets the user choose connected tracers to close. Each dialog item carries the tracer
        /// itself as its tag, so the tracer is found by Equals, disposed and then removed from the
        /// list.
        /// </summary>
        public void RemoveTracer()
        {
            if (_tracers.Count == 0)
            {
                _windowManager.ShowWarning("Точек подключения не обнаружено",
                    "Удалять нечего. Вы не подключили ни одну точку трассировки.");
                return;
            }
            var dialogResult = _windowManager.ShowSelectManyDialog("Удаление точек подключения", "Выберите точки подключения для удаления:", "Удалить", "Отмена",
                _tracers.Select(a => new SelectItemModel(a.Name, null, a)).ToArray());
            if (dialogResult == null) return;
            foreach (var dialogSelectItem in dialogResult)
            {
                var tracer = _tracers.First(a => a.Equals(dialogSelectItem.Tag));
                tracer.Dispose();
                _tracers.Remove(tracer);
            }
        }

        #region Scroll
        /// <summary>
        /// Фильтр строк просмотра пакетов
        /// </summary>
        public Predicate<object> Filter
        {
            get { return _filter; }
            // Stores the predicate and installs a wrapper on the default view of Items that passes
            // each row's trace record to it. The wrapper reads _filter at call time, so it always
            // uses the latest predicate. If there is no view or the view cannot filter, the
            // predicate is only stored.
            set
            {
                _filter = value;
                var dataView = CollectionViewSource.GetDefaultView(Items);
                if (dataView != null && dataView.CanFilter)
                {
                    dataView.Filter = o => _filter.Invoke(((PacketViewModel) o).Info);
                }
            }
        }

        /// <summary>
        /// Removes every row; statistics and tracers are untouched.
        /// </summary>
        public void ClearAll()
        {
            Items.Clear();
        }

        /// <summary>
        /// Pause and Resume only toggle IsPause; the tracer pipeline checks it for each packet.
        /// </summary>
        public void Pause()
        {
            IsPause = true;
        }

        public void Resume()
        {
            IsPause = false;
        }

        public bool IsPause
        {
            get { return _isPause; }
            set
            {
                // Change notification is raised only when the value actually changes.
                if (value.Equals(_isPause)) return;
                _isPause = value;
                NotifyOfPropertyChange(() => IsPause);
            }
        }

        public PacketViewModel SelectedPacket
        {
            get { return _selectedPacket; }
            // A new selection re-runs classification, so the marked rows follow the selected
            // packet.
            set
            {
                _selectedPacket = value;
                NotifyOfPropertyChange(() => SelectedPacket);
                Classificate();
            }
        }

        public Func<object, object, bool> Classifier
        {
            get { return _calassifier; }
            // A new classifier is applied at once to the current selection.
            set
            {
                _calassifier = value;
                Classificate();
            }
        }

        /// <summary>
        /// Marks rows for which the classifier returns true, given the selected packet's record and
        /// the row's record. With no selection it returns without touching any row; with no
        /// classifier it clears every mark. Rows added later are not marked until the selection or
        /// the classifier changes again.
        /// </summary>
        private void Classificate()
        {
            if (SelectedPacket == null)
                return;
            if (_calassifier == null)
                foreach (var packetViewModel in Items)
                    packetViewModel.IsSelected = false;
            else
                foreach (var packetViewModel in Items)
                {
                    // Resetting to false before assigning means a row that stays marked goes
                    // through a false-then-true change. A dependency property reports a change
                    // only when its value actually differs.
                    packetViewModel.IsSelected = false;
                    packetViewModel.IsSelected = _calassifier.Invoke(_selectedPacket.Info, packetViewModel.Info);
                }
        }

        /// <summary>
        /// Appends the row, optionally scrolls to it, then trims the list. When the 1025th row
        /// arrives, the row at index 0 is removed, so the list stays at 1024. Scrolling happens
        /// before trimming, so it targets the new last row either way.
        /// </summary>
        public override void ActivateItem(PacketViewModel item)
        {
            base.ActivateItem(item);
            if (IsScrollToLast)
                UpdateScroll();
            if (Items.Count > MaxItemsCount)
                Items.RemoveAt(0);
        }

        /// <summary>
        /// Scrolls to the last row only when the attached view is a PacketTraceView; with no rows
        /// or no such view it does nothing.
        /// </summary>
        private void UpdateScroll()
        {
            if (Items.Count == 0)
                return;
            var dataView = Items[Items.Count - 1];
            var pview = GetView() as PacketTraceView;
            if (pview != null)
                pview.listView.ScrollIntoView(dataView);
        }

        public bool IsScrollToLast
        {
            get { return _isScrollToLast; }
            // Turning the option on scrolls to the newest row immediately instead of waiting for
            // the next packet.
            set
            {
                _isScrollToLast = value;
                NotifyOfPropertyChange(() => IsScrollToLast);
                if (value)
                    UpdateScroll();
            }
        }
        #endregion

        #region Stat

        public TraceStatusViewModel Stat { get; set; }

        /// <summary>
        /// Feeds every received packet, paused or not, into the statistics model's input.
        /// </summary>
        private void UpdateStat(PacketTraceInfo packetTraceInfo)
        {
            Stat.Input.OnNext(packetTraceInfo);
        }

        public bool IsRx { get; set; }

        public bool IsTx { get; set; }

        public int RxAll { get; set; }

        #endregion
    }

    /// <summary>
    /// Saved state of a command line: earlier entries and the current text.
    /// </summary>
    public class CmdLineSettings
    {
        public string[] History { get; set; }

        public string Current { get; set; }
    }

    /// <summary>
    /// Saved layout of the packet list: one width per column, the auto-scroll option and the column
    /// order.
    /// </summary>
    public class PacketListViewSettings
    {
        public double DateTimeColumnWidth { get; set; }
        public double TypeColumnWidth { get; set; }
        public double SenderColumnWidth { get; set; }
        public double RequestAnswerColumnWidth { get; set; }
        public double RecipientColumnWidth { get; set; }
        public double PidColumnWidth { get; set; }
        public double IfcColumnWidth { get; set; }
        public double ElementColumnWidth { get; set; }
        public double DataColumnWidth { get; set; }
        public double ChnColumnWidth { get; set; }
        public double TrnColumnWidth { get; set; }
        public double UrbColumnWidth { get; set; }
        public bool IsScrollToLast { get; set; }
        public string[] ColumnsOrder { get; set; }
    }

    /// <summary>
    /// Groups the saved settings of the trace window, including its destinations.
    /// </summary>
    public class PacketTracerWindowSettings
    {
        public CmdLineSettings Filter { get; set; }
        public CmdLineSettings Classifier { get; set; }
        public PacketListViewSettings PacketView { get; set; }
        public string[] Destination { get; set; }
    }
    /// <summary>
    /// Traffic statistics split into a received and a sent direction. push counts each packet into
    /// one direction, and tick closes a time step once enough time has accumulated. draw and
    /// getTraffic read the byte history of recent steps.
    /// </summary>
    class TraceStat
    {
        /// <summary>
        /// Counters for one direction. hist is a ring buffer of byte totals per step; offset is the
        /// next slot to write, and count is the number of filled slots, at most hist.Length.
        /// win_byte_acc is the sum of all slots, kept up to date incrementally.
        /// </summary>
        public class Stat
        {
            public int offset;
            public int count;
            public int[] hist;

            public int all_pkt_count;
            public int all_byte_count;

            public int win_byte_acc;
            public int win_byte_max;
            public double win_byte_avg;

            public int step_pkt_count;
            public int step_byte_count;

            public int abs_pkt_max;
            public int abs_byte_max;
            public Stat(int len)
            {
                hist = new int[len];
                clear();
            }

            /// <summary>
            /// Counts one packet into both the running totals and the current, still open step.
            /// </summary>
            public void push(int size)
            {
                all_pkt_count++;
                all_byte_count += size;

                step_pkt_count++;
                step_byte_count += size;
            }

            /// <summary>
            /// Closes the current step: updates the peak per-step counts, writes the step's bytes
            /// into the ring, and recomputes the window maximum and average. Example with three
            /// slots holding 10, 20 and 30 and offset 0: a step of 5 bytes subtracts 10 and adds 5,
            /// so the sum becomes 55, the average is 55/3, and offset moves to 1.
            /// </summary>
            public void step()
            {
                abs_pkt_max = Math.Max(abs_pkt_max, step_pkt_count);
                abs_byte_max = Math.Max(abs_byte_max, step_byte_count);

                // The overwritten slot's value leaves the running sum before the new value enters;
                // on a fresh ring that value is zero.
                var ov = hist[offset];
                win_byte_acc -= ov;
                win_byte_acc += step_byte_count;
                hist[offset++] = step_byte_count;
                if (offset >= hist.Length)
                    offset = 0;
                if (count < hist.Length)
                    count++;

                // The maximum is rescanned over the filled slots on every step, because the
                // dropped value may have been the old maximum.
                win_byte_max = 0;
                for (var i = 0; i < count; i++)
                    win_byte_max = Math.Max(win_byte_max, hist[i]);
                win_byte_avg = ((double)win_byte_acc) / ((double)count);

                // Zeroing the step counters opens the next step.
                step_pkt_count = 0;
                step_byte_count = 0;
            }

            /// <summary>
            /// Returns all counters and the ring to their state right after construction.
            /// </summary>
            public void clear()
            {
                count = 0;
                offset = 0;
                Array.Clear(hist, 0, hist.Length);

                all_pkt_count = 0;
                all_byte_count = 0;

                win_byte_acc = 0;
                win_byte_max = 0;
                win_byte_avg = 0;

                step_pkt_count = 0;
                step_byte_count = 0;

                abs_pkt_max = 0;
                abs_byte_max = 0;
            }
        };
        private int timer;
        /// <summary>
        /// win_length sets the number of steps in the history ring for both directions, and
        /// update_ms sets the step length in the units passed to tick. The listener is called after
        /// every step.
        /// </summary>
        public TraceStat(Action<TraceStat, bool, bool> listener, int win_length = 200, int update_ms = 1000)
        {
            onUpdate = listener;
            WindowLength = win_length;
            UpdateTimer = update_ms;
            timer = 0;

            RxStatistic = new Stat(win_length);
            TxStatistic = new Stat(win_length);
        }

        /// <summary>
        /// Direction comes from isIn: incoming packets go to Rx and all others to Tx, counted by
        /// the size in the packet view.
        /// </summary>
        public void push(PacketTraceInfo inf)
        {
            var size = inf.View.size;
            if (inf.isIn)
                RxStatistic.push(size);
            else
                TxStatistic.push(size);
        }

        /// <summary>
        /// Calls drawer once for each of the WindowLength positions, from WindowLength-1 down to 0.
        /// Filled slots are read from the ring starting at the Rx offset and stepping backwards
        /// with wrap-around; each value is passed as a fraction of its direction's window maximum.
        /// Positions left over once the filled slots run out get zeros. Both directions share the
        /// Rx offset and count because tick steps them together.
        /// </summary>
        public void draw(Action<int, double, double> drawer)
        {
            int h = WindowLength - 1;
            int t = RxStatistic.offset;
            for (int i = 0; i < RxStatistic.count; i++)
            {
                drawer(h, (double)RxStatistic.hist[t] / (double)RxStatistic.win_byte_max,
                    (double)TxStatistic.hist[t] / (double)TxStatistic.win_byte_max);
                h--;
                if (--t < 0)
                    t = WindowLength - 1;
            }
            for (; h >= 0; h--)
                drawer(h, 0, 0);
        }

        /// <summary>
        /// Maps a position index to a ring slot counted back from the write offset; the double
        /// modulo keeps the result non-negative. With WindowLength 200 and offset 5, index 199
        /// gives slot 4, the most recently written step, and index 0 gives slot 5.
        /// </summary>
        public void getTraffic(int index, out int rx, out int tx)
        {
            int val = WindowLength - index;
            int t = ((RxStatistic.offset - val) % WindowLength + WindowLength) % WindowLength;
            rx = RxStatistic.hist[t];
            tx = TxStatistic.hist[t];
        }

        public int WindowLength { get; private set; }
        public int UpdateTimer { get; set; }
        public Action<TraceStat, bool, bool> onUpdate { get; set; }

        #region Stat
        public Stat RxStatistic { get; private set; }
        public Stat TxStatistic { get; private set; }

        /// <summary>
        /// Snapshot of the step closed by the last tick, first summed over both directions, then
        /// per direction; the Stat step counters themselves are zeroed by step.
        /// </summary>
        public int CurrentTickPacketCount { get; private set; }
        public int CurrentTickByteCount { get; private set; }

        public int CurrentRxTickPacketCount { get; private set; }
        public int CurrentRxTickByteCount { get; private set; }

        public int CurrentTxTickPacketCount { get; private set; }
        public int CurrentTxTickByteCount { get; private set; }

        #endregion

        /// <summary>
        /// Clears both directions and the snapshots; the accumulated tick time is not reset.
        /// </summary>
        public void clear()
        {
            RxStatistic.clear();
            TxStatistic.clear();

            CurrentTickPacketCount = 0;
            CurrentTickByteCount = 0;
            CurrentRxTickByteCount = 0;
            CurrentRxTickPacketCount = 0;
            CurrentTxTickPacketCount = 0;
            CurrentTxTickByteCount = 0;
        }

        /// <summary>
        /// Adds the elapsed time and closes at most one step per call, keeping the remainder. With
        /// UpdateTimer 1000 and dt 300, the fourth call reaches 1200, steps once and leaves 200. A
        /// single dt of 2500 also steps once and leaves 1500, so the next call steps again.
        /// </summary>
        public void tick(int dt)
        {
            timer += dt;
            if (timer < UpdateTimer)
                return;
            timer -= UpdateTimer;

            // The snapshots are taken before step zeroes the counters.
            CurrentTickByteCount = RxStatistic.step_byte_count + TxStatistic.step_byte_count;
            CurrentTickPacketCount = RxStatistic.step_pkt_count + TxStatistic.step_pkt_count;

            CurrentRxTickByteCount = RxStatistic.step_byte_count;
            CurrentRxTickPacketCount = RxStatistic.step_pkt_count;

            CurrentTxTickPacketCount = TxStatistic.step_pkt_count;
            CurrentTxTickByteCount = TxStatistic.step_byte_count;

            // Activity flags for the listener, which receives the received-direction flag second
            // and the sent-direction flag third.
            var a = TxStatistic.step_pkt_count != 0;
            var b = RxStatistic.step_pkt_count != 0;

            RxStatistic.step();
            TxStatistic.step();

            if (onUpdate != null)
                onUpdate(this, b, a);
        }

    }

}

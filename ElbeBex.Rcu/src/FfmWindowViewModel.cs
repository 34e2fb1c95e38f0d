/*
 * Window for an FFM device with two tabs, live telemetry and configuration, plus a side panel
 * showing RCU switching state. Init must be awaited before the window is used. It creates two
 * separate FFM drivers bound to the same device path, one for each tab, and an RCU driver for the
 * side panel, and registers them and the tab view models in the base class handler lists.
 * SelectedIndex activates the tab at that position, and closing the window disposes it.
 */
using System;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using Caliburn.Micro;
using NLog;
using ElbeBex.Core.Common;
using ElbeBex.UrbNet;
using ElbeBex.View;

namespace ElbeBex.Rcu
{
    [Export, PartCreationPolicy(CreationPolicy.NonShared)]
    public class FfmWindowViewModel : BaseWindowViewModel
    {
        private IFFM2Driver _ffm;
        private FfmRttViewModel _rtt;
        private ComplexStateViewModel _complexState;
        private SwitchingKitsViewModel _complexControl;
        private IRcuDriver _rcu;
        private FfmRttViewModel _rtt1;
        private FfmConfigViewModel _config;
        private IFFM2Driver _ffm2;

        /// <summary>
        /// Starts out of range, so the first real assignment always counts as a change and
        /// activates its tab.
        /// </summary>
        private int _selectedIndex = int.MaxValue;

        [ImportingConstructor]
        public FfmWindowViewModel(IWindowManager windowManager)
            : base(windowManager)
        {
            DisplayName = RS.FfmWindowViewModel_FfmWindowViewModel_DisplayName;
        }

        
        /// <summary>
        /// Items is replaced here, so anything bound to it earlier sees a new collection. The Rtt
        /// and Config tabs get different driver instances even though both use the same device
        /// path.
        /// </summary>
        public async Task Init(DeviceInfo info)
        {
            Items = new BindableCollection<IScreen>();
            AsyncHandlers.Add(_ffm = UrbNetHelper.GetFFM(UrbNetService.Instance));
            AsyncHandlers.Add(_ffm2 = UrbNetHelper.GetFFM(UrbNetService.Instance));
            await _ffm.Init(info.VirtualPath);
            await _ffm2.Init(info.VirtualPath);
            AsyncHandlers.Add(_rcu = UrbNetHelper.GetRcu(UrbNetService.Instance));
            await _rcu.Init(info.VirtualPath, TimeSpan.FromSeconds(1));
            InitRightPanel(_rcu);
            SubjectText = info.DisplayName;
            DisplayName = RS.FfmWindowViewModel_FfmWindowViewModel_DisplayName + ": " + info.DisplayName;
            Handlers.Add(Rtt = new FfmRttViewModel(_ffm));
            Handlers.Add(Config = new FfmConfigViewModel(_ffm2));
            // The order of these adds fixes SelectedIndex: 0 is Rtt and 1 is Config.
            Items.Add(Rtt);
            Items.Add(Config);
        }


        public int SelectedIndex
        {
            get { return _selectedIndex; }
            set
            {
                if (value == _selectedIndex) return;
                _selectedIndex = value;
                // Indices outside Items are stored and reported but activate nothing; for example,
                // 5 with two tabs. Before Init, Items is null and no tab is activated.
                if (Items != null && _selectedIndex >= 0 && Items.Count > _selectedIndex)
                    Items[_selectedIndex].Activate();
                NotifyOfPropertyChange(() => SelectedIndex);
            }
        }

        public BindableCollection<IScreen> Items { get; set; }
        

        public FfmRttViewModel Rtt
        {
            get { return _rtt1; }
            set
            {
                if (Equals(value, _rtt1)) return;
                _rtt1 = value;
                NotifyOfPropertyChange(() => Rtt);
            }
        }

        public FfmConfigViewModel Config
        {
            get { return _config; }
            set
            {
                if (Equals(value, _config)) return;
                _config = value;
                NotifyOfPropertyChange(() => Config);
            }
        }


        /// <summary>
        /// ComplexState subscribes to both the RCU connection and status streams; both
        /// subscriptions go into Handlers.
        /// </summary>
        private void InitRightPanel(IRcuDriver rcu)
        {
            ComplexControl = new SwitchingKitsViewModel(rcu);
            ComplexState = new ComplexStateViewModel(true);
            Handlers.Add(rcu.Connection.Subscribe(ComplexState));
            Handlers.Add(rcu.Status.Subscribe(ComplexState));
        }

        public SwitchingKitsViewModel ComplexControl
        {
            get { return _complexControl; }
            set
            {
                if (Equals(value, _complexControl)) return;
                _complexControl = value;
                NotifyOfPropertyChange(() => ComplexControl);
            }
        }

        public ComplexStateViewModel ComplexState
        {
            get { return _complexState; }
            set
            {
                if (Equals(value, _complexState)) return;
                _complexState = value;
                NotifyOfPropertyChange(() => ComplexState);
            }
        }

        /// <summary>
        /// Only a real close disposes the window; a plain deactivation keeps the drivers and
        /// subscriptions alive.
        /// </summary>
        protected override void OnDeactivate(bool close)
        {
            if (close)
                Dispose();
            base.OnDeactivate(close);
        }
    }
}

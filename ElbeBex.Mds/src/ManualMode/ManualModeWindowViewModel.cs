/*
 * Manual-mode window view model: it owns the right panel and the ARINC words child and wires both
 * to the driver. Init subscribes to the driver's connection-state and connected-blocks streams to
 * post status bar messages. It then creates two CallbackSamplers, one reading the ILS output
 * selector and one the VOR output selector, and forwards each sampler's values to both children
 * only while the matching block is the one connected. Activate and Deactivate toggle _isPolling,
 * which the sampler callbacks check before they touch the device. Closing the window runs Dispose.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Net.Services.ASCD;
using ElbeBex.View;
using ElbeBex.Core;
using System.Threading;
using Tormeno.Net.Desc;
using Net.Services.Mds;
using Tormeno.Net;
using System.Collections.Generic;
using CommonKit;

namespace ElbeBex.Mds.ManualMode
{
    public class ManualModeWindowViewModel : ConductorAllActiveWithEvents<IWidget>, IInitable, IActivatable, IDisposable
    {
        #region Fields

        /// <summary>
        /// Supplies the connection stream, the connected-blocks stream and the device reads that
        /// the selector callbacks call.
        /// </summary>
        private readonly IAscd _driver;

        /// <summary>
        /// Both samplers stay null until Init creates them; Init also pushes them onto _toDispose.
        /// </summary>
        private CallbackSampler<BVorOutputSelector> _vorOutputSelectorSampler;
        private CallbackSampler<BIlsOutputSelector> _ilsOutputSelectorSampler;
        /// <summary>
        /// Last reported block set, written by BlocksConnectedUpdate and read by the sampler
        /// callbacks and by the Where filters each time a value is emitted.
        /// </summary>
        private EConnectedBlocksEnum _connectedBlock;
        private ConnectionState _linkState;
        /// <summary>
        /// True between Activate and Deactivate; while false, both selector callbacks return a
        /// completed null result.
        /// </summary>
        private bool _isPolling;
        private string _iconName;
        private StatusBarMessage _lastMessage;

        private readonly Stack<IDisposable> _toDispose = new Stack<IDisposable>();
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(1000);
        /// <summary>
        /// Owned by this window. Its token goes to the right panel's Init, and only Dispose cancels
        /// it; the token passed to Init is a separate one.
        /// </summary>
        private readonly CancellationTokenSource _cancel = new CancellationTokenSource();
        #endregion

        #region Constructors

        /// <summary>
        /// ArincWords is activated as a conducted item, so it appears in Items, but RightPanel is
        /// not, which is why Activate, Deactivate and Dispose handle RightPanel by name.
        /// </summary>
        public ManualModeWindowViewModel(IAscd driver, Caliburn.Micro.IWindowManager  windowManager,
             [NotNull] IUserSettingsProvider settings, iDeviceLibrary lib)
        {
            _driver = driver;

            IconName = "gesture_tap";
            DisplayName = "Ручной";

            RightPanel = new RightPanelViewModel(windowManager, lib);
            ActivateItem(ArincWords = new ArincWordsViewModel(windowManager, lib));
        }

        public string IconName
        {
            get { return _iconName; }
            set
            {
                // Equal assignments return early, so bindings get no change notification.
                if (value == _iconName) return;
                _iconName = value;
                NotifyOfPropertyChange(() => IconName);
            }
        }
        public StatusBarMessage LastMessage
        {
            get { return _lastMessage; }
            set
            {
                // The static Equals also handles a null on either side.
                if (Equals(value, _lastMessage)) return;
                _lastMessage = value;
                NotifyOfPropertyChange(() => LastMessage);
            }
        }
        /// <summary>
        /// Stores the block set first, so the filters and callbacks see it even when no message is
        /// posted.
        /// </summary>
        private void BlocksConnectedUpdate(EConnectedBlocksEnum value)
        {
            _connectedBlock = value;
            switch (value)
            {
                // C# rejects duplicate case labels, so this zero value is distinct from the four
                // named members below. It only updates _connectedBlock and leaves the previous
                // message shown.
                case default(EConnectedBlocksEnum):
                    break;
                case EConnectedBlocksEnum.Ils85:
                    LastMessage = new StatusBarMessage { Type = MessageType.Info, Message = "Подключен блок ILS-85" };
                    break;
                case EConnectedBlocksEnum.Vor85:
                    LastMessage = new StatusBarMessage { Type = MessageType.Info, Message = "Подключен блок VOR-85" };
                    break;
                case EConnectedBlocksEnum.Both:
                    LastMessage = new StatusBarMessage { Type = MessageType.Warning, Message = "Подключен оба блока ILS-85 и VOR-85" };
                    break;
                case EConnectedBlocksEnum.None:
                    LastMessage = new StatusBarMessage { Type = MessageType.Warning, Message = "Нет подключенных блоков" };
                    break;
                // Any other value throws; during Init this would propagate out of the explicit
                // initial call.
                default:
                    throw new ArgumentOutOfRangeException("value", value, null);
            }
        }
        #endregion

        #region Properties

        public ArincWordsViewModel ArincWords { get; }
        public RightPanelViewModel RightPanel { get; }
        #endregion

        #region Methods

        protected override void OnDeactivate(bool close)
        {
            base.OnDeactivate(close);
            // Only a closing deactivation disposes; a plain deactivation keeps the subscriptions
            // and samplers.
            if (close)
            {
                Dispose();
            }
        }

        public void Dispose()
        {
            // The token handed to RightPanel's Init is cancelled before its source is disposed.
            _cancel?.Cancel(false);
            _cancel?.Dispose();
            RightPanel?.Dispose();
            // Reaches ArincWords and any other conducted item that implements IDisposable.
            Items.Select(a => a as IDisposable).IgnoreNulls().ForEach(a => a.Dispose());
        }

        /// <summary>
        /// Subscriptions use the caller's token, but the returned task comes from the right panel's
        /// Init run with this window's own token.
        /// </summary>
        public Task<bool> Init(CancellationToken cancel)
        {
            _driver.Connection.Subscribe(a =>
            {
                _linkState = a;
                // Degraded posts a warning and Lost posts an error; any other state is only
                // stored, and the previous message stays.
                if (_linkState == ConnectionState.Degraded)
                {
                    LastMessage = new StatusBarMessage { Type = MessageType.Warning, Message = "Ухудшение связи с устройством" };
                }
                if (_linkState == ConnectionState.Lost)
                {
                    LastMessage = new StatusBarMessage { Type = MessageType.Error, Message = "Нет связи с устройством" };
                }
            }, cancel);

            _driver.BlocksConnected.Subscribe(BlocksConnectedUpdate, cancel);
            // The current value is read and applied directly, so the status bar reflects the block
            // set even before the stream emits.
            _connectedBlock = _driver.BlocksConnected.Value;
            BlocksConnectedUpdate(_connectedBlock);

            // Each sampler invokes its On…OutputSelector callback to get the next value.
            _toDispose.Push(_vorOutputSelectorSampler = new CallbackSampler<BVorOutputSelector>(TimeSpan.FromSeconds(0.5), _period, OnVorOutputSelector, cancel));
            _toDispose.Push(_ilsOutputSelectorSampler = new CallbackSampler<BIlsOutputSelector>(TimeSpan.FromSeconds(0.5), _period, OnIlsOutputSelector, cancel));

            RightPanel.Init(_driver);
            ArincWords.Init(_driver);
           
            // The filters check _connectedBlock at emission time, so with Both or with no block
            // connected neither child receives selector values.
            _ilsOutputSelectorSampler.Where(_ => _connectedBlock == EConnectedBlocksEnum.Ils85).Subscribe(ArincWords, cancel);
            _vorOutputSelectorSampler.Where(_ => _connectedBlock == EConnectedBlocksEnum.Vor85).Subscribe(ArincWords, cancel);
            _ilsOutputSelectorSampler.Where(_ => _connectedBlock == EConnectedBlocksEnum.Ils85).Subscribe(RightPanel, cancel);
            _vorOutputSelectorSampler.Where(_ => _connectedBlock == EConnectedBlocksEnum.Vor85).Subscribe(RightPanel, cancel);
                        
            // The cast selects WidgetViewModel's Init(CancellationToken) rather than the
            // Init(_driver) call made above.
            return ((WidgetViewModel)RightPanel).Init(_cancel.Token);
        }

        private Task<BIlsOutputSelector> OnIlsOutputSelector()
        {
            // When inactive or when another block is connected, this returns a completed null task
            // instead of reading the ILS selector from the device.
            if (!_isPolling || _connectedBlock != EConnectedBlocksEnum.Ils85)
                return Task.FromResult<BIlsOutputSelector>(null);

            return _driver.Driver.GetIlsOutputSelector();
        }
        private Task<BVorOutputSelector> OnVorOutputSelector()
        {
            // Same guard as the ILS callback, here for the VOR block.
            if (!_isPolling || _connectedBlock != EConnectedBlocksEnum.Vor85)
                return Task.FromResult<BVorOutputSelector>(null);

            return _driver.Driver.GetVorOutputSelector();
        }


        public void Activate()
        {
            // Turns on device reads in both sampler callbacks before the children are activated.
            _isPolling = true;
            RightPanel.Activate();
            Items.Select(a => a as IActivatable).IgnoreNulls().ForEach(a => a.Activate());
        }

        public void Deactivate()
        {
            // Stops the device reads; the samplers and subscriptions created in Init stay alive
            // until Dispose.
            _isPolling = false;
            RightPanel.Deactivate();
            Items.Select(a => a as IActivatable).IgnoreNulls().ForEach(a => a.Deactivate());
        }
        #endregion
    }
}

/*
 * Builds the manual-mode right panel: power control, commutation, the ILS and VOR input-signal
 * groups and the output selectors. Init wires them to the driver, subscribing each one to the
 * connected-block stream and starting two samplers that poll the ILS or VOR input indicators. A
 * poll reads the device only when its block is connected and the panel is both visible and active.
 * Otherwise it yields null, which makes the target group reset to unknown. Activate and Deactivate
 * carry the polling flag down to power control and commutation.
 */
#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using Caliburn.Micro;
using CommonKit;
using Tormeno.Net.Desc;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class RightPanelViewModel : VerticalPanelViewModel, IActivatable, IObserver<Sample<BIlsOutputSelector>>, IObserver<Sample<BVorOutputSelector>>
    {
        /// <summary>
        /// Holds the samplers so Dispose can release them, besides the cancellation callbacks that
        /// dispose them too.
        /// </summary>
        private readonly Stack<IDisposable> _toDispose = new Stack<IDisposable>();
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(500.0);
        private CallbackSampler<SIlsInputIndicator> _ilsInputIndicatorSampler;
        private CallbackSampler<SVorInputIndicator> _vorInputIndicatorSampler;
        private ConnectionState _linkState;
        /// <summary>
        /// Switched by Activate and Deactivate and read by both sampler callbacks on each tick.
        /// </summary>
        private bool _isPolling;

        public RightPanelViewModel(IWindowManager windowManager, iDeviceLibrary lib)
        {
            DisplayName = "Панель управления";
            ActivateItem(PowerControl = new PowerControlViewModel(windowManager));
            ActivateItem(Commutation = new CommutationViewModel(windowManager));

            ActivateItem(IlsInputSignals = new IlsInputSignalsViewModel(lib));
            ActivateItem(VorInputSignals = new VorInputSignalsViewModel(lib));

            ActivateItem(IlsOutputSelector = new IlsOutputSelectorViewModel(windowManager, lib));
            ActivateItem(VorOutputSelector = new VorOutputSelectorViewModel(windowManager, lib));
        }

        /// <summary>
        /// Subscribes children to the block stream before calling their Init, so blocks-dependent
        /// state in them is seeded by the Init or OnNext calls that follow.
        /// </summary>
        public async void Init(IAscd driver)
        {
            driver.Connection.Subscribe(UpdateConnectionState, Cancel);

            driver.BlocksConnected.Subscribe(UpdateConnectedBlock, Cancel);
            driver.BlocksConnected.Subscribe(PowerControl, Cancel);
            driver.BlocksConnected.Subscribe(IlsInputSignals, Cancel);
            driver.BlocksConnected.Subscribe(VorInputSignals, Cancel);
            driver.BlocksConnected.Subscribe(IlsOutputSelector, Cancel);
            driver.BlocksConnected.Subscribe(VorOutputSelector, Cancel);

            // Set directly from the current value so the sampler gates are correct before the
            // first stream update.
            ConnectedBlock = driver.BlocksConnected.Value;

            PowerControl.Init(driver, Cancel);
            Commutation.Init(driver, Cancel);

            // The input groups have no Init, so their visibility is seeded here from the current
            // block value.
            IlsInputSignals.OnNext(driver.BlocksConnected.Value);
            VorInputSignals.OnNext(driver.BlocksConnected.Value);

            IlsOutputSelector.Init(driver, Cancel);
            VorOutputSelector.Init(driver, Cancel);

            _toDispose.Push(_ilsInputIndicatorSampler = new CallbackSampler<SIlsInputIndicator>(TimeSpan.FromMilliseconds(100.0), _period, () =>
            {
                // All three conditions are checked on every tick. For example, with VOR connected,
                // each ILS poll returns null without calling the driver.
                return ConnectedBlock == EConnectedBlocksEnum.Ils && IsVisible && _isPolling
                    ? driver.Driver.IlsInputIndicator()
                    : Task.FromResult<SIlsInputIndicator>(null);
            }, Cancel));

            Cancel.Register(() => { _ilsInputIndicatorSampler?.Dispose(); });

            // The filter is checked when each sample is emitted, so ILS samples are dropped while
            // another block is connected and cannot reset the hidden ILS group.
            _ilsInputIndicatorSampler
                .Where(_ => ConnectedBlock == EConnectedBlocksEnum.Ils)
                .Subscribe(IlsInputSignals, Cancel);

            _toDispose.Push(_vorInputIndicatorSampler = new CallbackSampler<SVorInputIndicator>(TimeSpan.FromMilliseconds(100.0), _period, () =>
            {
                return ConnectedBlock == EConnectedBlocksEnum.Vor && IsVisible && _isPolling
                    ? driver.Driver.VorInputIndicator()
                    : Task.FromResult<SVorInputIndicator>(null);
            }, Cancel));

            // Same gating as the ILS pair: only samples taken while VOR is the connected block
            // reach the VOR group.
            _vorInputIndicatorSampler
                .Where(_ => ConnectedBlock == EConnectedBlocksEnum.Vor)
                .Subscribe(VorInputSignals, Cancel);

            Cancel.Register(() => { _vorInputIndicatorSampler?.Dispose(); });
        }

        /// <summary>
        /// Makes the panel visible before the base initialisation, which the sampler gates read.
        /// </summary>
        public override Task<bool> Init(CancellationToken cancelToken)
        {
            IsVisible = true;
            return base.Init(cancelToken);
        }

        public PowerControlViewModel PowerControl { get; }
        public IlsInputSignalsViewModel IlsInputSignals { get; }
        public VorInputSignalsViewModel VorInputSignals { get; }

        public CommutationViewModel Commutation { get; }

        public IlsOutputSelectorViewModel IlsOutputSelector { get; }

        public VorOutputSelectorViewModel VorOutputSelector { get; }

        /// <summary>
        /// Releases the base first, then the samplers from the stack, then every child item that is
        /// disposable.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();

            _toDispose.ForEach(a => a?.Dispose());
            _toDispose.Clear();

            Items.Select(a => a as IDisposable).IgnoreNulls().ForEach(a => a?.Dispose());
        }

        public void UpdateConnectedBlock(EConnectedBlocksEnum value)
        {
            ConnectedBlock = value;
        }

        public EConnectedBlocksEnum ConnectedBlock { get; private set; }

        /// <summary>
        /// Only Silence marks the panel unavailable through IsUnavalabale. Avalable restores it,
        /// and Link leaves the current display as it is. Any other state shows its enum name as the
        /// unavailable text.
        /// </summary>
        public void UpdateConnectionState(ConnectionState value)
        {
            LinkState = value;
            IsUnavalabale = value == ConnectionState.Silence;
            switch (LinkState)
            {
                case ConnectionState.Silence:
                    SetUnavalable("Нет подключения", "lan_disconnect", null, Brushes.Red);
                    break;
                case ConnectionState.Avalable:
                    SetAvalable();
                    break;
                case ConnectionState.Link:
                    break;
                default:
                    SetUnavalable(LinkState.ToString("G"), "lan_disconnect", null, Brushes.Red);
                    break;
            }
        }

        /// <summary>
        /// Passes the output-selector sample to every child that observes this sample type, and
        /// skips the rest.
        /// </summary>
        public void OnNext(Sample<BIlsOutputSelector> value)
        {
            Items.Select(a => a as IObserver<Sample<BIlsOutputSelector>>).IgnoreNulls().ForEach(a => a.OnNext(value));
        }

        public void OnNext(Sample<BVorOutputSelector> value)
        {
            Items.Select(a => a as IObserver<Sample<BVorOutputSelector>>).IgnoreNulls().ForEach(a => a.OnNext(value));
        }

        /// <summary>
        /// Raises the change notification only when the value really changes.
        /// </summary>
        public ConnectionState LinkState
        {
            get { return _linkState; }
            set
            {
                if (value == _linkState) return;
                _linkState = value;
                NotifyOfPropertyChange(() => LinkState);
            }
        }

        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }

        /// <summary>
        /// The input samplers read _isPolling directly, so only power control and commutation need
        /// their own calls.
        /// </summary>
        public void Activate()
        {
            _isPolling = true;
            PowerControl.Activate();
            Commutation.Activate();
        }

        public void Deactivate()
        {
            _isPolling = false;
            PowerControl.Deactivate();
            Commutation.Deactivate();
        }
    }
}

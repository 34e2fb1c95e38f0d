/*
 * Shows which blocks are fitted in the chassis and which way the mains power flows, and hosts the
 * power control panel. The constructor builds the indicator rows. Init must run afterwards, with
 * the driver, to start a power-direction sampler whose samples go both to the power indicators (on
 * the UI thread) and to the control panel. Activate and Deactivate switch the sampler between
 * reading the driver and returning None. Chassis state comes from connected-block values pushed
 * into OnNext.
 */
#region

using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;
using Screen = Caliburn.Micro.Screen;

#endregion

namespace ElbeBex.Mds.ManualMode
{
    public class PowerControlViewModel : ControlsGroupViewModel, IActivatable, IObserver<EConnectedBlocksEnum>
    {
        /// <summary>
        /// Polling period for the power direction, passed to the sampler together with a 100 ms
        /// interval.
        /// </summary>
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(750.0);
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Stays null until Init runs, which is why the dispose callback uses a null check.
        /// </summary>
        private CallbackSampler<EPowerDirectionEnum> _powerDirectionSampler;
        /// <summary>
        /// Read on every sampler tick, so switching it takes effect at the next poll without a new
        /// sampler.
        /// </summary>
        private bool _isPolling;

        public PowerControlViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;

            DisplayName = "Питание блоков";

            // Both indicators start as Unknown until the first connected-block value arrives.
            ActivateItem(ChassisState = new ValueWithTwoIndicatorsViewModel {
                DisplayName = "Состояние шасси",
                IsEnabled = true,
                FirstIndicator = {DisplayName = "ILS-85", State = StateEnum.Unknown},
                SecondIndicator = {DisplayName = "VOR-85", State = StateEnum.Unknown},
                LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star),
                RightColumnGridWidth = new System.Windows.GridLength(160.0)
            });

            ActivateItem(PowerState = new ValueWithTwoIndicatorsViewModel()
            {
                DisplayName = "Состояние сети",
                IsEnabled = true,
                FirstIndicator = {DisplayName = "115 В", State = StateEnum.Unknown},
                SecondIndicator = {DisplayName = "115 В", State = StateEnum.Unknown},
                LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star),
                RightColumnGridWidth = new System.Windows.GridLength(160.0)
            });

            ActivateItem(Control = new ControlPanelViewModel(windowManager));
        }

        /// <summary>
        /// Состояние питания
        /// </summary>
        public ValueWithTwoIndicatorsViewModel PowerState { get; }

        public ValueWithTwoIndicatorsViewModel ChassisState { get; }

        public ControlPanelViewModel Control { get; }

        /// <summary>
        /// The cancellation token ends the sampler, its subscriptions and the control panel's own
        /// work together.
        /// </summary>
        public void Init(IAscd driver, CancellationToken cancel)
        {
            _powerDirectionSampler = new CallbackSampler<EPowerDirectionEnum>(TimeSpan.FromMilliseconds(100.0), _period,
                () => _isPolling ? driver.Driver.GetPowerDirection() : Task.FromResult(EPowerDirectionEnum.None), cancel);
            cancel.Register(() => { _powerDirectionSampler?.Dispose(); });

            // The control panel is initialised before it is subscribed to the sampler below.
            Control.Init(driver, cancel);

            // Indicator states are bound to the UI, so each sample is handed to the UI thread
            // before it is applied.
            _powerDirectionSampler.Subscribe(@_ => Execute.OnUIThread(() => { UpdatePowerDirection(@_); }), cancel);
            _powerDirectionSampler.Subscribe(Control, cancel);
            // Seeds the chassis indicators from the current value, since later updates arrive only
            // through the subscription made by the right panel.
            OnNext(driver.BlocksConnected.Value);
        }

        /// <summary>
        /// Maps each power direction onto the pair of indicators. For example FromNetworkToLoad
        /// lights the first as Normal and turns the second off, and Both marks both as Error.
        /// </summary>
        private void UpdatePowerDirection(Sample<EPowerDirectionEnum> value)
        {
            try
            {
                // A failed read shows Unknown on both indicators, unlike None, which turns them
                // off.
                if (value.IsError)
                {
                    PowerState.FirstIndicator.State = StateEnum.Unknown;
                    PowerState.SecondIndicator.State = StateEnum.Unknown;
                    return;
                }
                switch (value.Value)
                {
                    case EPowerDirectionEnum.None:
                        PowerState.FirstIndicator.State = StateEnum.None;
                        PowerState.SecondIndicator.State = StateEnum.None;
                        break;
                    case EPowerDirectionEnum.FromNetworkToLoad:
                        PowerState.FirstIndicator.State = StateEnum.Normal;
                        PowerState.SecondIndicator.State = StateEnum.None;
                        break;
                    case EPowerDirectionEnum.FromLoadToNetwork:
                        PowerState.FirstIndicator.State = StateEnum.None;
                        PowerState.SecondIndicator.State = StateEnum.Normal;
                        break;
                    case EPowerDirectionEnum.Both:
                        PowerState.FirstIndicator.State = StateEnum.Error;
                        PowerState.SecondIndicator.State = StateEnum.Error;
                        break;
                    default:
                        // An enum value outside the known cases throws, and the catch below
                        // reports it in an error window.
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                _windowManager.ShowError("Ошибка", e.Message, e);
            }
        }

        /// <summary>
        /// Called by RightPanelViewModel when the panel becomes active.
        /// </summary>
        public void Activate()
        {
            _isPolling = true;
        }

        public void Deactivate()
        {
            _isPolling = false;
        }

        /// <summary>
        /// Maps the connected blocks onto the two chassis indicators: ILS lights the first, VOR the
        /// second, and Both marks both as Error. None shows Unknown on both, while Unknown turns
        /// both off.
        /// </summary>
        public void OnNext(EConnectedBlocksEnum value)
        {
            try
            {
                switch (value)
                {
                    case EConnectedBlocksEnum.None:
                        ChassisState.FirstIndicator.State = StateEnum.Unknown;
                        ChassisState.SecondIndicator.State = StateEnum.Unknown;
                        break;
                    case EConnectedBlocksEnum.Ils:
                        ChassisState.FirstIndicator.State = StateEnum.Normal;
                        ChassisState.SecondIndicator.State = StateEnum.None;
                        break;
                    case EConnectedBlocksEnum.Vor:
                        ChassisState.FirstIndicator.State = StateEnum.None;
                        ChassisState.SecondIndicator.State = StateEnum.Normal;
                        break;
                    case EConnectedBlocksEnum.Both:
                        ChassisState.FirstIndicator.State = StateEnum.Error;
                        ChassisState.SecondIndicator.State = StateEnum.Error;
                        break;
                    case EConnectedBlocksEnum.Unknown:
                        ChassisState.FirstIndicator.State = StateEnum.None;
                        ChassisState.SecondIndicator.State = StateEnum.None;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
            }
            catch (Exception e)
            {
                _windowManager.ShowError("Ошибка", e.Message, e);
            }
        }

        /// <summary>
        /// Stream errors and completion leave the chassis indicators at their last state.
        /// </summary>
        public void OnError(Exception error)
        {
        }

        public void OnCompleted()
        {
        }
    }
}

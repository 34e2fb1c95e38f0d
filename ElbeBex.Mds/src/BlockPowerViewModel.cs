/*
 * Drives a dashboard widget that shows which chassis blocks are connected and which power
 * direction is active, and lets the user switch power. The constructor starts two samplers, each
 * calling a driver query and handing every resulting sample to a handler that updates the
 * indicator view models. Disposal of both samplers is tied to the Cancel token. The power handler
 * also stores the last direction in _powerDirection, which PowerOnOff reads to decide whether a
 * click switches power on, refuses, or switches it off. While the widget is not visible, both
 * queries are skipped and Not is reported instead.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds
{
    public class BlockPowerViewModel: WidgetViewModel
    {
        private readonly IMds _driver;
        private readonly ValueWithTwoIndicatorsViewModel _chassisState;
        private readonly ValueWithTwoIndicatorsViewModel _powerState;
        private readonly ToggleSwitchButtonViewModel _powerButton;

        /// <summary>
        /// Last power direction reported by a successful poll; it starts as Not, so a click before
        /// the first sample asks the driver to switch power on.
        /// </summary>
        private EPowerDirectionEnum _powerDirection;

        /// <summary>
        /// Shared by both samplers, passed as both of their time arguments.
        /// </summary>
        private readonly TimeSpan _period = TimeSpan.FromMilliseconds(1000);

        public BlockPowerViewModel(IMds driver)
        {           
            Width = 4;
            _driver = driver;
            {
                var blockSampler = new CallbackSampler<EPowerDirectionEnum>(_period, _period, UpdatePowerBlock);
                // Registered on Cancel so the sampler is disposed once the widget's token is
                // cancelled.
                Cancel.Register(() => blockSampler?.Dispose());
                // Every Sample, whether a value or an error, goes to OnUpdatePowerBlock until
                // Cancel fires.
                blockSampler.Subscribe(OnUpdatePowerBlock, Cancel);
            }
            

            {
                var connectedBlocksampler = new CallbackSampler<EConnectedBlocksEnum>(_period, _period, UpdateConnectedBlock);
                Cancel.Register(() => connectedBlocksampler?.Dispose());
                connectedBlocksampler.Subscribe(OnUpdateConnectedBlock, Cancel);
            }
            _chassisState = new ValueWithTwoIndicatorsViewModel
            {
                DisplayName = "Состояние шасси",
                FirstIndicator = {DisplayName = "ILS-85"},
                SecondIndicator = {DisplayName = "VOR-85"},
            };

            _powerState = new ValueWithTwoIndicatorsViewModel
            {
                DisplayName = "Состояние сети",
                FirstIndicator = {DisplayName = "115 В"},
                SecondIndicator = {DisplayName = "115 В"},
            };

            _powerDirection = EPowerDirectionEnum.Not;
            
            _powerButton = new ToggleSwitchButtonViewModel
            {
                DisplayName = "",
            };

            _powerButton.Icon.IconName = "alert_outline";
            _powerButton.Icon.IconBrush = System.Windows.Media.Brushes.Orange;
            _powerButton.Icon.Visibility = System.Windows.Visibility.Visible;

            // A click always runs PowerOnOff, and its effect depends on _powerDirection at that
            // moment, not on IsPressed.
            _powerButton.Button.OnClick.Subscribe(_ =>
            {
                PowerOnOff();
            });

            ActivateItem(_chassisState);
            ActivateItem(_powerState);
            ActivateItem(_powerButton);
        }

        /// <summary>
        /// It is async void because it is started from the click subscription; every exception is
        /// caught here and shown in an error dialog. Not switches power on, Timeout shows a refusal
        /// without calling the driver, and To115 or From115 switch it off. The button is disabled
        /// meanwhile, though a poll result arriving during the call can set IsEnabled back to true.
        /// </summary>
        private async void PowerOnOff()
        {
            SetInProgress(true);

            try
            {
                if (_powerDirection == EPowerDirectionEnum.Not)
                {
                    await _driver.Power(ESwitchEnum.On).ConfigureAwait(false);
                    // Returning here still runs the finally block, so the button is re-enabled.
                    return;
                }


                if (_powerDirection == EPowerDirectionEnum.Timeout)
                {
                    Caliburn.Micro.IoC.Get<IWindowManager>()
                        .ShowError("Ошибка", "В данный момент питание подавать нельзя");
                    return;
                }

                await _driver.Power(ESwitchEnum.Off).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                Caliburn.Micro.IoC.Get<IWindowManager>().ShowError("Ошибка", "Ошибка при установки коммутации", e);
            }
            finally
            {
                SetInProgress(false);
            }
        }

        private void SetInProgress(bool isProgress)
        {         
            _powerButton.IsEnabled = !isProgress;           
        }

        /// <summary>
        /// When hidden, a completed task with Not is returned and the driver is not queried; the
        /// handler then shows both chassis indicators as Unknown.
        /// </summary>
        private Task<EConnectedBlocksEnum> UpdateConnectedBlock()
        {
            return IsVisible ? _driver.ConnectedBlocks() : Task.FromResult(EConnectedBlocksEnum.Not);
        }

        private Task<EPowerDirectionEnum> UpdatePowerBlock()
        {
            // When hidden, Not is returned without a driver call, which the handler renders as an
            // unpressed, enabled switch-on button.
            return IsVisible ? _driver.GetPowerDirection() : Task.FromResult(EPowerDirectionEnum.Not);
        }


        private void OnUpdateConnectedBlock(Sample<EConnectedBlocksEnum> sample)
        {
            // A failed poll marks both indicators Unknown and the widget unavailable; since both
            // handlers write IsUnavalabale, whichever reported last decides its value.
            if (sample.IsError)
            {
                _chassisState.FirstIndicator.State = StateEnum.Unknown;
                _chassisState.SecondIndicator.State = StateEnum.Unknown;

                IsUnavalabale = true;

                return;
            }

            IsUnavalabale = false;

            switch (sample.Value)
            {
                case EConnectedBlocksEnum.Not:
                    _chassisState.FirstIndicator.State = StateEnum.Unknown;
                    _chassisState.SecondIndicator.State = StateEnum.Unknown;
                    break;
                case EConnectedBlocksEnum.Ils85:
                    _chassisState.FirstIndicator.State = StateEnum.Normal;
                    _chassisState.SecondIndicator.State = StateEnum.None;
                    break;
                case EConnectedBlocksEnum.Vor85:
                    _chassisState.FirstIndicator.State = StateEnum.None;
                    _chassisState.SecondIndicator.State = StateEnum.Normal;
                    break;
                // Both blocks at once is shown as an error on both indicators.
                case EConnectedBlocksEnum.Both:
                    _chassisState.FirstIndicator.State = StateEnum.Error;
                    _chassisState.SecondIndicator.State = StateEnum.Error;
                    break;
                case EConnectedBlocksEnum.NotChassis:
                    _chassisState.FirstIndicator.State = StateEnum.None;
                    _chassisState.SecondIndicator.State = StateEnum.None;
                    break;
                default:
                    // Any value not listed here throws from inside the sampler callback.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private void OnUpdatePowerBlock(Sample<EPowerDirectionEnum> sample)
        {
            if (sample.IsError)
            {
                _powerState.FirstIndicator.State = StateEnum.Unknown;
                _powerState.SecondIndicator.State = StateEnum.Unknown;

                IsUnavalabale = true;

                // Unlike the chassis handler, an error here also disables the power button, while
                // _powerDirection keeps its previous value.
                _powerButton.IsEnabled = false;

                return;
            }

            IsUnavalabale = false;

            // Stored before the switch so the next click acts on this value.
            _powerDirection = sample.Value;

            switch (_powerDirection)
            {
                case EPowerDirectionEnum.Not:
                    _powerState.FirstIndicator.State = StateEnum.None;
                    _powerState.SecondIndicator.State = StateEnum.None;
                    _powerButton.Button.IsPressed = false;
                    _powerButton.IsEnabled = true;
                    _powerButton.Button.DisplayName = "Включить сеть 115 В";
                    break;
                case EPowerDirectionEnum.To115:
                    _powerState.FirstIndicator.State = StateEnum.Normal;
                    _powerState.SecondIndicator.State = StateEnum.None;
                    // Either active direction shows the button pressed and offers to switch off;
                    // which indicator lights tells To115 from From115.
                    _powerButton.Button.IsPressed = true;
                    _powerButton.IsEnabled = true;
                    _powerButton.Button.DisplayName = "Отключить";
                    break;
                case EPowerDirectionEnum.From115:
                    _powerState.FirstIndicator.State = StateEnum.None;
                    _powerState.SecondIndicator.State = StateEnum.Normal;
                    _powerButton.Button.IsPressed = true;
                    _powerButton.IsEnabled = true;
                    _powerButton.Button.DisplayName = "Отключить";
                    break;
                case EPowerDirectionEnum.Timeout:
                    _powerState.FirstIndicator.State = StateEnum.Error;
                    _powerState.SecondIndicator.State = StateEnum.Error;
                    // Timeout disables the button, and PowerOnOff refuses this state as well in
                    // case a click still arrives.
                    _powerButton.IsEnabled = false;
                    _powerButton.Button.IsPressed = false;
                    _powerButton.Button.DisplayName = "Недоступно";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}

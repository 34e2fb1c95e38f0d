/*
 * Drives the power toggle button of the manual-mode panel. Power-direction samples arrive through
 * OnNext and set the button's label, pressed state and enabled state. After Init has supplied the
 * driver, a click starts PowerOnOff on a long-running task, which switches power on or off through
 * the driver depending on the last known direction. While a switch is running, _isInProgress stops
 * incoming samples from changing the button, though the direction is still recorded.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Caliburn.Micro;
using CommonKit;
using Net.Services.ASCD;
using Net.Services.Mds;
using ElbeBex.View;

namespace ElbeBex.Mds.ManualMode
{
    public class ControlPanelViewModel: ToggleSwitchButtonViewModel, IObserver<Sample<EPowerDirectionEnum>>, IDisposable
    {
        private readonly IWindowManager _windowManager;
        /// <summary>
        /// Sets a star-sized label column and a 160-pixel button column. The panel starts with an
        /// orange alert icon and the power-on label until the first sample arrives.
        /// </summary>
        public ControlPanelViewModel(IWindowManager windowManager)
        {
            _windowManager = windowManager;
            LeftColumnGridWidth = new System.Windows.GridLength(1.0, System.Windows.GridUnitType.Star);
            RightColumnGridWidth = new System.Windows.GridLength(160);

            DisplayName = "";

            Button.DisplayName = "Включить сеть 115 В";
            this.Icon.Visibility = System.Windows.Visibility.Visible;
            this.Icon.IconName = "alert_outline";
            this.Icon.IconBrush = System.Windows.Media.Brushes.Orange;
        }

        private bool _isInit;
        private IAscd _driver;
        /// <summary>
        /// Until this runs, PowerOnOff returns immediately. The cancel token ends the click
        /// subscription, and each click starts its own task.
        /// </summary>
        public void Init(IAscd driver, CancellationToken cancel)
        {
            _isInit = true;
            _driver = driver;
            Button.OnClick.Subscribe(_ => { Task.Factory.StartNew(PowerOnOff, TaskCreationOptions.LongRunning); }, cancel);
        }

        private bool _isInProgress;
        private EPowerDirectionEnum _powerDirection = EPowerDirectionEnum.Reserve;
        /// <summary>
        /// Off leads to a power-on request, Reserve only shows an error dialog, and any other
        /// direction leads to a power-off request. The catch picks its message from _powerDirection
        /// as it stands at that moment, which OnNext may have changed during the await.
        /// </summary>
        private async void PowerOnOff()
        {
            if (!_isInit) { return; }
            IsEnabled = false;
            _isInProgress = true;
            Button.IsInProgress = true;
            try
            {
                if (_powerDirection == EPowerDirectionEnum.Off)
                {
                    await _driver.Driver.Power(ESwitchEnum.On).ConfigureAwait(false);
                }
                else if (_powerDirection == EPowerDirectionEnum.Reserve)
                {
                    IoC.Get<IWindowManager>().ShowError("Ошибка", "В данный момент питание подавать нельзя");
                }
                else
                {
                    await _driver.Driver.Power(ESwitchEnum.Off).ConfigureAwait(false);
                }
            }
            catch (Exception e)
            {
                _windowManager.ShowError("Ошибка", _powerDirection == EPowerDirectionEnum.Off ? "Ошибка при включении питания" : "Ошибка при отключении питания", e);
            }
            finally
            {
                // In the Reserve case the button stays disabled. Button.IsInProgress is cleared by
                // the next sample that OnNext handles.
                if (_powerDirection != EPowerDirectionEnum.Reserve) { IsEnabled = true; }
                _isInProgress = false;
            }
        }

        public void OnNext(Sample<EPowerDirectionEnum> value)
        {
            // An error sample disables the button but keeps the last known direction.
            if (value.IsError)
            {
                IsEnabled = false;
                return;
            }

            _powerDirection = value.Value;
            if (_isInProgress) { return; }
            switch (value.Value)
            {
                case EPowerDirectionEnum.Off:
                    Button.IsInProgress = false;
                    Button.IsPressed = false;
                    IsEnabled = true;
                    Button.DisplayName = "Включить сеть 115 В";
                    break;
                case EPowerDirectionEnum.PowerOnToRpu:
                case EPowerDirectionEnum.PowerOnToRpum:
                    Button.IsInProgress = false;
                    Button.IsPressed = true;
                    IsEnabled = true;
                    Button.DisplayName = "Отключить";
                    break;
                case EPowerDirectionEnum.Reserve:
                    Button.IsInProgress = false;
                    Button.IsPressed = false;
                    IsEnabled = false;
                    Button.DisplayName = "Включить сеть 115 В";
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        public void OnError(Exception error) { }

        public void OnCompleted() { }

        public void Dispose() { }
    }
}
